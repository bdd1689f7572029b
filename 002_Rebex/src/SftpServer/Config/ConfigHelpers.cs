using System;
using System.IO;
using System.Text.Json;

namespace Rebex.SftpServer.Config
{
	internal static class NullableExtensions
	{
		/// <summary>Maps a value that is there and keeps null as null.</summary>
		public static TResult? Map<T, TResult>(this T? value, Func<T, TResult> map) where T : struct where TResult : struct
		{
			return value.HasValue ? map(value.Value) : null;
		}
	}

	internal static class PathHelper
	{
		/// <summary>
		/// A configured location as a full path: environment variables are expanded and a relative
		/// path is taken from the configuration folder.
		/// </summary>
		public static string NormalizeLocation(string location)
		{
			return Path.GetFullPath(Environment.ExpandEnvironmentVariables(location), AppPaths.ConfigDir);
		}
	}

	internal static class CustomLoggingConfiguration
	{
		/// <summary>Reads a custom Serilog configuration (JSON); throws when it cannot be read.</summary>
		public static void Read(string path)
		{
			using (JsonDocument.Parse(File.ReadAllText(path))) { }
		}
	}
}
