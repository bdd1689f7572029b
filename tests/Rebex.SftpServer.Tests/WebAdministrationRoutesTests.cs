/*
 * Checks the signed-in web administration routes for configuration, keys, logs, licence and
 * status. SignedIn creates an admin through the server's user command, starts the web
 * administration with any extra YAML, and signs in, so every test begins with an admin session.
 * KeyGen runs ssh-keygen to make key pairs used here and by the SSH server tests. The
 * configuration test reads, edits, saves, rejects and resets config.yaml through the Api routes;
 * the others parse public keys, load a folder of host keys, and read logs, licence and status
 * details.
 */
using System.Diagnostics;
using System.Net;
using System.Text.Json.Nodes;

namespace Rebex.SftpServer.Tests
{
	public class WebAdministrationRoutesTests
	{
		private static async Task<WebClient> SignedIn(ProgramRunner runner, string moreYaml = null)
		{
			Assert.Equal(0, runner.Run(ProgramRunner.Server, "user", "add", "admin", "--password", "S3cret!").ExitCode);
			Assert.Equal(0, runner.Run(ProgramRunner.Server, "user", "update", "admin", "--web-admin", "enable").ExitCode);
			var web = runner.StartWebAdmin(moreYaml);
			Assert.Equal(HttpStatusCode.OK, (await web.Login("admin", "S3cret!")).Status);
			return web;
		}

		internal static string KeyGen(string folder, string type, string name)
		{
			Directory.CreateDirectory(folder);
			string file = Path.Combine(folder, name);
			// "-N" with an empty string gives a key without a passphrase, "-q" silences output,
			// and the comment is name@test; the returned path is the private key, with the public
			// key at the same path plus ".pub".
			using var keygen = Process.Start("ssh-keygen", new[] { "-q", "-t", type, "-N", "", "-C", name + "@test", "-f", file });
			// Waiting for ssh-keygen to exit ensures both key files are written before the caller
			// reads them.
			keygen.WaitForExit();
			return file;
		}

		[Fact]
		public async Task Configuration_IsReadChangedSavedAndReset()
		{
			using var runner = new ProgramRunner();
			var web = await SignedIn(runner);

			// GetConfiguration first answers with status 555; after ResetConfiguration with false
			// it answers 200 with a body that parses as JSON.
			Assert.Equal((HttpStatusCode)555, (await web.Get("Api/GetConfiguration")).Status);
			Assert.Equal(HttpStatusCode.OK, (await web.Post("Api/ResetConfiguration", "false")).Status);

			var config = JsonNode.Parse((await web.Get("Api/GetConfiguration")).Body);
			config["bindings"] = JsonNode.Parse("[{\"address\":\"127.0.0.1\",\"port\":2222,\"scp\":true,\"sftp\":true}]");
			config["ipFilter"]["allow"] = JsonNode.Parse("[\"127.0.0.0/8\"]");
			// The edited JSON is the full document just read, so the save sends every section back
			// with only these three values changed.
			config["accountLockout"]["threshold"] = 3;
			Assert.Equal(HttpStatusCode.OK, (await web.Post("Api/SaveConfiguration", config.ToJsonString())).Status);

			var saved = JsonNode.Parse((await web.Get("Api/GetConfiguration")).Body);
			Assert.Equal(2222, (int)saved["bindings"][0]["port"]);
			Assert.Equal(3, (int)saved["accountLockout"]["threshold"]);
			// After a successful save, GetStatus reports configStatus 0 and no error.
			Assert.Equal("{\"configError\":null,\"configStatus\":0}", (await web.Get("Api/GetStatus")).Body);

			saved["users"]["passwordSaltSize"] = 2;
			saved["bindings"].AsArray().Add(JsonNode.Parse("{\"address\":\"0.0.0.0\",\"port\":2222,\"scp\":true,\"sftp\":true}"));
			var refused = await web.Post("Api/SaveConfiguration", saved.ToJsonString());
			Assert.Equal(HttpStatusCode.BadRequest, refused.Status);
			Assert.Contains("must be between 8 and 256", refused.Body);
			Assert.Contains("Binding 0.0.0.0:2222 overlaps with another defined above.", refused.Body);

			Assert.Equal(HttpStatusCode.OK, (await web.Post("Api/ResetConfiguration", "true")).Status);
			// Reset with true leaves an empty bindings array.
			Assert.Equal("[]", JsonNode.Parse((await web.Get("Api/GetConfiguration")).Body)["bindings"].ToJsonString());
		}

		[Fact]
		public async Task PublicKeysParse_AndHostKeysLoad()
		{
			using var runner = new ProgramRunner();
			var web = await SignedIn(runner);
			string keys = Path.Combine(runner.ConfigDir, "keys");
			foreach (var type in new[] { "rsa", "ecdsa", "ed25519" })
				KeyGen(keys, type, type);
			File.WriteAllText(Path.Combine(keys, "junk"), "not a key");

			var publicKey = Convert.ToBase64String(File.ReadAllBytes(Path.Combine(keys, "ed25519.pub")));
			var parsed = JsonNode.Parse((await web.Post("Api/ParsePublicKey", $"\"{publicKey}\"")).Body)[0];
			Assert.Equal("ED25519", (string)parsed["algorithm"]);
			Assert.Equal("ed25519@test", (string)parsed["comment"]);
			// A fingerprint of 32 bytes written as two-digit hex pairs with colons between them is
			// 32 × 2 + 31 = 95 characters.
			Assert.Equal(32 * 3 - 1, ((string)parsed["fingerprint"]).Length);

			// A valid "ssh-rsa" prefix with a corrupt base64 body must give BadRequest, not a
			// parsed key.
			var broken = await web.Post("Api/ParsePublicKey", $"\"{Convert.ToBase64String("ssh-rsa AAAAB3broken"u8.ToArray())}\"");
			Assert.Equal(HttpStatusCode.BadRequest, broken.Status);
			Assert.Contains("Unable to load SSH public key", broken.Body);

			var loaded = JsonNode.Parse((await web.Post("Api/LoadKeys", $"\"{keys}\"")).Body);
			// The three generated keys come back in this order as associatedKeys, while the
			// non-key file "junk" shows up as the first error.
			Assert.Equal(new[] { "ecdsa-sha2-nistp256", "ssh-ed25519", "ssh-rsa" }, loaded["associatedKeys"].AsArray().Select(k => (string)k["type"]));
			Assert.Contains("junk", (string)loaded["errors"][0]);
			// A folder that does not exist is reported as a warning, not an error.
			Assert.Contains("does not exist", (string)JsonNode.Parse((await web.Post("Api/LoadKeys", "\"/nonexistent\"")).Body)["warnings"][0]);
		}

		[Fact]
		public async Task LogsLicenceAndStatusDetails()
		{
			using var runner = new ProgramRunner();
			string logs = Path.Combine(runner.ConfigDir, "walogs");
			// The log location is passed to the web administration as extra YAML, so its own log
			// lands in a folder inside the config directory.
			var web = await SignedIn(runner, $"logging:\n  location: {logs}\n");

			var dates = (await web.Get("Log/GetDates?logType=WebAdmin")).Body;
			// Log dates come back as ISO date-times at midnight; only today's date exists because
			// the web administration just started.
			Assert.Equal($"[\"{DateTime.Now:yyyy-MM-dd}T00:00:00\"]", dates);
			var log = await web.Get($"Log/GetLog?date={DateTime.Now:yyyy-MM-dd}&logType=WebAdmin");
			Assert.Equal(HttpStatusCode.OK, log.Status);
			Assert.Contains("Listening on", log.Body);
			// No server has run in this test, so the Server log type has no dates.
			Assert.Equal("[]", (await web.Get("Log/GetDates?logType=Server")).Body);

			var licence = await web.Post("License/Update", "{\"license\":\"bm90IGEgbGljZW5zZQ==\"}");
			// A licence that doesn't load is refused with BadRequest naming the "License" field,
			// and License/Get still reports the server as unlicensed.
			Assert.Equal(HttpStatusCode.BadRequest, licence.Status);
			Assert.Contains("\"License\"", licence.Body);
			Assert.Contains("Unlicensed", (await web.Get("License/Get")).Body);

			var status = JsonNode.Parse((await web.Get("Api/GetStatusDetails")).Body);
			Assert.Equal(runner.ConfigDir, (string)status["configDir"]);
			// No config.yaml was written in this test, and configStatus is 1, the same value
			// GetStatus gives with no configuration in the start tests.
			Assert.Equal(1, (int)status["configStatus"]);
			Assert.Equal(Environment.MachineName, (string)status["machineName"]);
			Assert.StartsWith("http://127.0.0.1:", (string)status["waBindings"][0]);
		}
	}
}
