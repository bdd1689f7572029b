/*
 * Tests the user rules and sign-in logic directly against a LiteDB user store in a temporary file,
 * without starting any program. The constructor builds one store and wires a UserManager, an
 * AccountLockoutService with a threshold of 3 and an Authenticator to it, so that users added
 * through the manager are the ones the authenticator checks and the lockout service counts
 * against. Each test gets its own store file, and Dispose closes the store before deleting that
 * file.
 */
using System.Net;
using FluentValidation;
using Rebex.Security.Cryptography;
using Rebex.SftpServer.Config.RuntimeConfig;
using Rebex.SftpServer.Config.YamlConfig;
using Rebex.SftpServer.Users;

namespace Rebex.SftpServer.Tests
{
	public sealed class UserRulesTests : IDisposable
	{
		/// <summary>
		/// A new GUID-named file per test class instance keeps tests from sharing users or login
		/// history.
		/// </summary>
		private readonly string _file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".db");
		private readonly LiteDBUserStore _store;
		private readonly UserManager _users;
		private readonly AccountLockoutService _lockout;
		private readonly Authenticator _authenticator;

		public UserRulesTests()
		{
			_store = new LiteDBUserStore(_file);
			// Usernames must be 2 to 8 lowercase letters; this pattern is what the name checks
			// below rely on.
			var config = new ServerConfigurationYaml { Users = new UsersSectionYaml { UsernamePattern = "^[a-z]{2,8}$", PasswordHashAutoUpdate = false } }.ToConfiguration();
			_users = new UserManager(() => new OnSaveValidator(config.Users), config.Users, _store);
			// Three failures lock the account; the two TimeSpans are five minutes each.
			_lockout = new AccountLockoutService(_store, new AccountLockoutPolicy(3, TimeSpan.FromMinutes(5), TimeSpan.FromMinutes(5)));
			// The authenticator checks passwords through the manager's ValidateLocalPassword and
			// records failures through the same lockout service.
			_authenticator = new Authenticator(Serilog.Core.Logger.None, _store, _lockout, _users.ValidateLocalPassword);
		}

		public void Dispose()
		{
			_store.Dispose();
			File.Delete(_file);
		}

		/// <summary>
		/// The password is set before Add, because a user whose password authentication is required
		/// is refused on Add when no password is set.
		/// </summary>
		private User AddUser(string name, string password, AuthenticationMode publicKeyAuth = AuthenticationMode.Enabled)
		{
			var user = new User(name) { PublicKeyAuth = publicKeyAuth };
			_users.SetUserPassword(user, password);
			_users.Add(user);
			return user;
		}

		private MultiFactorAuthenticationResult Login(string name, string password) =>
			_authenticator.MultiFactorAuthenticate(name, u => new PasswordAuthenticationCredentials(u, password, IPAddress.Loopback), CredentialType.None);

		[Fact]
		public void PasswordOfAUserWhoAlsoNeedsAKey_IsAcceptedPartially()
		{
			AddUser("erin", "pw", AuthenticationMode.Required);

			var result = Login("erin", "pw");

			// Public key authentication is Required for erin, so a correct password alone yields
			// AcceptPartially with Password as the accepted credential.
			Assert.Equal(MultiFactorAuthenticationResultType.AcceptPartially, result.Type);
			Assert.Equal(CredentialType.Password, result.AcceptedCredentials);
		}

		[Fact]
		public void Lockout_CountsFailuresOnly_AndASuccessResetsTheCount()
		{
			AddUser("frank", "pw");

			Assert.Equal(MultiFactorAuthenticationResultType.Reject, Login("frank", "bad").Type);
			Assert.Equal(MultiFactorAuthenticationResultType.Reject, Login("frank", "bad").Type);
			// Two failures stay below the threshold of 3, and the success sets the stored failure
			// count back to 0.
			Assert.Equal(MultiFactorAuthenticationResultType.Accept, Login("frank", "pw").Type);
			Assert.Equal(0, ((ILoginHistoryStore)_store).Get("frank").FailedLoginCount);

			for (int i = 0; i < 3; i++)
				Login("frank", "bad");
			// After three more failures the count reaches the threshold, so even the right
			// password returns Locked.
			Assert.Equal(MultiFactorAuthenticationResultType.Locked, Login("frank", "pw").Type);
			Assert.Equal(MultiFactorAuthenticationResultType.UserNotFound, Login("nobody", "pw").Type);

			((ILoginHistoryStore)_store).GetModifySave("FRANK", lh => new UserLoginHistory(lh) { FailedLoginCount = 0 });
			Assert.Equal(MultiFactorAuthenticationResultType.Accept, Login("frank", "pw").Type);
		}

		[Fact]
		public void UserNamePattern_IsCheckedOnAddOnly()
		{
			// "Bad Name" breaks the pattern with a capital and a space, "x" is shorter than 2
			// letters; both are refused with ValidationException.
			Assert.Throws<ValidationException>(() => AddUser("Bad Name", "pw"));
			Assert.Throws<ValidationException>(() => AddUser("x", "pw"));

			var user = AddUser("grace", "pw");
			_users.Update(user);
			Assert.True(_users.Exists("GRACE"));
			// Exists("GRACE") is true for "grace", so names compare without case, and adding
			// "grace" again is refused as a duplicate.
			Assert.Throws<ValidationException>(() => AddUser("grace", "pw"));
		}

		[Fact]
		public void RequiredLocalPassword_MustBeSet_OnAddAndOnUpdate()
		{
			var user = new User("heidi") { PasswordAuth = AuthenticationMode.Required };
			Assert.Throws<ValidationException>(() => _users.Add(user));

			_users.SetUserPassword(user, "pw");
			_users.Add(user);
			user.RemovePassword();
			// Update after RemovePassword is refused, so the stored copy keeps the old password,
			// as the ValidatePassword check shows.
			Assert.Throws<ValidationException>(() => _users.Update(user));
			Assert.True(User.ValidatePassword(_users["heidi"], "pw"));
		}
	}
}
