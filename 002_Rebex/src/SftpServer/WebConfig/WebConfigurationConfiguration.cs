using System.IO;
using System.Net;

namespace Rebex.SftpServer.WebConfig
{
	/// <summary>Where the web administration's own configuration lives, and where it listens by default.</summary>
	internal static class WebConfigurationConfiguration
	{
		public static string FileName => Path.Combine(AppPaths.ConfigDir, "webadmin.yaml");

		/// <summary>This machine's loopback only, so that nothing else reaches it until a binding says so.</summary>
		public static readonly IPEndPoint Address = new IPEndPoint(IPAddress.Loopback, 8089);
	}
}
