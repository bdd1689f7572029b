/*
 * Checks one credential step for an SFTP user and tracks how far a multi-factor login has got.
 * MultiFactorAuthenticate finds the user and refuses locked accounts. It then has the caller build
 * credentials for that user and passes them to Authenticate, which sends them to a password check
 * (a local validator or a Windows logon) or to a public key check. A successful step adds its
 * credential type to the accepted set, and the result becomes Accept only once the user holds
 * every required credential. Failed steps are reported to the lockout service, and a Windows logon
 * can hand back a token for impersonation.
 */
using System;
using System.Linq;
using Serilog;
using Microsoft.Win32.SafeHandles;
using Rebex.Net;
using Rebex.SftpServer.Config;
using Rebex.SftpServer.Users.Windows;

namespace Rebex.SftpServer.Users
{
    /// <summary>
    /// Authenticates users against a given configuration (<see cref="RuntimeConfig"/>).
    /// </summary>
    internal class Authenticator : IUserAuthenticator
    {
        private readonly IUserLocator _userLocator;
        /// <summary>
        /// Consulted before any credential is checked. It is told about fully accepted logins and
        /// about Fail results; NotSupported results reach it neither way.
        /// </summary>
        private readonly IAccountLockoutService _lockoutService;
        private readonly ILogger _log;
        /// <summary>
        /// Called with the user and the supplied password and expected to return true on a match;
        /// it is used only when the user's password mode is Local.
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
        /// acceptedCredentials carries the flags of earlier steps in this login and is returned
        /// with this step's type added on success, so the caller must feed it back on the next
        /// step.
        /// </summary>
        public MultiFactorAuthenticationResult MultiFactorAuthenticate(string username, Func<User, AuthenticationCredentials> credFunc, CredentialType acceptedCredentials)
        {
            // Unknown and locked-out users return before credFunc runs, so no credentials are
            // built or checked for them.
            if (!_userLocator.TryGetUser(username, out var user))
                return new MultiFactorAuthenticationResult(null, MultiFactorAuthenticationResultType.UserNotFound, acceptedCredentials);

            if (_lockoutService.IsAccountLockedOut(user.Username))
                return new MultiFactorAuthenticationResult(null, MultiFactorAuthenticationResultType.Locked, acceptedCredentials);

            var cred = credFunc.Invoke(user);
            switch (Authenticate(cred, out var impData))
            {
                case AuthenticationResult.NotSupported:
                    return new MultiFactorAuthenticationResult(user, MultiFactorAuthenticationResultType.NotSupported, acceptedCredentials);
                case AuthenticationResult.Success:
                    // Example: a user needs a password and a public key, and an earlier step
                    // already accepted the key. A password success now sets both flags,
                    // HasAllCredentials can report true, and the result is Accept. The first step
                    // alone would give AcceptPartially.
                    acceptedCredentials |= cred.Type;
                    var isPartial = !user.HasAllCredentials(acceptedCredentials);
                    if (!isPartial)
                    {
                        // Success is reported to lockout only on full acceptance, so partial steps
                        // leave the lockout state as it was.
                        _lockoutService.UserAuthenticationSucceeded(user.Username);

                        return new MultiFactorAuthenticationResult(user, MultiFactorAuthenticationResultType.Accept, acceptedCredentials, impData);
                    }

                    return new MultiFactorAuthenticationResult(user, MultiFactorAuthenticationResultType.AcceptPartially, acceptedCredentials, impData);
                case AuthenticationResult.Fail:
                    // Only Fail counts against the account. The break then leads to Reject with
                    // acceptedCredentials unchanged.
                    _lockoutService.UserAuthenticationFailed(user.Username);
                    break;
                default:
                    // Any AuthenticationResult value not handled above throws rather than being
                    // treated as a rejection.
                    throw new NotSupportedException();
            }
            // Authentication failed
            return new MultiFactorAuthenticationResult(user, MultiFactorAuthenticationResultType.Reject, acceptedCredentials);
        }

        /// <summary>
        /// Password credentials are tested first, then public key; any other credential type yields
        /// NotSupported. impData stays null unless the Windows password path succeeds for a user
        /// with Impersonate set.
        /// </summary>
        public AuthenticationResult Authenticate(AuthenticationCredentials credentials, out UserImpersonationData impData)
        {
            if (credentials == null) throw new ArgumentNullException(nameof(credentials));

            impData = null;
            AuthenticationResult result;
            var passwordCredentials = credentials as PasswordAuthenticationCredentials;
            if (passwordCredentials != null) //Password
            {
                result = AuthenticatePassword(passwordCredentials, _pwdValidator, out impData);
            }
            else
            {
                var publicKeyAuthCredentials = credentials as PublicKeyAuthenticationCredentials;
                if (publicKeyAuthCredentials != null) //Public key
                {
                    result = AuthenticatePublicKey(publicKeyAuthCredentials);
                }
                else
                {
                    result = AuthenticationResult.NotSupported;
                }
            }
            return result;
        }

        private AuthenticationResult AuthenticatePasswordLocal(PasswordAuthenticationCredentials cred, LocalPasswordValidator pwdValidator)
        {
            // A user with no stored hash fails outright when password auth is Required, which
            // counts toward lockout. Otherwise the password method is simply NotSupported for
            // them.
            if (cred.User.Hash == null)
            {
                if (cred.User.PasswordAuth == AuthenticationMode.Required)
                {
                    _log.Warning("{ClientId} supplied a password but password is not set for the user.", cred.ToClientString());
                    return AuthenticationResult.Fail;
                }
                //username/password authentication is disabled for the user.
                _log.Warning("{ClientId} supplied a password but password authentication is disabled for the user.", cred.ToClientString());
                return AuthenticationResult.NotSupported;
            }
            var pwdValidationFailed = !pwdValidator(cred.User, cred.Password);
            if (pwdValidationFailed)
            {
                _log.Warning("{ClientId} supplied a password but the password doesn't match.", cred.ToClientString());
                return AuthenticationResult.Fail;
            }
            _log.Debug("{ClientId} authenticated using password.", cred.ToClientString());
            return AuthenticationResult.Success;
        }

#pragma warning disable CA1303 // Do not pass literals as localized parameters
        private AuthenticationResult AuthenticatePasswordWindows(PasswordAuthenticationCredentials cred, out UserImpersonationData impData)
        {
            impData = null;
            // A missing account association is NotSupported rather than Fail, so it does not
            // trigger the lockout service.
            if (cred.User.WindowsAccount == null)
            {
                _log.Warning("{ClientId} supplied a password but Windows account is not associated for the user.", cred.ToClientString());
                return AuthenticationResult.NotSupported;
            }
            //there's no use authenticating against a non-existing windows account
            if (!WindowsUser.TryLookup(cred.User.WindowsAccount, out var win))
            {
                _log.Warning("{ClientId} supplied a password for Windows authentication as {WinAccount} but the account does not exist.", cred.ToClientString(), cred.User.WindowsAccount);
                return AuthenticationResult.Fail;
            }
            //try authentication in Windows account
            if (!WindowsAuthenticator.TryAuthenticateWithToken(win, cred.Password, cred.User.PasswordAuthMode, out var token))
            {
                _log.Warning("{ClientId} supplied a password for Windows authentication as {WinAccount} but the password doesn't match.", cred.ToClientString(), cred.User.WindowsAccount);
                return AuthenticationResult.Fail;
            }
            // The token is owned here. It moves into UserImpersonationData when impersonating and
            // is disposed otherwise, so the handle does not outlive this call.
            if (cred.User.Impersonate)
                impData = new UserImpersonationData(token);
            else
                token.Dispose();
            _log.Debug("{ClientId} authenticated as {WinAccount} using password with Windows authentication.", cred.ToClientString(), cred.User.WindowsAccount);
            return AuthenticationResult.Success;
        }

#pragma warning restore CA1303 // Do not pass literals as localized parameters

        private AuthenticationResult AuthenticatePassword(PasswordAuthenticationCredentials cred, LocalPasswordValidator pwdValidator, out UserImpersonationData impData)
        {
            if (cred == null) throw new ArgumentNullException(nameof(cred));
            impData = null;
            // A Disabled setting is checked before the mode, so neither the local nor the Windows
            // check runs for such users.
            if (cred.User.PasswordAuth == AuthenticationMode.Disabled)
            {
                _log.Warning("{ClientId} supplied a password but the user has password authentication disabled.", cred.ToClientString());
                return AuthenticationResult.NotSupported;
            }
            // Any mode other than Local is handled as Windows authentication.
            return cred.User.PasswordAuthMode == PasswordAuthMode.Local ? AuthenticatePasswordLocal(cred, pwdValidator) : AuthenticatePasswordWindows(cred, out impData);
        }

        private AuthenticationResult AuthenticatePublicKey(PublicKeyAuthenticationCredentials cred)
        {
            if (cred == null) throw new ArgumentNullException(nameof(cred));
            if (cred.User.PublicKeyAuth == AuthenticationMode.Disabled)
            {
                _log.Warning("{ClientId} uses public key authentication but the user has PK authentication disabled.", cred.ToClientString());
                return AuthenticationResult.NotSupported;
            }
            // With no keys configured, a Required setting turns the attempt into Fail; otherwise
            // public key auth is NotSupported for this user.
            if (cred.User.Keys.Length == 0)
            {
                _log.Warning("{ClientId} supplied key but user has no associated keys", cred.ToClientString());
                return cred.User.PublicKeyAuth == AuthenticationMode.Required ? AuthenticationResult.Fail : AuthenticationResult.NotSupported;
            }
            // The attempt succeeds if any configured key matches the client key, regardless of the
            // key's position in the list.
            if (cred.User.Keys.Any(k=> k.PublicKey.Matches(cred.Key)))
            {
                _log.Debug("{ClientId} authenticated using public key {Fingerprint}.", cred.ToClientString(), cred.Key.Fingerprint);
                return AuthenticationResult.Success;
            }
            // The client key's algorithm, size and fingerprint are logged so a mismatch can be
            // traced to the key that was offered.
            _log.Warning("{ClientId} uses public key authentication but the keys do not match. Client public key is {KeyAlgorithmId} {KeySize}-bit {Fingerprint}", cred.ToClientString(), cred.Key.KeyAlgorithmId, cred.Key.KeySize, cred.Key.Fingerprint);
            return AuthenticationResult.Fail;
        }
    }
}
