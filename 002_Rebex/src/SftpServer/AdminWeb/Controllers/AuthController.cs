/*
 * Handles sign-in, sign-out and current-user lookup for the web admin app, all open to anonymous
 * callers. Login checks the posted body, authenticates the password through the authenticator
 * together with the client address, and signs in only users holding the "webadmin" role, using
 * SignInManager. Every other authentication result becomes a model error in a 400 response.
 * CurrentUser reads the name-identifier claim from the cookie principal and looks that name up in
 * the user store. If no stored user matches, it signs the caller out.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Security.Claims;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Identity;
using Microsoft.AspNetCore.Mvc;
using Rebex.SftpServer.AdminWeb.Models;
using Rebex.SftpServer.Users;

namespace Rebex.SftpServer.AdminWeb.Controllers
{
	[AllowAnonymous]
	[Route("[controller]/[action]")]
	public class AuthController : Controller
	{
		#region Data classes

		public class LoginData
		{
			[Required]
			public string Username { get; set; }

			[Required]
			public string Password { get; set; }
		}

		#endregion

		private readonly SignInManager<User> _signInManager;
		private readonly IUserStore<User> _userStore;
		private readonly IUserAuthenticator _authenticator;

		public AuthController(SignInManager<User> signInManager, IUserStore<User> userStore, IUserAuthenticator authenticator)
		{
			if (authenticator == null)
				throw new ArgumentNullException(nameof(authenticator));
			_authenticator = authenticator;

			if (signInManager == null)
				throw new ArgumentNullException(nameof(signInManager));
			_signInManager = signInManager;

			if (userStore == null)
				throw new ArgumentNullException(nameof(userStore));
			_userStore = userStore;
		}

		#region Login/Logout/CurrentUser

		[HttpPost, ValidateAntiForgeryToken]
		public async Task<object> Login([FromBody] LoginData login)
		{
			if (!ModelState.IsValid)
				return BadRequest(ModelState);

			var clientAddress = Request.HttpContext.Connection.RemoteIpAddress;
			// The credentials are built from whatever user the authenticator finds for the name,
			// pairing the posted password with the remote address.
			MultiFactorAuthenticationResult authenticationResult =
				_authenticator.MultiFactorAuthenticate(login.Username,
					user => new PasswordAuthenticationCredentials(user, login.Password, clientAddress),
					CredentialType.None);

			switch (authenticationResult.Type)
			{
				case MultiFactorAuthenticationResultType.Accept:
					// Valid credentials alone are not enough: without the "webadmin" role no
					// cookie is issued and the error explains how to grant the role.
					if (!authenticationResult.User.Roles.Contains("webadmin"))
					{
						ModelState.AddModelError("username",
							$"User does not have webadmin privileges. Use 'burusftp.exe user update {authenticationResult.User.Username} --web-admin enable' to grant admin privileges.");
						return BadRequest(ModelState);
					}
					else
					{
						// Passing true asks Identity for a persistent cookie that outlives the
						// browser session.
						await _signInManager.SignInAsync(authenticationResult.User, true).ConfigureAwait(false);

						ClaimsPrincipal principal = await _signInManager.CreateUserPrincipalAsync(authenticationResult.User).ConfigureAwait(false);
						// The cookie only affects later requests, so the principal is also set
						// here for the rest of this request.
						HttpContext.User = principal;

						return Ok(new UserEditModel(authenticationResult.User, false));
					}

				// Unknown users and wrong passwords share one message, so the response does not
				// reveal which usernames exist.
				case MultiFactorAuthenticationResultType.UserNotFound:
				case MultiFactorAuthenticationResultType.Reject:
					ModelState.AddModelError("username", "Invalid login or password");
					return BadRequest(ModelState);

				case MultiFactorAuthenticationResultType.Locked:
					ModelState.AddModelError("username", "Account is locked");
					return BadRequest(ModelState);

				// A partial acceptance needs a further factor, such as a public key, that this sign-in
				// cannot take.
				case MultiFactorAuthenticationResultType.AcceptPartially:
				case MultiFactorAuthenticationResultType.NotSupported:
					ModelState.AddModelError("username", "Login is not supported");

					return BadRequest(ModelState);

				// Any result type not handled above throws rather than falling through.
				default:
					throw new NotSupportedException();
			}
		}

		[HttpPost]
		public async Task Logout()
		{
			await _signInManager.SignOutAsync();
			HttpContext.User = null;
		}

		[HttpGet]
		public async Task<object> CurrentUser()
		{
			// The claim value serves as the username for the store lookup.
			Claim claim = User.FindFirst(ClaimTypes.NameIdentifier);
			if (claim == null)
				return Ok(null);

			User curr = await _userStore.FindByNameAsync(claim.Value, System.Threading.CancellationToken.None);
			// A valid cookie naming a user the store no longer returns is cleared, and the caller
			// is answered as anonymous.
			if (curr == null)
			{
				await _signInManager.SignOutAsync();
				HttpContext.User = null;
				return Ok(null);
			}

			return Ok(new UserEditModel(curr, false));
		}

		#endregion
	}
}
