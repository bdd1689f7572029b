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
		/// <summary>The folder, created when it is not there yet.</summary>
		public static string ConfigDir =>
			Directory.CreateDirectory(Environment.GetEnvironmentVariable("SFTPSERVER_CONFIG_DIR") is string dir && dir.Length > 0
				? dir
				: Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Rebex", "SftpServer")).FullName;

		public static string InstallDir => AppContext.BaseDirectory;

		public static string CustomizationFileName => Path.Combine(ConfigDir, "customization.json");

		/// <summary>The users and their login history, shared by the server and the web administration.</summary>
		public static string UserDatabaseFileName => Path.Combine(ConfigDir, "users.db");
	}
}
