using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Rebex;
using Rebex.SftpServer.Config.RuntimeConfig;
using Rebex.SftpServer.Users;
using Serilog;

namespace Rebex.SftpServer.Server;

/// <summary>The outcome of an authentication attempt, as the handlers act on it.</summary>
public enum AuthenticationOutcome
{
	Accept,
	AcceptPartially,
	UserNotFound,
	Reject,
	Unknown,
	Locked,
	NotSupported
}

/// <summary>An authentication result: its kind, the credentials accepted so far, the impersonation and the user.</summary>
public sealed class SessionAuthenticationResult
{
	internal SessionAuthenticationResult(MultiFactorAuthenticationResult result)
	{
		Outcome = result.Type switch
		{
			MultiFactorAuthenticationResultType.Accept => AuthenticationOutcome.Accept,
			MultiFactorAuthenticationResultType.AcceptPartially => AuthenticationOutcome.AcceptPartially,
			MultiFactorAuthenticationResultType.UserNotFound => AuthenticationOutcome.UserNotFound,
			MultiFactorAuthenticationResultType.Reject => AuthenticationOutcome.Reject,
			MultiFactorAuthenticationResultType.Locked => AuthenticationOutcome.Locked,
			MultiFactorAuthenticationResultType.NotSupported => AuthenticationOutcome.NotSupported,
			_ => AuthenticationOutcome.Unknown
		};
		AcceptedCredentials = result.AcceptedCredentials;
		ImpersonationData = result.ImpersonationData;
		User = result.User;
	}

	public AuthenticationOutcome Outcome { get; }
	public CredentialType AcceptedCredentials { get; }
	public UserImpersonationData ImpersonationData { get; }
	public User User { get; }
}

/// <summary>What a session has been authenticated with so far.</summary>
public sealed class SessionCredentials
{
	public SessionCredentials(CredentialType accepted, UserImpersonationData impersonation)
	{
		AcceptedCredentials = accepted;
		ImpersonationData = impersonation;
	}

	public CredentialType AcceptedCredentials { get; }
	public UserImpersonationData ImpersonationData { get; }
}

/// <summary>One authentication request: the user name, what the client offered, and what was accepted before.</summary>
public sealed class AuthenticationRequest
{
	public AuthenticationRequest(string username, ServerSshAuthenticationEventArgs offered, CredentialType accepted)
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
public sealed class AuthenticationContext
{
	private AuthenticationContext(IPAddress clientAddress)
	{
		ClientAddress = clientAddress;
	}

	internal IPAddress ClientAddress { get; }

	public static AuthenticationContext FromEventArgs(AuthenticationRequestEventArgs e) => new AuthenticationContext(e.Offered.RemoteEndpoint);
}

/// <summary>Authenticates a request against the user store, through the session's logger.</summary>
public sealed class SessionAuthenticator
{
	private readonly IUserLocator _users;
	private readonly IAccountLockoutService _lockout;
	private readonly LocalPasswordValidator _passwordValidator;

	internal SessionAuthenticator(IUserLocator users, IAccountLockoutService lockout, LocalPasswordValidator passwordValidator)
	{
		_users = users;
		_lockout = lockout;
		_passwordValidator = passwordValidator;
	}

	public SessionAuthenticationResult Authenticate(ILogger logger, AuthenticationRequest request, AuthenticationContext context)
	{
		logger.Debug("Authenticating {User} from {Address}", request.Username, context.ClientAddress);
		var authenticator = new Authenticator(logger, _users, _lockout, _passwordValidator);
		return new SessionAuthenticationResult(authenticator.MultiFactorAuthenticate(request.Username, user => AuthenticationCredentials.FromEventArgs(request.Offered, user), request.Accepted));
	}
}

/// <summary>A session's access token: the user it was granted to.</summary>
public sealed class AccessToken
{
	private AccessToken(User user)
	{
		User = user;
	}

	public User User { get; }

	public static AccessToken Create(User user, UserImpersonationData impersonation) => new AccessToken(user);
}

/// <summary>
/// Which port forwardings the tunnelling section allows: none while it is disabled, otherwise those
/// to (local) or at (remote) one of its bindings' end points; a binding's wildcard address takes any
/// address.
/// </summary>
public sealed class TunnelPolicy
{
	private readonly SshTunnellingSection _section;

	internal TunnelPolicy(SshTunnellingSection section)
	{
		_section = section;
	}

	public bool IsAllowed(TunnelKind kind, string host, int port, User user)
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
public sealed class SessionRegistry
{
	private readonly ICollection<ServerSession> _sessions;

	internal SessionRegistry(ICollection<ServerSession> sessions)
	{
		_sessions = sessions;
	}

	public bool Remove(ServerSession session)
	{
		lock (_sessions)
			return _sessions.Remove(session);
	}
}

/// <summary>Logs an exception that is about to be thrown, and hands it back.</summary>
public static class ExceptionLog
{
	public static Exception Logged(Exception exception)
	{
		Log.Error(exception, "{Message:l}", exception.Message);
		return exception;
	}
}

/// <summary>Which server errors are worth logging, and which of them as warnings only.</summary>
public static class ServerErrors
{
	/// <summary>False for a session that was ended on purpose.</summary>
	public static bool IsWorthLogging(Exception exception) => exception is not (OperationCanceledException or ObjectDisposedException);

	/// <summary>Network trouble is a warning; anything else is an error.</summary>
	public static bool IsWarning(Exception exception) => exception is SocketException or IOException;
}
