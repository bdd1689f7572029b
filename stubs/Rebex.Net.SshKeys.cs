// Stand-in for the SSH key classes of the Rebex.Net library, which cannot be had here.
// Public keys are read from the SSH key blob format (RFC 4253 6.6, RFC 5656, RFC 8709), as OpenSSH
// authorized_keys lines, SSH2 (RFC 4716) text or the raw blob; private key files are read by SSH.NET.
using System.Buffers.Binary;
using System.Security.Cryptography;
using System.Text;
using Rebex.Security.Certificates;
using Rebex.Security.Cryptography.Pkcs;
using Renci.SshNet;
using Renci.SshNet.Security;

namespace Rebex.Net
{
	public enum SshHostKeyAlgorithm { None, RSA, DSS, ED25519, ECDsaNistP256, ECDsaNistP384, ECDsaNistP521 }

	/// <summary>Fingerprints of a public key blob.</summary>
	public sealed class SshFingerprint
	{
		private readonly byte[] _blob;

		internal SshFingerprint(byte[] blob) { _blob = blob; }

		public byte[] ToArray(SignatureHashAlgorithm algorithm) =>
			algorithm == SignatureHashAlgorithm.MD5 ? MD5.HashData(_blob) : SHA256.HashData(_blob);

		/// <summary>Colon-separated lower-case hex pairs, e.g. "ab:01:...".</summary>
		public string ToHexString(SignatureHashAlgorithm algorithm) =>
			BitConverter.ToString(ToArray(algorithm)).Replace('-', ':').ToLowerInvariant();

		/// <summary>Base64 of the hash; trimmed drops the '=' padding, as OpenSSH shows it.</summary>
		public string ToBase64String(SignatureHashAlgorithm algorithm, bool trimmed)
		{
			string text = Convert.ToBase64String(ToArray(algorithm));
			return trimmed ? text.TrimEnd('=') : text;
		}

		public override string ToString() => "SHA256:" + ToBase64String(SignatureHashAlgorithm.SHA256, true);
	}

	public class SshPublicKey
	{
		private readonly byte[] _blob;

		/// <summary>Reads the first key of a blob, an authorized_keys line or SSH2 text.</summary>
		public SshPublicKey(byte[] data)
		{
			var first = Read(data).FirstOrDefault() ?? throw new CryptographicException("Unable to load SSH public key.");
			_blob = first._blob;
			Comment = first.Comment;
			KeyAlgorithmId = first.KeyAlgorithmId;
			KeyAlgorithm = first.KeyAlgorithm;
			KeySize = first.KeySize;
		}

		private SshPublicKey(byte[] blob, string comment)
		{
			_blob = blob;
			Comment = comment;
			var reader = new BlobReader(blob);
			KeyAlgorithmId = Encoding.ASCII.GetString(reader.ReadString());
			switch (KeyAlgorithmId)
			{
				case "ssh-rsa":
					reader.ReadString();
					KeyAlgorithm = SshHostKeyAlgorithm.RSA;
					KeySize = BitLength(reader.ReadString());
					break;
				case "ssh-dss":
					KeyAlgorithm = SshHostKeyAlgorithm.DSS;
					KeySize = BitLength(reader.ReadString());
					break;
				case "ssh-ed25519":
					KeyAlgorithm = SshHostKeyAlgorithm.ED25519;
					KeySize = reader.ReadString().Length == 32 ? 256 : throw new CryptographicException("Invalid Ed25519 key.");
					break;
				case "ecdsa-sha2-nistp256": KeyAlgorithm = SshHostKeyAlgorithm.ECDsaNistP256; KeySize = 256; break;
				case "ecdsa-sha2-nistp384": KeyAlgorithm = SshHostKeyAlgorithm.ECDsaNistP384; KeySize = 384; break;
				case "ecdsa-sha2-nistp521": KeyAlgorithm = SshHostKeyAlgorithm.ECDsaNistP521; KeySize = 521; break;
				default: throw new CryptographicException("Unsupported SSH key algorithm '" + KeyAlgorithmId + "'.");
			}
			if (KeyAlgorithm >= SshHostKeyAlgorithm.ECDsaNistP256)
			{
				reader.ReadString();
				reader.ReadString();
			}
		}

		public string Comment { get; }
		public string KeyAlgorithmId { get; }
		public SshHostKeyAlgorithm KeyAlgorithm { get; }
		public int KeySize { get; }
		public SshFingerprint Fingerprint => new SshFingerprint(_blob);

		/// <summary>The SSH public key blob.</summary>
		public byte[] GetData() => (byte[])_blob.Clone();

		public bool Matches(SshPublicKey other) => other != null && _blob.AsSpan().SequenceEqual(other._blob);

		public PublicKeyInfo GetPublicKeyInfo() => new PublicKeyInfo(GetData());

		/// <summary>Every key found in the data; an empty array when none is recognised.</summary>
		public static SshPublicKey[] FromBytes(byte[] data) => Read(data).ToArray();

		private static IEnumerable<SshPublicKey> Read(byte[] data)
		{
			var keys = new List<SshPublicKey>();
			if (TryParse(() => new SshPublicKey(data, null), out var raw))
				return new[] { raw };

			string text = Encoding.UTF8.GetString(data);
			if (text.Contains("---- BEGIN SSH2 PUBLIC KEY ----"))
			{
				string comment = null;
				var body = new StringBuilder();
				foreach (var line in text.Split('\n').Select(l => l.Trim()))
				{
					if (line.StartsWith("----")) continue;
					if (line.StartsWith("Comment:", StringComparison.OrdinalIgnoreCase)) comment = line.Substring(8).Trim().Trim('"');
					else if (!line.Contains(':')) body.Append(line);
				}
				if (TryParse(() => new SshPublicKey(Convert.FromBase64String(body.ToString()), comment), out var key))
					keys.Add(key);
				return keys;
			}

			foreach (var line in text.Split('\n').Select(l => l.Trim()))
			{
				if (line.Length == 0 || line.StartsWith("#")) continue;
				var parts = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
				// authorized_keys: [options] keytype base64 [comment]
				for (int i = 0; i + 1 < parts.Length; i++)
				{
					int index = i;
					string comment = index + 2 < parts.Length ? string.Join(" ", parts.Skip(index + 2)) : null;
					if (TryParse(() => new SshPublicKey(Convert.FromBase64String(parts[index + 1]), comment), out var key)
					    && key.KeyAlgorithmId == parts[index])
					{
						keys.Add(key);
						break;
					}
				}
			}
			return keys;
		}

		private static bool TryParse(Func<SshPublicKey> parse, out SshPublicKey key)
		{
			try { key = parse(); return true; }
			catch (Exception e) when (e is CryptographicException or FormatException or ArgumentException or IndexOutOfRangeException) { key = null; return false; }
		}

		private static int BitLength(byte[] mpint)
		{
			int i = 0;
			while (i < mpint.Length && mpint[i] == 0) i++;
			if (i == mpint.Length) return 0;
			return (mpint.Length - i - 1) * 8 + (32 - System.Numerics.BitOperations.LeadingZeroCount((uint)mpint[i]));
		}

		private sealed class BlobReader
		{
			private readonly byte[] _data;
			private int _offset;

			public BlobReader(byte[] data) { _data = data; }

			public byte[] ReadString()
			{
				if (_offset + 4 > _data.Length) throw new CryptographicException("Truncated SSH key blob.");
				int length = BinaryPrimitives.ReadInt32BigEndian(_data.AsSpan(_offset));
				if (length < 0 || _offset + 4 + length > _data.Length) throw new CryptographicException("Truncated SSH key blob.");
				var value = _data.AsSpan(_offset + 4, length).ToArray();
				_offset += 4 + length;
				return value;
			}
		}
	}

	/// <summary>A private key file in any format SSH.NET reads (PEM PKCS #1/#8, OpenSSH, PuTTY).</summary>
	public class SshPrivateKey
	{
		private readonly SshPublicKey _publicKey;

		public SshPrivateKey(string fileName, string password)
		{
			// Not disposed: the key stays in use for signing.
			var file = new PrivateKeyFile(fileName, password);
			Key = file.Key;
			var blob = ((KeyHostAlgorithm)file.HostKeyAlgorithms.First()).Data;
			_publicKey = new SshPublicKey(blob);
			Comment = Key.Comment;
		}

		/// <summary>The key as SSH.NET holds it, for the server to sign with.</summary>
		internal Key Key { get; }

		public string Comment { get; }
		public string KeyAlgorithmId => _publicKey.KeyAlgorithmId;
		public SshHostKeyAlgorithm KeyAlgorithm => _publicKey.KeyAlgorithm;
		public int KeySize => _publicKey.KeySize;
		public SshFingerprint Fingerprint => _publicKey.Fingerprint;

		/// <summary>The public key blob.</summary>
		public byte[] GetPublicKey() => _publicKey.GetData();

		public override string ToString() => $"{KeyAlgorithmId} {KeySize}-bit {Fingerprint}";
	}
}
