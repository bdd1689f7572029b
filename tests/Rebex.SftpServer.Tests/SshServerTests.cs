/*
 * Runs the SFTP server program on a free loopback port and checks it from outside with SSH.NET
 * clients, raw TCP sockets and the OpenSSH command-line client. StartServer writes host keys and
 * config.yaml, then starts the server, adding per-test YAML for IP filtering, lockout, allowed
 * ciphers and tunnelling. The first test covers password and key sign-in, a refused cipher, and
 * lockout after wrong passwords, then reads the logs through the web administration. The second
 * test checks that a denied source address gets no SSH banner, that local forwards follow the
 * configured tunnel bindings without ending the OpenSSH session, and that SFTP is refused.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json.Nodes;
using Renci.SshNet;
using Renci.SshNet.Common;

namespace Rebex.SftpServer.Tests
{
	public class SshServerTests
	{
		/// <summary>A server on a free loopback port with RSA and ECDSA host keys and the given configuration.</summary>
		private static (Process Server, int Port) StartServer(ProgramRunner runner, string moreYaml)
		{
			int port = ProgramRunner.FreePort();
			string keys = Path.Combine(runner.ConfigDir, "hostkeys");
			WebAdministrationRoutesTests.KeyGen(keys, "rsa", "rsa");
			WebAdministrationRoutesTests.KeyGen(keys, "ecdsa", "ecdsa");
			// Server logs go to "logs" at Debug level and access logs to "logs" as well; the
			// second test reads the server log file from this folder, and the first reads both
			// logs through the web administration. The doubled braces yield literal YAML flow maps
			// inside the interpolated string.
			runner.WriteConfig("config.yaml", $"bindings:\n  - ipAddress: 127.0.0.1\n    port: {port}\nkeys: [{keys}]\nlogging:\n  server: {{location: logs, minLevel: Debug}}\n  access: {{location: logs}}\n{moreYaml}");
			// "Listening on" is the output text Start waits for before returning, so the port is
			// bound when the caller first connects.
			var server = runner.Start(ProgramRunner.Server, "Listening on", "run", "--verbose");
			return (server, port);
		}

		private static ConnectionInfo Password(int port, string user, string password) =>
			new ConnectionInfo("127.0.0.1", port, user, new PasswordAuthenticationMethod(user, password));

		[Fact]
		public async Task ClientsAuthenticateByPasswordAndKey_AndWrongPasswordsLockTheAccount()
		{
			using var runner = new ProgramRunner();
			// Each entry is split on spaces after "user ", so none of these arguments may contain
			// a space.
			foreach (var args in new[] { "add alice --password pw", "add admin --password S3cret!", "update admin --web-admin enable" })
				Assert.Equal(0, runner.Run(ProgramRunner.Server, ("user " + args).Split(' ')).ExitCode);
			string clientKey = WebAdministrationRoutesTests.KeyGen(Path.Combine(runner.ConfigDir, "client"), "ecdsa", "alice");
			var web = runner.StartWebAdmin();
			await web.Login("admin", "S3cret!");
			// The public key is sent base64-encoded as a JSON string; the route's answer is
			// inserted unchanged as the publicKeys array in the EditUser request below.
			var keys = (await web.Post("Api/ParsePublicKey", $"\"{Convert.ToBase64String(File.ReadAllBytes(clientKey + ".pub"))}\"")).Body;
			Assert.Equal(HttpStatusCode.OK, (await web.Post("Api/EditUser", $"{{\"username\":\"alice\",\"passwordSet\":true,\"paths\":[],\"passwordAuth\":1,\"publicKeyAuth\":1,\"publicKeys\":{keys}}}")).Status);
			// The lockout threshold of 2 and the "__MODERN" cipher set are what the later
			// assertions depend on.
			var (server, port) = StartServer(runner, "ipFilter:\n  allow: [127.0.0.0/8]\nsecurity:\n  accountLockoutPolicy:\n    threshold: 2\nssh:\n  encryptionAlgorithms: [__MODERN]\n");

			using (var client = new SshClient(Password(port, "alice", "pw")))
				client.Connect();
			var cbcOnly = Password(port, "alice", "pw");
			// Only aes256-cbc is left in the client's cipher list; the connect below must then
			// fail, because the server's configured cipher set shares no cipher with it.
			foreach (var name in cbcOnly.Encryptions.Keys.Where(name => name != "aes256-cbc").ToList())
				cbcOnly.Encryptions.Remove(name);
			Assert.ThrowsAny<SshException>(() => new SshClient(cbcOnly).Connect());
			using (var client = new SshClient("127.0.0.1", port, "alice", new PrivateKeyFile(clientKey)))
				client.Connect();

			// Two wrong passwords reach the threshold of 2, so the third attempt fails even with
			// the right password and GetUsers reports alice as locked.
			Assert.Throws<SshAuthenticationException>(() => new SshClient(Password(port, "alice", "bad")).Connect());
			Assert.Throws<SshAuthenticationException>(() => new SshClient(Password(port, "alice", "bad")).Connect());
			Assert.Throws<SshAuthenticationException>(() => new SshClient(Password(port, "alice", "pw")).Connect());
			Assert.Contains("\"isLocked\":true", (await web.Get("Api/GetUsers")).Body);

			// Both log checks use today's date, so the test needs the server to have written its
			// server and access logs under the current day.
			Assert.Contains(DateTime.Now.ToString("yyyy-MM-dd"), (await web.Get("Log/GetDates?logType=Server")).Body);
			Assert.Contains("Listening on", (await web.Get($"Log/GetLog?date={DateTime.Now:yyyy-MM-dd}&logType=Access")).Body);
		}

		[Fact]
		public void IpFilterRefusesAtConnect_TunnelsFollowTheConfiguration_SftpIsRefused()
		{
			using var runner = new ProgramRunner();
			Assert.Equal(0, runner.Run(ProgramRunner.Server, "user", "add", "bob", "--password", "pw").ExitCode);
			// A listener on port 0 gets a port from the system; it stands as the reachable end of
			// the allowed tunnel binding.
			var allowed = new TcpListener(IPAddress.Loopback, 0);
			allowed.Start();
			int allowedPort = ((IPEndPoint)allowed.LocalEndpoint).Port, unusedPort = ProgramRunner.FreePort();
			var (server, port) = StartServer(runner, $"ipFilter:\n  allow: [127.0.0.0/8]\n  deny: [127.0.0.2]\nsshTunneling:\n  enabled: true\n  bindings:\n    - ipAddress: 127.0.0.1\n      port: {allowedPort}\n    - ipAddress: 127.0.0.1\n      port: {unusedPort}\n");

			Assert.Equal(0, Banner(new IPEndPoint(IPAddress.Parse("127.0.0.2"), 0), port).Length);
			Assert.StartsWith("SSH-2.0-", Banner(new IPEndPoint(IPAddress.Loopback, 0), port));

			// OpenSSH ends its session on a message for a channel that it freed: a forward refused by the
			// policy, or to an end point where nothing listens, leaves the session and its other forwards working.
			int refusedLocal = ProgramRunner.FreePort(), unusedLocal = ProgramRunner.FreePort(), allowedLocal = ProgramRunner.FreePort();
			// The first forward targets a fresh free port that is in neither tunnel binding, the
			// second targets the configured but unused port, and the third the allowed listener.
			using var ssh = OpenSsh(port, "bob", "pw", Path.Combine(runner.ConfigDir, "askpass"),
				$"{refusedLocal}:127.0.0.1:{ProgramRunner.FreePort()}", $"{unusedLocal}:127.0.0.1:{unusedPort}", $"{allowedLocal}:127.0.0.1:{allowedPort}");
			ProgramRunner.WaitForPort(refusedLocal);
			// An empty result means the forwarded connection got no data back, because the forward
			// was refused by policy or found nothing listening.
			Assert.Equal("", Forward(refusedLocal, () => { }));
			Assert.Equal("", Forward(unusedLocal, () => { }));
			// The peer action accepts the tunnelled connection and echoes the four bytes it reads,
			// so "ping" coming back proves data crossed the allowed forward after the two failed
			// ones.
			Assert.Equal("ping", Forward(allowedLocal, () =>
			{
				using var peer = allowed.AcceptTcpClient();
				var buffer = new byte[4];
				peer.GetStream().ReadExactly(buffer);
				peer.GetStream().Write(buffer);
			}));
			allowed.Stop();

			using var sftp = new SftpClient(Password(port, "bob", "pw"));
			// SSH sign-in succeeds for bob above, yet the SFTP subsystem is expected to be
			// refused, which SftpClient reports as an SshException.
			Assert.ThrowsAny<SshException>(() => sftp.Connect());

			ssh.Kill();
			ssh.WaitForExit();
			Thread.Sleep(500);
			server.Kill();
			server.WaitForExit();
			// The server is killed and awaited first, so the log file is complete before it is
			// read; Single requires exactly one server log file in the folder.
			Assert.Contains("<14244>", File.ReadAllText(Directory.GetFiles(Path.Combine(runner.ConfigDir, "logs"), "burusftp-server-*.log").Single()));
		}

		/// <summary>OpenSSH's client, signed in by password, with the given local forwards.</summary>
		private static Process OpenSsh(int port, string user, string password, string askPass, params string[] forwards)
		{
			// The askpass script prints the password on standard output, which is how ssh receives
			// it without a terminal; the file is made readable and executable by its owner only.
			File.WriteAllText(askPass, $"#!/bin/sh\necho {password}\n");
			File.SetUnixFileMode(askPass, UnixFileMode.UserRead | UnixFileMode.UserExecute);
			var info = new ProcessStartInfo("ssh") { UseShellExecute = false, RedirectStandardError = true };
			// "-F /dev/null" ignores any user ssh config, "-N" opens no remote command so only
			// forwards run, and the two -o options accept the test host key without reading or
			// writing a known-hosts file.
			foreach (var arg in new[] { "-F", "/dev/null", "-N", "-p", port.ToString(), "-o", "StrictHostKeyChecking=no", "-o", "UserKnownHostsFile=/dev/null" })
				info.ArgumentList.Add(arg);
			foreach (var forward in forwards)
				info.ArgumentList.Add("-L" + forward);
			info.ArgumentList.Add(user + "@127.0.0.1");
			info.Environment["SSH_ASKPASS"] = askPass;
			// SSH_ASKPASS_REQUIRE=force makes ssh use the askpass program even when a terminal is
			// present; DISPLAY is set too.
			info.Environment["SSH_ASKPASS_REQUIRE"] = "force";
			info.Environment["DISPLAY"] = ":0";
			return Process.Start(info);
		}

		private static string Banner(IPEndPoint from, int port)
		{
			using var tcp = new TcpClient(from);
			tcp.Connect(IPAddress.Loopback, port);
			tcp.ReceiveTimeout = 5000;
			// Eight bytes is exactly the length of "SSH-2.0-", the prefix the allowed-address
			// check compares with.
			var buffer = new byte[8];
			int read = 0, n;
			// The loop stops at 8 bytes or when the server closes the stream; with the 5-second
			// timeout a silent server would make Read throw instead of blocking forever.
			while (read < buffer.Length && (n = tcp.GetStream().Read(buffer, read, buffer.Length - read)) > 0)
				read += n;
			return Encoding.ASCII.GetString(buffer, 0, read);
		}

		/// <summary>Sends "ping" to a forwarded local port and gives what comes back.</summary>
		private static string Forward(int localPort, Action peer)
		{
			// The peer runs first on the thread pool, so it can accept the tunnelled connection
			// while this thread writes and reads.
			var serving = Task.Run(peer);
			using var tcp = new TcpClient("127.0.0.1", localPort) { ReceiveTimeout = 5000 };
			var buffer = new byte[4];
			int read = 0, n;
			try
			{
				tcp.GetStream().Write("ping"u8);
				while (read < 4 && (n = tcp.GetStream().Read(buffer, read, 4 - read)) > 0)
					read += n;
			}
			catch (IOException)
			{
			}
			// The peer gets at most 5 seconds to finish; for refused forwards it is an empty
			// action that ends at once.
			serving.Wait(5000);
			return Encoding.ASCII.GetString(buffer, 0, read);
		}
	}
}
