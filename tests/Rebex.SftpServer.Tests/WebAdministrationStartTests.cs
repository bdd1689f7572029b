/*
 * Starts the web administration program with no prior setup and checks what it answers before
 * anyone signs in. The help and option test runs the program as a command and reads its exit code
 * and output. The anonymous-routes test keeps one web administration running while config.yaml is
 * rewritten, so GetStatus follows each file change without a restart. The HTTPS test creates a
 * self-signed certificate, saves it as a password-protected PFX file and starts the web
 * administration with it configured.
 */
using System.Net;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Rebex.SftpServer.Tests
{
	public class WebAdministrationStartTests
	{
		[Fact]
		public void HelpPagesAndOptionErrors()
		{
			using var runner = new ProgramRunner();

			var help = runner.Run(ProgramRunner.WebAdmin, "--help");
			Assert.Equal(0, help.ExitCode);
			Assert.Contains("svc install", help.Output);

			Assert.Contains("burusftpwa run", runner.Run(ProgramRunner.WebAdmin, "run", "--help").Output);

			// An unknown option exits with code 1 and prints both the error and the usage line of
			// the run command.
			var unknown = runner.Run(ProgramRunner.WebAdmin, "run", "--bogus");
			Assert.Equal(1, unknown.ExitCode);
			Assert.Contains("Unknown option '--bogus'.", unknown.Output);
			Assert.Contains("Usage: burusftpwa run", unknown.Output);
		}

		[Fact]
		public async Task AnonymousRoutesAnswer_WithTheConfigurationMissingValidAndBroken()
		{
			using var runner = new ProgramRunner();
			var web = runner.StartWebAdmin();

			// With no config.yaml, status is 1 with no error; anonymous routes answer, while
			// GetUsers needs a signed-in user and returns Unauthorized.
			Assert.Equal((HttpStatusCode.OK, "{\"configError\":null,\"configStatus\":1}"), await web.Get("Api/GetStatus"));
			Assert.Equal((HttpStatusCode.OK, "null"), await web.Get("Auth/CurrentUser"));
			Assert.Contains("\"error\":\"The license file was not found\"", (await web.Get("License/Get")).Body);
			Assert.Equal((HttpStatusCode.OK, "{}"), await web.Get("Api/Customization"));
			Assert.Equal(HttpStatusCode.Unauthorized, (await web.Get("Api/GetUsers")).Status);

			runner.WriteConfig("config.yaml", "bindings:\n  - port: 2222\n");
			// A valid file changes the status to 0 on the next request.
			Assert.Equal("{\"configError\":null,\"configStatus\":0}", (await web.Get("Api/GetStatus")).Body);

			// "bindings: [" is an unterminated YAML flow sequence, so the file can't be parsed and
			// the status becomes 2.
			runner.WriteConfig("config.yaml", "bindings: [\n");
			Assert.Contains("\"configStatus\":2", (await web.Get("Api/GetStatus")).Body);

			// This file parses but a value is invalid, since salt size 2 is outside 8 to 256,
			// giving status 3; anonymous routes keep answering.
			runner.WriteConfig("config.yaml", "users:\n  passwordSaltSize: 2\n");
			Assert.Contains("\"configStatus\":3", (await web.Get("Api/GetStatus")).Body);
			Assert.Equal((HttpStatusCode.OK, "null"), await web.Get("Auth/CurrentUser"));
		}

		[Fact]
		public async Task BindingWithPfxCertificate_ServesHttps()
		{
			using var runner = new ProgramRunner();
			using var key = RSA.Create(2048);
			var request = new CertificateRequest("CN=localhost", key, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
			// Validity from yesterday to tomorrow covers the current time with a day to spare on
			// each side.
			using var certificate = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddDays(1));
			string pfx = Path.Combine(runner.ConfigDir, "web.pfx");
			// The PFX is protected with "pw", the same password given to the web administration in
			// the YAML below.
			File.WriteAllBytes(pfx, certificate.Export(X509ContentType.Pfx, "pw"));

			var web = runner.StartWebAdmin($"    certificateFromFile:\n      filePath: {pfx}\n      password: pw\n");

			// A 200 from GetStatus is the only check this test makes on the certificate binding.
			Assert.Equal(HttpStatusCode.OK, (await web.Get("Api/GetStatus")).Status);
		}
	}
}
