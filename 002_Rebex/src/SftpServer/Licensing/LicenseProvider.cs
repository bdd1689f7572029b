using System;
using System.IO;
using System.Reflection;
using System.Threading.Tasks;

namespace Rebex.SftpServer.Licensing
{
	/// <summary>The licence file in the configuration folder; null while there is none that verifies.</summary>
	public class LicenseProvider
	{
		private LicenseData _license;
		private bool _loaded;

		public static string LicenseFileName => Path.Combine(AppPaths.ConfigDir, "license.key");

		public LicenseData License
		{
			get
			{
				lock (this)
				{
					if (!_loaded)
					{
						_license = LicenseData.TryLoad(LicenseFileName);
						_loaded = true;
					}
					return _license;
				}
			}
		}

		internal void Refresh()
		{
			lock (this)
				_loaded = false;
		}
	}

	public class SftpServerLicenseProvider : LicenseProvider
	{
		public LicenseData LicenseData => License;
	}

	public class LicenseUpdater
	{
		private readonly LicenseProvider _provider;

		public LicenseUpdater(LicenseProvider provider)
		{
			_provider = provider;
		}

		/// <summary>Stores a licence that parses and validates; anything else throws and nothing is written.</summary>
		public async Task Update(string serializedLicense)
		{
			LicenseData.Parse(serializedLicense).Check(LicenseValidationContext.WebAdmin);
			Directory.CreateDirectory(AppPaths.ConfigDir);
			await File.WriteAllTextAsync(LicenseProvider.LicenseFileName, serializedLicense).ConfigureAwait(false);
			_provider.Refresh();
		}
	}

	public class LicenseValidationContext : IContext
	{
		public static readonly IContext WebAdmin = new LicenseValidationContext();

		private LicenseValidationContext()
		{
		}

		/// <summary>This build's version.</summary>
		public Version CurrentProduct => typeof(LicenseData).Assembly.GetName().Version;

		/// <summary>The day this build was made.</summary>
		public DateTime CurrentProductReleaseDate => File.GetLastWriteTimeUtc(typeof(LicenseData).Assembly.Location).Date;
	}
}
