// Stand-in for the SSH/SFTP server library of Rebex.Net.Servers, which cannot be had here. The SSH
// protocol (key exchange, host keys, password and public-key authentication, port forwarding) is
// handed on to Microsoft.DevTunnels.Ssh; local forwards are connected here. The server raises its
// events under the names the handlers use. No served package provides an SFTP file subsystem: its
// request, like shell and exec, is refused.
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Reflection;
using System.Security.Claims;
using System.Security.Cryptography;
using Microsoft.DevTunnels.Ssh;
using Microsoft.DevTunnels.Ssh.Algorithms;
using Microsoft.DevTunnels.Ssh.Events;
using Microsoft.DevTunnels.Ssh.Messages;
using Microsoft.DevTunnels.Ssh.Tcp;
using Rebex.Net;
using Renci.SshNet.Security;

namespace Rebex
{
	/// <summary>What a client offers to authenticate with: a password or a public key.</summary>
	public class ServerSshAuthenticationEventArgs : EventArgs
	{
		public string Password { get; set; }
		public SshPublicKey Key { get; set; }
		public IPAddress RemoteEndpoint { get; set; }
	}

	public enum TunnelKind
	{
		/// <summary>The client asks the server to connect to an address (direct-tcpip).</summary>
		LocalForward,
		/// <summary>The client asks the server to listen at an address (tcpip-forward).</summary>
		RemoteForward
	}

	/// <summary>A client's session.</summary>
	public sealed class ServerSession
	{
		internal ServerSession(int id, EndPoint remoteEndPoint)
		{
			Id = id;
			RemoteEndPoint = remoteEndPoint;
		}

		/// <summary>The session's number.</summary>
		public int Id { get; }
		/// <summary>The user name the client authenticates as.</summary>
		public string UserName { get; internal set; }
		/// <summary>The client's end point.</summary>
		public EndPoint RemoteEndPoint { get; }
		/// <summary>The state the authentication handler keeps between attempts.</summary>
		public object AuthenticationState { get; internal set; }
		/// <summary>The access token the session was granted.</summary>
		public object AccessToken { get; internal set; }
	}

	/// <summary>An authentication attempt, to be accepted, accepted in part or rejected.</summary>
	public sealed class AuthenticationRequestEventArgs : EventArgs
	{
		internal AuthenticationRequestEventArgs(ServerSession session, string username, ServerSshAuthenticationEventArgs offered)
		{
			Session = session;
			UserName = username;
			Offered = offered;
		}

		public ServerSession Session { get; }
		public string UserName { get; }
		public ServerSshAuthenticationEventArgs Offered { get; }
		/// <summary>A message for the client when the attempt is rejected.</summary>
		public string Message { get; set; }
		internal bool Accepted { get; private set; }

		public void Accept(object accessToken, object state)
		{
			Session.AccessToken = accessToken;
			Session.AuthenticationState = state;
			Accepted = true;
		}

		/// <summary>This credential is right but another is needed: it is remembered and the attempt fails.</summary>
		public void AcceptPartially(object state) => Session.AuthenticationState = state;

		public void Reject() => Accepted = false;
	}

	/// <summary>A client connecting; set Allow to false to refuse it.</summary>
	public sealed class ConnectingEventArgs : EventArgs
	{
		internal ConnectingEventArgs(IPAddress address) { Address = address; }
		public IPAddress Address { get; }
		public bool Allow { get; set; } = true;
	}

	/// <summary>An error of the server or of a session (Session is null for the server's own).</summary>
	public sealed class ServerErrorEventArgs : EventArgs
	{
		internal ServerErrorEventArgs(Exception exception, ServerSession session, string operation)
		{
			Error = exception;
			Session = session;
			Operation = operation;
		}

		public Exception Error { get; }
		public ServerSession Session { get; }
		public string Operation { get; }
	}

	/// <summary>A session that has ended.</summary>
	public sealed class SessionClosedEventArgs : EventArgs
	{
		internal SessionClosedEventArgs(ServerSession session) { Session = session; }
		public ServerSession Session { get; }
	}

	/// <summary>A port forwarding request, to be accepted or rejected.</summary>
	public sealed class TunnelRequestEventArgs : EventArgs
	{
		internal TunnelRequestEventArgs(ServerSession session, TunnelKind kind, string host, int port)
		{
			Session = session;
			Kind = kind;
			Host = host;
			Port = port;
		}

		public ServerSession Session { get; }
		public TunnelKind Kind { get; }
		public string Host { get; }
		public int Port { get; }
		public object AccessToken => Session.AccessToken;
		internal bool Accepted { get; private set; }

		public void Accept() => Accepted = true;
		public void Reject() => Accepted = false;
	}
}

namespace Rebex.Net.Servers
{
	/// <summary>The SSH server: binds end points, accepts clients and raises the events of their sessions.</summary>
	public sealed class SshServer : IDisposable
	{
		private readonly List<TcpListener> _listeners = new List<TcpListener>();
		private readonly List<IKeyPair> _hostKeys = new List<IKeyPair>();
		private readonly Func<SshSessionConfiguration> _configuration;
		private readonly CancellationTokenSource _stop = new CancellationTokenSource();
		private int _lastId;

		/// <param name="algorithms">The algorithm names allowed; of each kind, those the protocol library implements are offered.</param>
		public SshServer(IEnumerable<string> algorithms)
		{
			var allowed = new HashSet<string>(algorithms);
			_configuration = () =>
			{
				var config = new SshSessionConfiguration();
				config.AddService(typeof(PortForwardingService));
				Keep(config.KeyExchangeAlgorithms, allowed);
				Keep(config.PublicKeyAlgorithms, allowed);
				Keep(config.EncryptionAlgorithms, allowed);
				Keep(config.HmacAlgorithms, allowed);
				return config;
			};
		}

		private static void Keep<T>(ICollection<T> algorithms, HashSet<string> allowed) where T : SshAlgorithm
		{
			foreach (var algorithm in algorithms.Where(a => a != null && !allowed.Contains(a.Name)).ToList())
				algorithms.Remove(algorithm);
		}

		public event EventHandler<AuthenticationRequestEventArgs> Authentication;
		public event EventHandler<ConnectingEventArgs> Connecting;
		public event EventHandler<ServerErrorEventArgs> ErrorOccurred;
		public event EventHandler<SessionClosedEventArgs> SessionClosed;
		public event EventHandler<TunnelRequestEventArgs> TunnelRequested;

		/// <summary>The open sessions.</summary>
		public ICollection<ServerSession> Sessions { get; } = new List<ServerSession>();

		/// <summary>Adds an RSA or ECDSA host key.</summary>
		public void AddHostKey(SshPrivateKey key)
		{
			switch (key.Key)
			{
				case RsaKey rsa:
					var pair = new Rsa.KeyPair();
					int size = (int)(rsa.Modulus.GetBitLength() + 7) / 8;
					pair.ImportParameters(new RSAParameters
					{
						Modulus = Bytes(rsa.Modulus, size),
						Exponent = Bytes(rsa.Exponent, 0),
						D = Bytes(rsa.D, size),
						P = Bytes(rsa.P, (size + 1) / 2),
						Q = Bytes(rsa.Q, (size + 1) / 2),
						DP = Bytes(rsa.DP, (size + 1) / 2),
						DQ = Bytes(rsa.DQ, (size + 1) / 2),
						InverseQ = Bytes(rsa.InverseQ, (size + 1) / 2)
					});
					_hostKeys.Add(pair);
					break;
				case EcdsaKey ecdsa:
					var ec = new Microsoft.DevTunnels.Ssh.Algorithms.ECDsa.KeyPair();
					ec.ImportParameters(ecdsa.Ecdsa.ExportParameters(true));
					_hostKeys.Add(ec);
					break;
				default:
					throw new NotSupportedException($"Host key {key.KeyAlgorithmId} is not supported.");
			}
		}

		private static byte[] Bytes(BigInteger value, int length)
		{
			var bytes = value.ToByteArray(isUnsigned: true, isBigEndian: true);
			return length <= bytes.Length ? bytes : new byte[length - bytes.Length].Concat(bytes).ToArray();
		}

		public void Bind(IPEndPoint endPoint)
		{
			var listener = new TcpListener(endPoint);
			listener.Start();
			_listeners.Add(listener);
		}

		/// <summary>The end points it listens on.</summary>
		public IEnumerable<IPEndPoint> EndPoints => _listeners.Select(l => (IPEndPoint)l.LocalEndpoint);

		public void Start()
		{
			if (_hostKeys.Count == 0)
				throw new InvalidOperationException("No host key is loaded.");
			foreach (var listener in _listeners)
				_ = AcceptAsync(listener);
		}

		private async Task AcceptAsync(TcpListener listener)
		{
			while (!_stop.IsCancellationRequested)
			{
				TcpClient client;
				try
				{
					client = await listener.AcceptTcpClientAsync(_stop.Token);
				}
				catch (Exception ex) when (ex is OperationCanceledException or ObjectDisposedException)
				{
					return;
				}
				catch (SocketException ex)
				{
					ErrorOccurred?.Invoke(this, new ServerErrorEventArgs(ex, null, "accept"));
					continue;
				}
				_ = RunSessionAsync(client);
			}
		}

		private async Task RunSessionAsync(TcpClient client)
		{
			var remote = (IPEndPoint)client.Client.RemoteEndPoint;
			var connecting = new ConnectingEventArgs(remote.Address.IsIPv4MappedToIPv6 ? remote.Address.MapToIPv4() : remote.Address);
			Connecting?.Invoke(this, connecting);
			if (!connecting.Allow)
			{
				client.Dispose();
				return;
			}

			var session = new ServerSession(Interlocked.Increment(ref _lastId), remote);
			lock (Sessions)
				Sessions.Add(session);
			var ssh = new SshServerSession(_configuration(), new System.Diagnostics.TraceSource(nameof(SshServer)));
			ssh.Credentials = new SshServerCredentials(_hostKeys.ToArray());
			ssh.Authenticating += (_, e) => Authenticate(session, connecting.Address, e);
			ssh.Request += (_, e) => OnSessionRequest(session, e);
			ssh.ChannelOpening += (_, e) => OnChannelOpening(session, e);
			// Local forwardings are connected by ConnectAsync: a connection of the port forwarding service's
			// own that fails ends the client's session, as Refused tells.
			ssh.ServiceActivated += (_, service) =>
			{
				if (service is PortForwardingService forwarding)
					forwarding.ForwardConnectionsToLocalPorts = false;
			};
			var closed = new TaskCompletionSource<Exception>();
			ssh.Closed += (_, e) => closed.TrySetResult(e.Exception);
			Exception error;
			try
			{
				using (client)
				using (ssh)
				{
					await ssh.ConnectAsync(client.GetStream(), _stop.Token);
					error = await closed.Task.WaitAsync(_stop.Token);
				}
			}
			catch (OperationCanceledException)
			{
				error = null;
			}
			catch (Exception ex)
			{
				error = ex;
			}
			// A client that hangs up is no error.
			if (error != null && !(error is SshConnectionException { DisconnectReason: SshDisconnectReason.ConnectionLost or SshDisconnectReason.ByApplication }))
				ErrorOccurred?.Invoke(this, new ServerErrorEventArgs(error, session, "session"));
			SessionClosed?.Invoke(this, new SessionClosedEventArgs(session));
		}

		private void Authenticate(ServerSession session, IPAddress address, SshAuthenticatingEventArgs e)
		{
			var offered = new ServerSshAuthenticationEventArgs { RemoteEndpoint = address };
			switch (e.AuthenticationType)
			{
				case SshAuthenticationType.ClientPassword:
					offered.Password = e.Password;
					break;
				case SshAuthenticationType.ClientPublicKeyQuery:
					// Whether a key would do is decided when the client signs with it.
					e.AuthenticationTask = Task.FromResult(new ClaimsPrincipal());
					return;
				case SshAuthenticationType.ClientPublicKey:
					offered.Key = new SshPublicKey(e.PublicKey.GetPublicKeyBytes(null).ToArray());
					break;
				default:
					return;
			}
			session.UserName = e.Username;
			var attempt = new AuthenticationRequestEventArgs(session, e.Username, offered);
			Authentication?.Invoke(this, attempt);
			if (attempt.Accepted)
				e.AuthenticationTask = Task.FromResult(new ClaimsPrincipal(new ClaimsIdentity(new[] { new Claim(ClaimTypes.Name, e.Username) }, "ssh")));
		}

		private bool Tunnel(ServerSession session, TunnelKind kind, string host, int port)
		{
			if (session.AccessToken == null)
				return false;
			var request = new TunnelRequestEventArgs(session, kind, host, port);
			TunnelRequested?.Invoke(this, request);
			return request.Accepted;
		}

		private void OnSessionRequest(ServerSession session, SshRequestEventArgs<SessionRequestMessage> e)
		{
			if (e.RequestType == "tcpip-forward" && e.Request.ConvertTo<PortForwardRequestMessage>() is { } forward)
				e.IsAuthorized = Tunnel(session, TunnelKind.RemoteForward, forward.AddressToBind, (int)forward.Port);
		}

		private void OnChannelOpening(ServerSession session, SshChannelOpeningEventArgs e)
		{
			if (e.Request.ChannelType == "direct-tcpip")
			{
				var forward = e.Request.ConvertTo<PortForwardChannelOpenMessage>();
				if (Tunnel(session, TunnelKind.LocalForward, forward.Host, (int)forward.Port))
					e.OpeningTask = ConnectAsync(e.Channel, forward.Host, (int)forward.Port, e.Cancellation);
				else
				{
					Refused(e.Channel);
					e.FailureReason = SshChannelOpenFailureReason.AdministrativelyProhibited;
				}
			}
			else if (e.Request.ChannelType == SshChannel.SessionChannelType)
			{
				// A session channel opens, but what it asks for (sftp subsystem, shell, exec) is refused.
				e.Channel.Request += (_, r) => r.IsAuthorized = false;
			}
		}

		/// <summary>Connects a local forwarding's channel to its end point and relays between the two until either ends.</summary>
		private static async Task<ChannelMessage> ConnectAsync(SshChannel channel, string host, int port, CancellationToken cancellation)
		{
			var tcp = new TcpClient();
			try
			{
				await tcp.ConnectAsync(host, port, cancellation);
			}
			catch (SocketException ex)
			{
				tcp.Dispose();
				Refused(channel);
				return new ChannelOpenFailureMessage { ReasonCode = SshChannelOpenFailureReason.ConnectFailed, Description = ex.Message };
			}
			_ = RelayAsync(tcp, new SshStream(channel));
			return new ChannelOpenConfirmationMessage();
		}

		private static async Task RelayAsync(TcpClient tcp, SshStream channel)
		{
			using (tcp)
			using (channel)
				await Task.WhenAny(tcp.GetStream().CopyToAsync(channel), channel.CopyToAsync(tcp.GetStream()));
		}

		/// <summary>
		/// The protocol library disposes a channel it refuses, and the disposal sends SSH_MSG_CHANNEL_CLOSE
		/// for the client's channel number, which the client freed on the refusal; OpenSSH then ends the
		/// whole session. Marking the channel closed by the client beforehand keeps that message back.
		/// </summary>
		private static void Refused(SshChannel channel) =>
			typeof(SshChannel).GetField("remoteClosed", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(channel, true);

		public void Dispose()
		{
			_stop.Cancel();
			foreach (var listener in _listeners)
				listener.Stop();
		}
	}
}
