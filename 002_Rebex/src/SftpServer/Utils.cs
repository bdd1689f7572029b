using System;
using System.IO;

namespace Rebex.SftpServer
{
	internal static class Utils
	{
		/// <summary>Host keys that the administrator puts into the configuration folder.</summary>
		public static string DefaultUserKeyPath => Path.Combine(AppPaths.ConfigDir, "keys");

		/// <summary>Host keys that belong to the installation.</summary>
		public static string DefaultApplicationKeyPath => Path.Combine(AppPaths.InstallDir, "keys");

		/// <summary>
		/// A file shipped in the source tree, such as "docs/run.md": looked up beside the program and
		/// then in each folder above it.
		/// </summary>
		public static string ResolveRepoFile(string relPath)
		{
			for (var dir = new DirectoryInfo(AppContext.BaseDirectory); dir != null; dir = dir.Parent)
			{
				string candidate = Path.Combine(dir.FullName, relPath);
				if (File.Exists(candidate))
					return candidate;
			}
			return Path.Combine(AppContext.BaseDirectory, relPath);
		}
	}
}
