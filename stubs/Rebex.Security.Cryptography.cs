// Stand-in for the Rebex.Security.Cryptography library, which cannot be had here: hashing over
// IncrementalHash (the BCL has no SHA-224, so stored SHA-224 hashes are not read), random bytes over RandomNumberGenerator, and the plugin registration that the
// BCL's own algorithms make unnecessary.
using System.Security.Cryptography;

namespace Rebex.Security.Cryptography
{
	public static class CryptoUtils
	{
		public static byte[] GenerateRandomBytes(int count) => RandomNumberGenerator.GetBytes(count);
	}

	public sealed class HashingAlgorithmProvider
	{
		private readonly HashAlgorithmName _name;

		public HashingAlgorithmProvider(HashingAlgorithmId id)
		{
			_name = id switch
			{
				HashingAlgorithmId.MD5 => HashAlgorithmName.MD5,
				HashingAlgorithmId.SHA1 => HashAlgorithmName.SHA1,
				HashingAlgorithmId.SHA256 => HashAlgorithmName.SHA256,
				HashingAlgorithmId.SHA384 => HashAlgorithmName.SHA384,
				HashingAlgorithmId.SHA512 => HashAlgorithmName.SHA512,
				_ => throw new NotSupportedException("Hashing algorithm " + id + " is not supported.")
			};
		}

		public HashingAlgorithmInstance CreateInstance() => new HashingAlgorithmInstance(IncrementalHash.CreateHash(_name));
	}

	public sealed class HashingAlgorithmInstance
	{
		private readonly IncrementalHash _hash;

		internal HashingAlgorithmInstance(IncrementalHash hash) { _hash = hash; }

		public void TransformBlock(byte[] data, int offset, int count) => _hash.AppendData(data, offset, count);

		public byte[] GetHash() => _hash.GetHashAndReset();
	}

	/// <summary>Key algorithm plugins. The BCL and SSH.NET carry Curve25519, Ed25519 and the NIST curves themselves, so registering records the factory and nothing more.</summary>
	public static class PluginManager
	{
		private static readonly List<Func<string, object>> _factories = new List<Func<string, object>>();

		public static void Register(Func<string, object> factory)
		{
			lock (_factories) _factories.Add(factory);
		}
	}

	public static class Curve25519 { public static object Create(string algorithmName) => null; }

	public static class Ed25519 { public static object Create(string algorithmName) => null; }

	public static class EllipticCurveAlgorithm { public static object Create(string algorithmName) => null; }
}

namespace Rebex.Security.Cryptography.Pkcs
{
	/// <summary>A public key in the form a licence signature is checked against.</summary>
	public sealed class PublicKeyInfo
	{
		private readonly byte[] _encoded;

		public PublicKeyInfo(byte[] encoded) { _encoded = encoded; }

		public override bool Equals(object obj) => obj is PublicKeyInfo other && _encoded.AsSpan().SequenceEqual(other._encoded);
		public override int GetHashCode() => _encoded.Length;
		public static bool operator ==(PublicKeyInfo a, PublicKeyInfo b) => a is null ? b is null : a.Equals(b);
		public static bool operator !=(PublicKeyInfo a, PublicKeyInfo b) => !(a == b);
	}

	/// <summary>
	/// Licence reader. The licence format and its signing keys belong to the maker and do not ship:
	/// this reader verifies no signature and so refuses every licence.
	/// </summary>
	public sealed class PublicKeyList
	{
		private PublicKeyList() { }

		public static PublicKeyList Create(PublicKeyInfo[] keys) => new PublicKeyList();

		public T Deserialize<T>(string serializedLicense, out PublicKeyInfo matchingKey) =>
			throw new CryptographicException("The license signature does not match any known key.");

		public T Deserialize<T>(string serializedLicense) => Deserialize<T>(serializedLicense, out _);
	}

	/// <summary>Licence issuer. No signing key ships and none is made, so issuing always fails.</summary>
	public sealed class Issuer
	{
		public Issuer(byte[] key) { }
		public Issuer(string masterKeyLocation) { }

		public string IssueSerializedLicense(object license, string comment) => throw new NotSupportedException("No license signing key is available.");
		public void IssueLicense(object license, Stream output, string comment) => throw new NotSupportedException("No license signing key is available.");
	}
}
