using System;
using System.IO;
using System.Threading.Tasks;
using FluentValidation;
using Rebex.SftpServer.Config.YamlConfig.Validators;
using Rebex.SftpServer.Util.Serialization;

namespace Rebex.SftpServer.Config.YamlConfig
{
	/// <summary>
	/// The server's YAML configuration file, read again whenever it has changed on disk, so that both
	/// programs see what the other saved.
	/// </summary>
	public class YamlConfigurationRepository
	{
		private readonly object _lock = new object();
		private ServerConfigurationSnapshot _snapshot;
		private DateTime? _loadedStamp;
		private int _version;

		public YamlConfigurationRepository(string fileName = null)
		{
			FileName = fileName ?? DefaultFileName;
		}

		public static string DefaultFileName => Path.Combine(AppPaths.ConfigDir, "config.yaml");

		public string FileName { get; }

		public ServerConfigurationSnapshot Configuration
		{
			get
			{
				lock (_lock)
				{
					DateTime? stamp = File.Exists(FileName) ? File.GetLastWriteTimeUtc(FileName) : null;
					if (_snapshot == null || stamp != _loadedStamp)
					{
						_snapshot = Load(++_version);
						_loadedStamp = stamp;
					}
					return _snapshot;
				}
			}
		}

		private ServerConfigurationSnapshot Load(int version)
		{
			if (!File.Exists(FileName))
				return ServerConfigurationSnapshot.Missing;

			ServerConfigurationYaml yaml;
			try
			{
				yaml = YamlObjectSerializer.Deserialize<ServerConfigurationYaml>(File.ReadAllText(FileName), () => new ServerConfigurationNodeOverride());
			}
			catch (Exception ex)
			{
				return ServerConfigurationSnapshot.YamlError(version, ex);
			}

			var result = new ServerConfigurationYamlValidator().Validate(yaml);
			if (!result.IsValid)
				return ServerConfigurationSnapshot.ValidationError(version, yaml, new ValidationException(result.Errors));

			try
			{
				return ServerConfigurationSnapshot.Ok(version, yaml, yaml.ToConfiguration());
			}
			catch (Exception ex)
			{
				// Values the validators let through but the runtime configuration refuses, such as an
				// IP range that does not parse.
				return ServerConfigurationSnapshot.ValidationError(version, yaml, ex);
			}
		}

		public async Task Save(ServerConfigurationYaml yaml)
		{
			Directory.CreateDirectory(Path.GetDirectoryName(FileName));
			await File.WriteAllTextAsync(FileName, YamlObjectSerializer.Serialize(yaml)).ConfigureAwait(false);
			lock (_lock)
				_snapshot = null;
		}

		/// <summary>Writes the default configuration; an existing file is kept unless <paramref name="overwrite"/>.</summary>
		public Task Reset(bool overwrite)
		{
			if (File.Exists(FileName) && !overwrite)
				return Task.CompletedTask;
			return Save(new ServerConfigurationYaml());
		}
	}
}
