using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Serilog;

namespace Rebex.SftpServer.KeyManagement
{
	/// <summary>
	/// Host keys loaded from files or folders, with what was wrong with them reported to the logger:
	/// a path that does not exist or holds no key as a warning, a file that is not a readable private
	/// key as an error, and a key found twice as a warning.
	/// </summary>
	public class SshKeyManager
	{
		private readonly ILogger _logger;
		private readonly List<SshPrivateKeyWithLocation> _keys = new List<SshPrivateKeyWithLocation>();

		public SshKeyManager(ILogger logger, string[] keyPaths)
		{
			_logger = logger ?? throw new ArgumentNullException(nameof(logger));
			foreach (var path in keyPaths)
				LoadAndValidate(path);
		}

		public IEnumerable<SshPrivateKeyWithLocation> Keys => _keys;

		public void LoadAndValidate(string path)
		{
			if (Directory.Exists(path))
			{
				int before = _keys.Count;
				// Public key files lie beside their private keys and are not host keys.
				foreach (var file in Directory.EnumerateFiles(path).Where(f => !f.EndsWith(".pub", StringComparison.OrdinalIgnoreCase)).OrderBy(f => f, StringComparer.Ordinal))
					Load(file);
				if (_keys.Count == before)
					_logger.Warning("No private key was found in folder '{Path:l}'.", path);
			}
			else if (File.Exists(path))
				Load(path);
			else
				_logger.Warning("Key path '{Path:l}' does not exist.", path);
		}

		private void Load(string file)
		{
			SshPrivateKeyWithLocation key;
			try
			{
				key = SshPrivateKeyWithLocation.FromFile(file);
			}
			catch (Exception ex)
			{
				_logger.Error("Unable to load private key from '{Path:l}': {Message:l}", file, ex.Message);
				return;
			}

			var duplicate = _keys.FirstOrDefault(k => k.PublicKey.AsSpan().SequenceEqual(key.PublicKey));
			if (duplicate != null)
			{
				_logger.Warning("Key '{Path:l}' is the same as '{Other:l}' and is skipped.", file, duplicate.Location);
				return;
			}
			_keys.Add(key);
		}
	}
}
