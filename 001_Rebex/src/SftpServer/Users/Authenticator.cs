/*
 * Authenticates users by password or public key, merges each step into a multi-factor result and
 * reports outcomes to a lockout service. MultiFactorAuthenticate finds the user and checks
 * lockout. It then builds credentials through the caller's callback and passes them to
 * Authenticate. Authenticate dispatches by credential type to the password path (local validator
 * or Windows account) or to the public key path. Each path returns Success, Fail or NotSupported.
 * Only a Windows password check can return an impersonation token through impData.
 */
using System;
using System.Linq;
using Rebex.Net;
using Rebex.SftpServer.Config.RuntimeConfig;
using Serilog;

namespace Rebex.SftpServer.Users
{
	internal class Authenticator : IUserAuthenticator
	{
		private readonly IUserLocator _userLocator;
		private readonly IAccountLockoutService _lockoutService;
		private readonly ILogger _log;
		/// <summary>
		/// Delegate that checks a local password; it is called with the user and the supplied
		/// password and its result is used as a match or no match.
		/// </summary>
		private readonly LocalPasswordValidator _pwdValidator;

		public Authenticator(ILogger logger, IUserLocator userLocator, IAccountLockoutService lockoutService, LocalPasswordValidator pwdValidator)
		{
			_log = logger ?? throw new ArgumentNullException(nameof(logger));
			_pwdValidator = pwdValidator ?? throw new ArgumentNullException(nameof(pwdValidator));
			_userLocator = userLocator ?? throw new ArgumentNullException(nameof(userLocator));
			_lockoutService = lockoutService ?? throw new ArgumentNullException(nameof(lockoutService));
		}

		/// <summary>
		/// acceptedCredentials carries the credential types already accepted in earlier steps, and
		/// the returned result carries the updated set so the caller can pass it back on the next
		/// attempt.
		/// </summary>
		public MultiFactorAuthenticationResult MultiFactorAuthenticate(string username, Func<User, AuthenticationCredentials> credFunc, CredentialType acceptedCredentials)
		{
			MultiFactorAuthenticationResult result;

			// For an unknown user, credFunc is never called and the lockout service is not
			// touched.
			if (_userLocator.TryGetUser(username, out var user) == false)
			{
				result = new MultiFactorAuthenticationResult(null, MultiFactorAuthenticationResultType.UserNotFound, acceptedCredentials, null);
			}
			else if (_lockoutService.IsAccountLockedOut(user.Username))
			{
				result = new MultiFactorAuthenticationResult(null, MultiFactorAuthenticationResultType.Locked, acceptedCredentials, null);
			}
			else
			{
				// The callback runs only for a found user who is not locked out, so credentials
				// are built against the resolved User.
				var creds = credFunc(user);

				var r = Authenticate(creds, out var impData);

				switch (r)
				{
					case AuthenticationResult.Fail:
						// Only Fail counts toward lockout; a NotSupported result, such as a method
						// disabled for the user, leaves the failure count alone.
						_lockoutService.UserAuthenticationFailed(user.Username);

						result = new MultiFactorAuthenticationResult(user, MultiFactorAuthenticationResultType.Reject, acceptedCredentials, null);

						break;

					case AuthenticationResult.Success:
						// For example, a user who needs both password and key sends a valid
						// password first. The set becomes Password, HasAllCredentials is false,
						// and AcceptPartially is returned. Passing that set back with a valid key
						// adds the key type and yields Accept.
						acceptedCredentials |= creds.Type;
						bool partialsuccess = !user.HasAllCredentials(acceptedCredentials);
						if (partialsuccess)
						{
							result = new MultiFactorAuthenticationResult(user, MultiFactorAuthenticationResultType.AcceptPartially, acceptedCredentials, impData);
						}
						else
						{
							// Success is reported to the lockout service only once every required
							// credential type has been accepted, not after a partial step.
							_lockoutService.UserAuthenticationSucceeded(user.Username);

							result = new MultiFactorAuthenticationResult(user, MultiFactorAuthenticationResultType.Accept, acceptedCredentials, impData);
						}

						break;
					case AuthenticationResult.NotSupported:
						result = new MultiFactorAuthenticationResult(user, MultiFactorAuthenticationResultType.NotSupported, acceptedCredentials, null);

						break;

					default:
						// Any other AuthenticationResult value ends in an exception rather than a
						// result.
						throw new NotSupportedException();
				}
			}


			return result;
		}


		public AuthenticationResult Authenticate(AuthenticationCredentials credentials, out UserImpersonationData impData)
		{
			if (credentials == null) throw new ArgumentNullException(nameof(credentials));

			// Cleared first so the public key and unsupported paths always return null
			// impersonation data.
			impData = null;

			AuthenticationResult result;
			if (credentials is PasswordAuthenticationCredentials pw)
				result = AuthenticatePassword(pw, _pwdValidator, out impData);
			else if (credentials is PublicKeyAuthenticationCredentials pk)
				result = AuthenticatePublicKey(pk);
			else
				result = AuthenticationResult.NotSupported;

			return result;
		}


		private AuthenticationResult AuthenticatePasswordLocal(PasswordAuthenticationCredentials cred, LocalPasswordValidator pwdValidator)
		{
			// With no stored hash, the outcome depends on the user's setting. If password auth is
			// Required, the attempt counts as a failed login; otherwise it is only reported as
			// unsupported.
			if (cred.User.Hash == null)
			{
				if (cred.User.PasswordAuth == AuthenticationMode.Required)
				{
					_log.Warning("{ClientId} supplied a password but password is not set for the user.", cred.ToClientString());
					return AuthenticationResult.Fail;
				}

				_log.Warning("{ClientId} supplied a password but password authentication is disabled for the user.", cred.ToClientString());
				return AuthenticationResult.NotSupported;
			}

			var isPwdValid = pwdValidator(cred.User, cred.Password);
			AuthenticationResult result;

			if (!isPwdValid)
			{
				_log.Warning("{ClientId} supplied a password but the password doesn't match.", cred.ToClientString());
				result = AuthenticationResult.Fail;
			}
			else
			{
				_log.Debug("{ClientId} authenticated using password.", cred.ToClientString());
				result = AuthenticationResult.Success;
			}

			return result;
		}


		private AuthenticationResult AuthenticatePasswordWindows(PasswordAuthenticationCredentials cred, out UserImpersonationData impData)
		{
			impData = null;

			// No linked Windows account means this method does not apply to the user, so
			// NotSupported is returned rather than Fail.
			if (cred.User.WindowsAccount == null)
			{
				_log.Warning("{ClientId} supplied a password but Windows account is not associated for the user.", cred.ToClientString());
				return AuthenticationResult.NotSupported;
			}

			// A linked account name that cannot be found is treated as a failed login.
			if (WindowsUser.TryLookup(cred.User.WindowsAccount, out var wa) == false)
			{
				_log.Warning("{ClientId} supplied a password for Windows authentication as {WinAccount} but the account does not exist.", cred.ToClientString(), cred.User.WindowsAccount);
				return AuthenticationResult.Fail;
			}

			var authenticated = WindowsAuthenticator.TryAuthenticateWithToken(wa, cred.Password, cred.User.PasswordAuthMode, out var hToken);

			AuthenticationResult result;
			if (authenticated == false)
			{
				_log.Warning("{ClientId} supplied a password for Windows authentication as {WinAccount} but the password doesn't match.", cred.ToClientString(), cred.User.WindowsAccount);
				result = AuthenticationResult.Fail;
			}
			else
			{
				// On success the token is either handed to the caller inside the impersonation
				// data, which then owns it, or disposed at once so it is not left open.
				if (cred.User.Impersonate)
				{
					impData = new UserImpersonationData(hToken, null);
				}
				else
				{
					hToken.Dispose();
				}

				_log.Debug("{ClientId} authenticated as {WinAccount} using password with Windows authentication.", cred.ToClientString(), cred.User.WindowsAccount);

				result = AuthenticationResult.Success;
			}

			return result;
		}


		private AuthenticationResult AuthenticatePassword(PasswordAuthenticationCredentials cred, LocalPasswordValidator pwdValidator, out UserImpersonationData impData)
		{
			if (cred == null) throw new ArgumentNullException(nameof(cred));

			AuthenticationResult result;

			impData = null;

			// Disabled is checked before the mode, so a disabled user never reaches either
			// validator. Any mode other than Local takes the Windows path.
			if (cred.User.PasswordAuth == AuthenticationMode.Disabled)
			{
				result = AuthenticationResult.NotSupported;
				_log.Warning("{ClientId} supplied a password but the user has password authentication disabled.", cred.ToClientString());
			}
			else if (cred.User.PasswordAuthMode == PasswordAuthMode.Local)
			{
				result = AuthenticatePasswordLocal(cred, pwdValidator);
			}
			else
			{
				result = AuthenticatePasswordWindows(cred, out impData);
			}

			return result;
		}


		private AuthenticationResult AuthenticatePublicKey(PublicKeyAuthenticationCredentials cred)
		{
			if (cred == null) throw new ArgumentNullException(nameof(cred));

			AuthenticationResult result;

			if (cred.User.PublicKeyAuth == AuthenticationMode.Disabled)
			{
				result = AuthenticationResult.NotSupported;
				_log.Warning("{ClientId} uses public key authentication but the user has PK authentication disabled.", cred.ToClientString());
			}
			else if (cred.User.Keys.Length == 0)
			{
				_log.Warning("{ClientId} supplied key but user has no associated keys", cred.ToClientString());
				if (cred.User.PublicKeyAuth == AuthenticationMode.Required)
				{
					result = AuthenticationResult.Fail;
				}
				else
				{
					result = AuthenticationResult.NotSupported;
				}
			}
			else if (cred.User.Keys.Any(k => k.PublicKey.Matches(cred.Key)))
			{
				_log.Debug("{ClientId} authenticated using public key {Fingerprint}.", cred.ToClientString(), cred.Key.Fingerprint);
				result = AuthenticationResult.Success;
			}
			else
			{
				_log.Warning("{ClientId} uses public key authentication but the keys do not match. Client public key is {KeyAlgorithmId} {KeySize}-bit {Fingerprint}", cred.ToClientString(), cred.Key.KeyAlgorithmId, cred.Key.KeySize, cred.Key.Fingerprint);
				result = AuthenticationResult.Fail;
			}

			return result;
		}
	}
}
