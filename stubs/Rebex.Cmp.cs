// Stand-in for the algorithm name lists of the Rebex SSH library, which cannot be had here: every
// name of the project's algorithm suites (AlgorithmSuites "__ALL"). The SSH server stand-in
// negotiates those of them that Microsoft.DevTunnels.Ssh implements.
using Rebex.SftpServer;

namespace Rebex
{
	public static class Cmp
	{
		public static readonly string[] SupportedEncryptionAlgorithms = AlgorithmSuites.Encryption.Expand(new[] { AlgorithmSuites.AllMacro });
		public static readonly string[] SupportedKexAlgorithms = AlgorithmSuites.Kex.Expand(new[] { AlgorithmSuites.AllMacro });
		public static readonly string[] SupportedMacAlgorithms = AlgorithmSuites.Mac.Expand(new[] { AlgorithmSuites.AllMacro });
		public static readonly string[] SupportedHostKeyAlgorithms = AlgorithmSuites.HostKey.Expand(new[] { AlgorithmSuites.AllMacro });
	}
}
