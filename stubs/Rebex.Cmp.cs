// Stand-in for the algorithm name lists of the Rebex SSH library, which cannot be had here: the
// names that the SSH server stand-in (over Microsoft.DevTunnels.Ssh) supports.
namespace Rebex
{
	public static class Cmp
	{
		public static readonly string[] SupportedEncryptionAlgorithms = { "aes256-gcm@openssh.com", "aes256-ctr", "aes256-cbc" };
		public static readonly string[] SupportedKexAlgorithms = { "ecdh-sha2-nistp521", "ecdh-sha2-nistp384", "ecdh-sha2-nistp256", "diffie-hellman-group16-sha512", "diffie-hellman-group14-sha256" };
		public static readonly string[] SupportedMacAlgorithms = { "hmac-sha2-512-etm@openssh.com", "hmac-sha2-256-etm@openssh.com", "hmac-sha2-512", "hmac-sha2-256" };
		public static readonly string[] SupportedHostKeyAlgorithms = { "rsa-sha2-512", "rsa-sha2-256", "ecdsa-sha2-nistp521", "ecdsa-sha2-nistp384", "ecdsa-sha2-nistp256" };
	}
}
