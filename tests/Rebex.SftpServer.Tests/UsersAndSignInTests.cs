/*
 * Exercises user management and web sign-in through the web administration program, with users
 * created beforehand through the server's user command. The first test checks the answers for
 * wrong, unknown, unprivileged and empty credentials, then adds, edits, unlocks and removes a user
 * through the Api routes and signs out. The second test writes a lockout threshold of 2 before the
 * web administration starts, locks a user with two wrong passwords, and checks that an admin
 * unlock lifts the lock.
 */
using System.Net;

namespace Rebex.SftpServer.Tests
{
	public class UsersAndSignInTests
	{
		/// <summary>
		/// The admin's web administration role is switched on in a second command after the user is
		/// created.
		/// </summary>
		private static void AddAdmin(ProgramRunner runner)
		{
			Assert.Equal(0, runner.Run(ProgramRunner.Server, "user", "add", "admin", "--password", "S3cret!").ExitCode);
			Assert.Equal(0, runner.Run(ProgramRunner.Server, "user", "update", "admin", "--web-admin", "enable").ExitCode);
		}

		[Fact]
		public async Task AdminSignsIn_AndManagesUsers()
		{
			using var runner = new ProgramRunner();
			AddAdmin(runner);
			Assert.Equal(0, runner.Run(ProgramRunner.Server, "user", "add", "bob", "--password", "pw").ExitCode);
			var web = runner.StartWebAdmin();

			// bob's password is correct, but he has no web administration role, which gives a
			// different message than a wrong password or an unknown user.
			Assert.Contains("User does not have webadmin privileges", (await web.Login("bob", "pw")).Body);
			Assert.Contains("Invalid login or password", (await web.Login("admin", "wrong")).Body);
			Assert.Contains("Invalid login or password", (await web.Login("nobody", "pw")).Body);
			// An empty password is stopped by field validation before any credential check runs.
			Assert.Contains("The Password field is required.", (await web.Login("admin", "")).Body);

			Assert.Equal(HttpStatusCode.OK, (await web.Login("admin", "S3cret!")).Status);
			Assert.Contains("\"username\":\"admin\"", (await web.Get("Auth/CurrentUser")).Body);

			Assert.Equal(HttpStatusCode.OK, (await web.Post("Api/AddUser", "{\"username\":\"carol\",\"password\":\"pw1\",\"passwordSet\":true,\"paths\":[],\"passwordAuth\":1,\"publicKeyAuth\":1}")).Status);
			// A second AddUser for carol is answered with "already exists" rather than replacing
			// her.
			Assert.Contains("already exists", (await web.Post("Api/AddUser", "{\"username\":\"carol\",\"password\":\"pw1\",\"passwordSet\":true,\"paths\":[]}")).Body);
			Assert.Contains("\"username\":\"carol\"", (await web.Get("Api/GetUser?username=carol")).Body);
			// The edit changes carol's password to pw2, maps "/" to /tmp and gives her the
			// webadmin role; GetUsers then shows isAdmin true and rootPath /tmp.
			Assert.Equal(HttpStatusCode.OK, (await web.Post("Api/EditUser", "{\"username\":\"carol\",\"password\":\"pw2\",\"passwordSet\":true,\"paths\":[{\"virtualPath\":\"/\",\"physicalPath\":\"/tmp\",\"fileAccess\":7}],\"passwordAuth\":1,\"publicKeyAuth\":1,\"roles\":[\"webadmin\"]}")).Status);
			var users = (await web.Get("Api/GetUsers")).Body;
			Assert.Contains("\"isAdmin\":true,\"isLocked\":false,\"rootPath\":\"/tmp\",\"username\":\"carol\"", users);
			Assert.Equal(HttpStatusCode.OK, (await web.Post("Api/UnlockUser", "\"carol\"")).Status);

			// carol signs in on her own WebClient, so web keeps sending the admin's requests.
			var carol = new WebClient(web.BaseAddress);
			Assert.Contains("\"username\":\"carol\"", (await carol.Login("carol", "pw2")).Body);
			// With publicKeyAuth changed from 1 to 2, the same password sign-in now answers "Login
			// is not supported".
			Assert.Equal(HttpStatusCode.OK, (await web.Post("Api/EditUser", "{\"username\":\"carol\",\"passwordSet\":true,\"paths\":[],\"passwordAuth\":1,\"publicKeyAuth\":2,\"roles\":[\"webadmin\"]}")).Status);
			Assert.Contains("Login is not supported", (await new WebClient(web.BaseAddress).Login("carol", "pw2")).Body);

			Assert.Equal(HttpStatusCode.OK, (await web.Send(HttpMethod.Delete, "Api/RemoveUser?username=carol")).Status);
			Assert.DoesNotContain("carol", (await web.Get("Api/GetUsers")).Body);

			await web.Post("Auth/Logout", null);
			// After logout CurrentUser answers the JSON literal null, the same as before any
			// sign-in.
			Assert.Equal("null", (await web.Get("Auth/CurrentUser")).Body);
		}

		[Fact]
		public async Task FailedLogins_LockTheAccount_UntilUnlocked()
		{
			using var runner = new ProgramRunner();
			// The threshold is written before StartWebAdmin, so the web administration sees it
			// from its first request.
			runner.WriteConfig("config.yaml", "security:\n  accountLockoutPolicy:\n    threshold: 2\n");
			AddAdmin(runner);
			Assert.Equal(0, runner.Run(ProgramRunner.Server, "user", "add", "dave", "--password", "pw").ExitCode);
			var web = runner.StartWebAdmin();
			var dave = new WebClient(web.BaseAddress);

			await dave.Login("dave", "wrong");
			await dave.Login("dave", "wrong");
			// Two wrong passwords reach the threshold of 2, so the correct one is answered with
			// "Account is locked".
			Assert.Contains("Account is locked", (await dave.Login("dave", "pw")).Body);

			await web.Login("admin", "S3cret!");
			Assert.Contains("\"isLocked\":true,\"rootPath\":null,\"username\":\"dave\"", (await web.Get("Api/GetUsers")).Body);
			Assert.Equal(HttpStatusCode.OK, (await web.Post("Api/UnlockUser", "\"dave\"")).Status);

			// After the unlock, dave's correct password is no longer locked out; it is only
			// refused for lacking the web administration role.
			Assert.Contains("User does not have webadmin privileges", (await dave.Login("dave", "pw")).Body);
		}
	}
}
