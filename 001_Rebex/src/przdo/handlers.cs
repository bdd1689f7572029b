using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Rebex;
using Rebex.SftpServer.Config.RuntimeConfig;
using Rebex.SftpServer.Users;
using Serilog;

namespace przdo;

/// <summary>The outcome of an authentication attempt, as the handlers act on it.</summary>
public enum gsmys
{
	ijqvb,
	pxsdh,
	npmrp,
	vzjyj,
	eutk,
	hxrpy,
	oezgc
}

/// <summary>An authentication result: its kind, the credentials accepted so far, the impersonation and the user.</summary>
public sealed class nakhw
{
	internal nakhw(MultiFactorAuthenticationResult result)
	{
		leqlo = result.Type switch
		{
			MultiFactorAuthenticationResultType.Accept => gsmys.ijqvb,
			MultiFactorAuthenticationResultType.AcceptPartially => gsmys.pxsdh,
			MultiFactorAuthenticationResultType.UserNotFound => gsmys.npmrp,
			MultiFactorAuthenticationResultType.Reject => gsmys.vzjyj,
			MultiFactorAuthenticationResultType.Locked => gsmys.hxrpy,
			MultiFactorAuthenticationResultType.NotSupported => gsmys.oezgc,
			_ => gsmys.eutk
		};
		witjr = result.AcceptedCredentials;
		uejne = result.ImpersonationData;
		zmara = result.User;
	}

	public gsmys leqlo { get; }
	public CredentialType witjr { get; }
	public UserImpersonationData uejne { get; }
	public User zmara { get; }
}

/// <summary>What a session has been authenticated with so far.</summary>
public sealed class tzetn
{
	public tzetn(CredentialType accepted, UserImpersonationData impersonation)
	{
		cvljf = accepted;
		voyak = impersonation;
	}

	public CredentialType cvljf { get; }
	public UserImpersonationData voyak { get; }
}

/// <summary>One authentication request: the user name, what the client offered, and what was accepted before.</summary>
public sealed class kincm
{
	public kincm(string username, ServerSshAuthenticationEventArgs offered, CredentialType accepted)
	{
		Username = username;
		Offered = offered;
		Accepted = accepted;
	}

	internal string Username { get; }
	internal ServerSshAuthenticationEventArgs Offered { get; }
	internal CredentialType Accepted { get; }
}

/// <summary>Where an authentication request comes from.</summary>
public sealed class zqvwy
{
	private zqvwy(IPAddress clientAddress)
	{
		ClientAddress = clientAddress;
	}

	internal IPAddress ClientAddress { get; }

	public static zqvwy rxtqq(vlzcy e) => new zqvwy(e.ikjbv.RemoteEndpoint);
}

/// <summary>Authenticates a request against the user store, through the session's logger.</summary>
public sealed class oppdv
{
	private readonly IUserLocator _users;
	private readonly IAccountLockoutService _lockout;
	private readonly LocalPasswordValidator _passwordValidator;

	internal oppdv(IUserLocator users, IAccountLockoutService lockout, LocalPasswordValidator passwordValidator)
	{
		_users = users;
		_lockout = lockout;
		_passwordValidator = passwordValidator;
	}

	public nakhw qjofl(ILogger logger, kincm request, zqvwy context)
	{
		logger.Debug("Authenticating {User} from {Address}", request.Username, context.ClientAddress);
		var authenticator = new Authenticator(logger, _users, _lockout, _passwordValidator);
		return new nakhw(authenticator.MultiFactorAuthenticate(request.Username, user => AuthenticationCredentials.FromEventArgs(request.Offered, user), request.Accepted));
	}
}

/// <summary>A session's access token: the user it was granted to.</summary>
public sealed class nhvoc
{
	private nhvoc(User user)
	{
		vjvgn = user;
	}

	public User vjvgn { get; }

	public static nhvoc npvwy(User user, UserImpersonationData impersonation) => new nhvoc(user);
}

/// <summary>
/// Which port forwardings the tunnelling section allows: none while it is disabled, otherwise those
/// to (local) or at (remote) one of its bindings' end points; a binding's wildcard address takes any
/// address.
/// </summary>
public sealed class wvgic
{
	private readonly SshTunnellingSection _section;

	internal wvgic(SshTunnellingSection section)
	{
		_section = section;
	}

	public bool gjgve(TunnelKind kind, string host, int port, User user)
	{
		if (!_section.Enabled)
			return false;
		IPAddress[] addresses;
		try
		{
			addresses = IPAddress.TryParse(host, out var address) ? new[] { address } : Dns.GetHostAddresses(host);
		}
		catch (SocketException)
		{
			return false;
		}
		return _section.Endpoints.Any(ep => ep.Port == port &&
			(ep.Address.Equals(IPAddress.Any) || ep.Address.Equals(IPAddress.IPv6Any) || addresses.Contains(ep.Address)));
	}
}

/// <summary>The server's open sessions, from which a closed one is taken out.</summary>
public sealed class uqnec
{
	private readonly ICollection<ServerSession> _sessions;

	internal uqnec(ICollection<ServerSession> sessions)
	{
		_sessions = sessions;
	}

	public bool deiff(ServerSession session)
	{
		lock (_sessions)
			return _sessions.Remove(session);
	}
}

/// <summary>Logs an exception that is about to be thrown, and hands it back.</summary>
public static class jsbob
{
	public static Exception monui(Exception exception)
	{
		Log.Error(exception, "{Message:l}", exception.Message);
		return exception;
	}
}

/// <summary>Which server errors are worth logging, and which of them as warnings only.</summary>
public static class qmgtf
{
	/// <summary>False for a session that was ended on purpose.</summary>
	public static bool nazjf(Exception exception) => exception is not (OperationCanceledException or ObjectDisposedException);

	/// <summary>Network trouble is a warning; anything else is an error.</summary>
	public static bool vzyzu(Exception exception) => exception is SocketException or IOException;
}
