/*
 * Drives the web administration and SFTP server programs through their service commands and checks
 * what each step reports. The first test walks the web administration service through install,
 * start, stop and uninstall, checking exit codes, console output and whether its HTTP port
 * answers. The second test signs in to the web administration, writes a services.json record for
 * the server's service into the config directory, and follows the Service/Status, Service/Start
 * and Service/Stop answers as that record appears and the service starts and stops.
 */
using System.Net;
using System.Text.Json;

namespace Rebex.SftpServer.Tests
{
	public class ServiceTests
	{
		[Fact]
		public async Task WebAdministrationRunsAsAService()
		{
			using var runner = new ProgramRunner();
			// A fresh free port keeps this service's binding from clashing with other tests, and
			// the same number is later used to check the announced URL and to probe the port.
			int port = ProgramRunner.FreePort();
			runner.WriteConfig("webadmin.yaml", $"bindings:\n  - hostname: 127.0.0.1\n    port: {port}\n");

			// Starting before install must fail with "does not exist", so no service of this name
			// is left over from an earlier run.
			Assert.Contains("does not exist", runner.Run(ProgramRunner.WebAdmin, "svc", "start").Output);
			Assert.Equal(0, runner.Run(ProgramRunner.WebAdmin, "svc", "install", "--startup", "manual").ExitCode);
			// A second install without options is expected to be refused with exit code 1 and
			// "already exists", rather than replacing the first registration.
			var second = runner.Run(ProgramRunner.WebAdmin, "svc", "install");
			Assert.Equal(1, second.ExitCode);
			Assert.Contains("already exists", second.Output);
			try
			{
				var start = runner.Run(ProgramRunner.WebAdmin, "svc", "start");
				Assert.Contains($"listens at http://127.0.0.1:{port}", start.Output);
				ProgramRunner.WaitForPort(port);
				Assert.Equal(HttpStatusCode.OK, (await new WebClient(new Uri($"http://127.0.0.1:{port}/")).Get("Api/GetStatus")).Status);
			}
			finally
			{
				// Stopping runs in finally so the service is stopped even when an assertion inside
				// try fails; the exit code still has to be 0.
				Assert.Equal(0, runner.Run(ProgramRunner.WebAdmin, "svc", "stop").ExitCode);
			}
			// Once stopped, nothing may answer on the port, so the same status request must now
			// throw instead of returning a status.
			await Assert.ThrowsAsync<HttpRequestException>(() => new WebClient(new Uri($"http://127.0.0.1:{port}/")).Get("Api/GetStatus"));
			Assert.Equal(0, runner.Run(ProgramRunner.WebAdmin, "svc", "uninstall").ExitCode);
			// Uninstalling twice shows the first uninstall really removed the registration: the
			// second reports "does not exist".
			Assert.Contains("does not exist", runner.Run(ProgramRunner.WebAdmin, "svc", "uninstall").Output);
		}

		[Fact]
		public async Task ServiceRoutesStartAndStopTheServersService()
		{
			using var runner = new ProgramRunner();
			Assert.Equal(0, runner.Run(ProgramRunner.Server, "user", "add", "admin", "--password", "S3cret!").ExitCode);
			Assert.Equal(0, runner.Run(ProgramRunner.Server, "user", "update", "admin", "--web-admin", "enable").ExitCode);
			int sshPort = ProgramRunner.FreePort();
			string keys = Path.Combine(runner.ConfigDir, "hostkeys");
			WebAdministrationRoutesTests.KeyGen(keys, "ecdsa", "ecdsa");
			runner.WriteConfig("config.yaml", $"bindings:\n  - ipAddress: 127.0.0.1\n    port: {sshPort}\nkeys: [{keys}]\n");
			var web = runner.StartWebAdmin();
			await web.Login("admin", "S3cret!");
			// Before services.json exists, Service/Status answers "1"; the assertions below follow
			// it to "2" once the record is written and to "4" after a start.
			Assert.Equal("1", (await web.Get("Service/Status")).Body);

			// The server's service as an installer records it with the service manager.
			var service = new { ServiceName = "RebexBuruSftp", BinaryPath = $"dotnet \"{ProgramRunner.Server}\" run --run-as-service", StartMode = 2 };
			// The record is keyed by the service name and wraps the definition under "Definition";
			// StartMode 2 and the binary path running the server with --run-as-service are what
			// the status and start routes then read.
			runner.WriteConfig("services.json", JsonSerializer.Serialize(new Dictionary<string, object> { ["RebexBuruSftp"] = new { Definition = service } }));
			Assert.Equal("2", (await web.Get("Service/Status")).Body);

			// Service/Start answers with the new status, "4", and the SSH port opening shows the
			// server really runs with the config.yaml written above.
			Assert.Equal("4", (await web.Post("Service/Start", null)).Body);
			ProgramRunner.WaitForPort(sshPort);
			Assert.Equal("4", (await web.Get("Service/Status")).Body);
			// The status details must report the service's user as SYSTEM with the same status
			// value "4" that Service/Status gives.
			Assert.Contains("\"sftpServiceUser\":\"SYSTEM\",\"sftpServiceStatus\":4", (await web.Get("Api/GetStatusDetails")).Body);

			Assert.Equal("2", (await web.Post("Service/Stop", null)).Body);
			Assert.Equal("2", (await web.Get("Service/Status")).Body);
		}
	}
}
