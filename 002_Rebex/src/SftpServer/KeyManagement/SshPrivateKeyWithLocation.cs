using System.Linq;
using Rebex.Net;

namespace Rebex.SftpServer.KeyManagement
{
	/// <summary>
	/// Container for <see cref="SshPrivateKey"/> in <see cref="Key"/> and its original location in <see cref="Location"/>.
	/// </summary>
	public class SshPrivateKeyWithLocation
	{
		private SshPrivateKey key;
		private string location;
		private byte[] publicKey;

		/// <summary>
		/// Private key from <see cref="Location"/>.
		/// </summary>
		public SshPrivateKey Key { get => key; set => key = value; }
		/// <summary>
		/// Location of <see cref="Key"/>.
		/// </summary>
		public string Location { get => location; set => location = value; }

		public byte[] PublicKey { get => publicKey; set => publicKey = value; }

		public SshPrivateKeyWithLocation() {}

		/// <summary>
		/// PublicKey is left null unless given, whereas FromFile always fills it from the key.
		/// </summary>
		public SshPrivateKeyWithLocation(SshPrivateKey key, string location, byte[] publicKey = null)
		{
			Key = key;
			Location = location;
			PublicKey = publicKey;
		}

		/// <summary>
		/// Creates <see cref="SshPrivateKeyWithLocation"/> from
		/// full path to a private key file located on disk.
		/// </summary>
		/// <param name="fileName">Full path to a file</param>
		/// <returns>New <see cref="SshPrivateKeyWithLocation"/></returns>
		public static SshPrivateKeyWithLocation FromFile(string fileName)
		{
			// The null argument means no password, so an encrypted key file cannot be loaded here.
			var key = new SshPrivateKey(fileName, null);

			var keyWithLocation = new SshPrivateKeyWithLocation();

			keyWithLocation.Key = key;
			keyWithLocation.Location = fileName;
			keyWithLocation.PublicKey = key.GetPublicKey();

			return keyWithLocation;
		}

		public override string ToString()
		{
			// Falls back to the type name when no key has been set.
			return Key != null ? SshKeyFormatter.ToDisplayString(Key) : base.ToString();
		}
	}
}
