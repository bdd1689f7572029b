using System;
using System.IO;

namespace Rebex.SftpServer
{
	/// <summary>
	/// Where the programs keep their files. The configuration folder is shared by the server and the
	/// web administration; the environment variable SFTPSERVER_CONFIG_DIR points it elsewhere.
	/// </summary>
	public static class AppPaths
	{
		public static string ConfigDir =>
			Environment.GetEnvironmentVariable("SFTPSERVER_CONFIG_DIR") is string dir && dir.Length > 0
				? Path.GetFullPath(dir)
				: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Rebex", "SftpServer");

		public static string InstallDir => AppContext.BaseDirectory;

		public static string CustomizationFileName => Path.Combine(ConfigDir, "customization.json");
	}
}
