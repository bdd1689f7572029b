// Stand-in for the SSH server library of Rebex.Net.Servers, which cannot be had here.
using System.Net;
using Rebex.Net;

namespace Rebex
{
	/// <summary>What a client offers to authenticate with: a password or a public key.</summary>
	public class ServerSshAuthenticationEventArgs : EventArgs
	{
		public string Password { get; set; }
		public SshPublicKey Key { get; set; }
		public IPAddress RemoteEndpoint { get; set; }
	}
}

namespace Rebex.Net.Servers
{
	/// <summary>The SSH server.</summary>
	public sealed class SshServer
	{
	}
}
