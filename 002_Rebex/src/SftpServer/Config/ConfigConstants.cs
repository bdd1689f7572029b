using System;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Rebex.SftpServer.Config.RuntimeConfig;
using Rebex.SftpServer.Users;

namespace Rebex.SftpServer.Config
{
	/// <summary>
	/// Constants used for checking configuration validity.
	/// </summary>
	internal static class ConfigConstants
	{
		/// <summary>
		/// Recommended hashing algorithm.
		/// </summary>
		public const Rebex.Security.Cryptography.HashingAlgorithmId DefaultHashingAlgorithm = Rebex.Security.Cryptography.HashingAlgorithmId.SHA512;

		/// <summary>
		/// Returns <c>true</c> if <paramref name="hashAlgorithmId"/> is valid password hash algorithm.
		/// </summary>
		public static bool IsAllowedPasswordHashAlgorithm(Rebex.Security.Cryptography.HashingAlgorithmId hashAlgorithmId)
		{
			// Only algorithm IDs 3 to 5 are accepted; the error message below names them SHA256,
			// SHA384 and SHA512. MD5, SHA1 and SHA224, which HashSerializer can still parse, are
			// rejected.
			if ((int)hashAlgorithmId < 3)
				return false;
			if ((int)hashAlgorithmId > 5)
				return false;
			return true;
		}

		/// <summary>
		/// Keep this text in sync with the range checked above.
		/// </summary>
		/// <summary>
		/// The custom Serilog configuration used when logging.useCustomConfig is on.
		/// </summary>
		public static string LoggingCustomConfigFile => System.IO.Path.Combine(AppPaths.ConfigDir, "logging.json");

		public const string AllowedPasswordHashAlgorithmErrorMessage = "Password hash algorithm must be SHA256, SHA384 or SHA512";

		/// <summary>
		/// Expression used to validate usernames.
		/// </summary>
		public const string UsernameRegexStringDefault = "^[a-zA-Z0-9_\\@\\-\\.]{1,128}$";

		/// <summary>
		/// Default IP address from which clients can connect to server.
		/// </summary>
		public static readonly IPAddress DefaultSshIPAddress = IPAddress.Any;
		/// <summary>
		/// Default authentication mode used for user authentication.
		/// </summary>
		public const PasswordAuthMode DefaultWindowsAuthMode = PasswordAuthMode.WindowsNetwork;
		/// <summary>
		/// Default limit on application log file count.
		/// </summary>
		public static readonly int? DefaultLogMaxFileCount = null;
		/// <summary>
		/// Default minimal log level for server log.
		/// </summary>
		public const Serilog.Events.LogEventLevel ServerMinLogLevelDefault = Serilog.Events.LogEventLevel.Warning;
		/// <summary>
		/// Default minimal log level for access log.
		/// </summary>
		public const Serilog.Events.LogEventLevel AccessMinLogLevelDefault = Serilog.Events.LogEventLevel.Information;
		/// <summary>
		/// Default SFTP binding IP address, port, and TCP protocol support.
		/// </summary>
		public static readonly RuntimeConfig.SftpBindingSection DefaultSftpBinding = new RuntimeConfig.SftpBindingSection(new IPEndPoint(DefaultSshIPAddress, 22), true, true);

		/// <summary>
		/// Array of encryption algorithms as entered in YAML configuration file.
		/// </summary>
		public static readonly string[] DefaultEncryptionAlgsNonExpanded = new string[] { "__INTERMEDIATE" };
		/// <summary>
		/// Array of host key algorithms as entered in YAML configuration file.
		/// </summary>
		public static readonly string[] DefaultHostKeyAlgsNonExpanded = new string[] { "__INTERMEDIATE" };
		/// <summary>
		/// Array of key exchange algorithms as entered in YAML configuration file.
		/// </summary>
		public static readonly string[] DefaultKexAlgsNonExpanded = new string[] { "__INTERMEDIATE" };
		/// <summary>
		/// Array of MAC algorithms as entered in YAML configuration file.
		/// </summary>
		public static readonly string[] DefaultMacAlgsNonExpanded = new string[] { "__INTERMEDIATE" };
		/// <summary>
		/// Expression used to validate SSH software versions.
		/// </summary>
		public const string SshSoftwareVersionRegexString = @"^[\w\.]*$";
		/// <summary>
		/// Expression in <c>Regex</c> object for runtime validation of SSH software version.
		/// </summary>
		public static readonly Regex SshSoftwareVersionRegex = new Regex(
			SshSoftwareVersionRegexString,
			RegexOptions.ECMAScript | RegexOptions.Compiled
		);
		/// <summary>
		/// Error message explaining the allowed SSH software version format.
		/// </summary>
		public const string SshSoftwareVersionRegexExplained = @"Custom software version must contain only alphanumeric characters, underscores (_) or periods (.)";
		/// <summary>
		/// Default SSH endpoint used for non-SFTP connections.
		/// </summary>
		public static readonly IPEndPoint DefaultSshTunnelingEndpoint = new IPEndPoint(IPAddress.Any, 22);

		/// <summary>
		/// Default account lockout duration.
		/// </summary>
		public static readonly TimeSpan DefaultAccountLockoutDuration = TimeSpan.FromMinutes(15);
		/// <summary>
		/// Default account reset period.
		/// </summary>
		public static readonly TimeSpan DefaultAccountResetCounterPeriod = TimeSpan.FromMinutes(15);
		/// <summary>
		/// Default account lockout threshold.
		/// </summary>
		public static readonly int? DefaultAccountLockoutThreshold = 10;
	}
}
