/*
 * Holds one server account: its password hash, authentication settings, public keys, roles and
 * mappings from virtual paths to physical folders, stored by LiteDB under Username as the document
 * id. The hash, salt, algorithm and salt order are ignored as separate fields and stored together
 * as one "hash" string through HashSerializer in HashString. Computed flags such as
 * PasswordAuthLocalActive and PublicKeyAuthActive combine these settings, and HasAllCredentials
 * and ValidatePassword use them to decide a login. ToPhysicalPath picks the best path mapping and
 * then uses IsWithinFolder to refuse any result outside that mapping's folder.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using LiteDB;
using Rebex.SftpServer.Config;
using Rebex.SftpServer.Config.RuntimeConfig;
using Rebex.Security.Cryptography;

namespace Rebex.SftpServer.Users
{
    public class User
    {
        /// <summary>
        /// Leaves every field at its default: password and public-key auth Enabled, Local password
        /// mode, an empty key array and an empty role list.
        /// </summary>
        public User()
        {
        }

        public User(string username)
        {
            Username = username;
        }

        [BsonIgnore]
        public byte[] Hash
        {
            get => hash;
            set => hash = value;
        }

        [BsonIgnore]
        public bool HasPasswordSet => Hash != null;

        [BsonIgnore]
        public HashingAlgorithmId HashAlgorithm
        {
            get => hashAlgorithm;
            set => hashAlgorithm = value;
        }

        [BsonField("hash")]
        public string HashString
        {
            get => HashSerializer.ToString(HashAlgorithm, this.Salt, Hash, this.SaltOrder);
            set
            {
                // A null string resets all four hash parts, leaving the user with no password
                // (HasPasswordSet false).
                if (value == null)
                {
                    Hash = null;
                    Salt = null;
                    HashAlgorithm = default;
                    SaltOrder = default;
                    return;
                }

                // ParseHash returns its parts in the order algorithm, salt, hash, salt order,
                // which differs from the argument order used by ToString in the getter.
                var hash = HashSerializer.ParseHash(value);
                Hash = hash.Item3;
                Salt = hash.Item2;
                HashAlgorithm = hash.Item1;
                SaltOrder = hash.Item4;
            }
        }

        public bool Impersonate
        {
            get => impersonate;
            set => impersonate = value;
        }

        public PublicKeySection[] Keys
        {
            get => keys;
            set => keys = value;
        }

        /// <summary>
        /// Only Hash and Salt are cleared; HashAlgorithm and SaltOrder keep their values, while
        /// HasPasswordSet and PasswordAuthLocalActive become false.
        /// </summary>
        public void RemovePassword()
        {
            Hash = null;
            Salt = null;
        }

        public AuthenticationMode PasswordAuth
        {
            get => passwordAuth;
            set => passwordAuth = value;
        }

        public PasswordAuthMode PasswordAuthMode
        {
            get => passwordAuthMode;
            set => passwordAuthMode = value;
        }

        /// <summary>
        /// Local password login needs a stored hash, and Windows login below needs a
        /// WindowsAccount; in both cases PasswordAuth must not be Disabled.
        /// </summary>
        [BsonIgnore]
        public bool PasswordAuthLocalActive => PasswordAuth != AuthenticationMode.Disabled && PasswordAuthMode == PasswordAuthMode.Local && Hash != null;

        [BsonIgnore]
        public bool PasswordAuthWindowsActive => PasswordAuth != AuthenticationMode.Disabled && (PasswordAuthMode == PasswordAuthMode.WindowsInteractive || PasswordAuthMode == PasswordAuthMode.WindowsNetwork) && WindowsAccount != null;

        /// <summary>
        /// Impersonate has no effect unless Windows password auth is active, so this is null for
        /// local-password or key-only users even when Impersonate is true.
        /// </summary>
        [BsonIgnore]
        public string EffectiveImpersonationUser => PasswordAuthWindowsActive && Impersonate ? WindowsAccount : null;

        [BsonField("paths")]
        public IList<PathMapping> PathMappings
        {
            // Assigning null is allowed; the next read replaces it with a new empty list and keeps
            // it.
            get => _pathMappings ?? (_pathMappings = new List<PathMapping>());
            set => _pathMappings = value;
        }

        private IList<PathMapping> _pathMappings;

        public string ToPhysicalPath(string virtualPath)
        {
            if (virtualPath == null) throw new ArgumentNullException(nameof(virtualPath));
            if (string.IsNullOrWhiteSpace(virtualPath)) throw new ArgumentException("Virtual path cannot be empty");
            if (!virtualPath.StartsWith("/")) throw new ArgumentException("Virtual path is not rooted");

            // With no mappings, every virtual path resolves to null.
            if (this.PathMappings.Count == 0) return null;

            // The longest matching virtual prefix wins, so nested mappings override their parents.
            // With "/" mapped to C:\root and "/docs" mapped to D:\docs, "/docs/a/b.txt" picks
            // "/docs" (length 5) and gives D:\docs\a\b.txt. A prefix counts only up to a "/", so
            // "/docs" does not match "/docsx".
            var m =
                this.PathMappings.Where(pm => virtualPath.StartsWith(pm.VirtualPath,
                        StringComparison.InvariantCultureIgnoreCase)
                        && (virtualPath.Length == pm.VirtualPath.Length || pm.VirtualPath.EndsWith("/") || virtualPath[pm.VirtualPath.Length] == '/'))
                    .OrderByDescending(pm => pm.VirtualPath.Length)
                    .FirstOrDefault();

            if (m != null)
            {
                // The leading "/" is trimmed so that Path.Combine gets a relative second argument
                // and does not drop the mapping's physical folder.
                var rel = virtualPath.Substring(m.VirtualPath.Length);
                var result = Path.Combine(m.PhysicalPath,
                    rel.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
                // This catches ".." escapes: "/docs/../x" matches "/docs", becomes D:\docs\..\x
                // and normalizes to D:\x, which lies outside D:\docs, so null is returned.
                if (!IsWithinFolder(m.PhysicalPath, result)) return null;
                return result;
            }

            return null;
        }

        /// <summary>
        /// Both paths are normalized with GetFullPath; an empty path stands for the current
        /// directory. Comparison ignores case when '\' is the separator. An equal path counts as
        /// inside. Otherwise the base must be followed by a separator, so C:\root2\f is not inside
        /// C:\root.
        /// </summary>
        private static bool IsWithinFolder(string basePath, string path)
        {
            var comparison = Path.DirectorySeparatorChar == '\\'
                ? StringComparison.OrdinalIgnoreCase
                : StringComparison.Ordinal;
            var baseFull = Path.GetFullPath(string.IsNullOrEmpty(basePath) ? "." : basePath);
            var full = Path.GetFullPath(string.IsNullOrEmpty(path) ? "." : path);
            var separators = new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar };
            if (string.Equals(full.TrimEnd(separators), baseFull.TrimEnd(separators), comparison)) return true;
            var prefix = baseFull.EndsWith(Path.DirectorySeparatorChar.ToString()) || baseFull.EndsWith(Path.AltDirectorySeparatorChar.ToString())
                ? baseFull
                : baseFull + Path.DirectorySeparatorChar;
            return full.StartsWith(prefix, comparison);
        }

        [BsonIgnore]
        public byte[] Salt
        {
            get => salt;
            set => salt = value;
        }

        [BsonIgnore]
        public SaltOrder SaltOrder
        {
            get => saltOrder;
            set => saltOrder = value;
        }

        /// <summary>
        /// The username is the LiteDB key, so two users cannot share one.
        /// </summary>
        [BsonId]
        public string Username
        {
            get => username;
            set => username = value;
        }

        public string WindowsAccount
        {
            get => windowsAccount;
            set => windowsAccount = value;
        }

        public AuthenticationMode PublicKeyAuth
        {
            get => publicKeyAuth;
            set => publicKeyAuth = value;
        }

        /// <summary>
        /// An Enabled or Required setting still counts as inactive until at least one key is
        /// present.
        /// </summary>
        [BsonIgnore]
        public bool PublicKeyAuthActive => PublicKeyAuth != AuthenticationMode.Disabled && Keys != null && Keys.Length > 0;

        /// <summary>
        /// Any Required method must be present in creds; then at least one supplied credential must
        /// belong to a method that is not Disabled. With PasswordAuth Required and PublicKeyAuth
        /// Enabled, PublicKey alone gives false and Password gives true; with both Disabled, every
        /// input gives false.
        /// </summary>
        public bool HasAllCredentials(CredentialType creds)
        {
            var hasPassword = creds.HasFlag(CredentialType.Password);

            if (PasswordAuth == AuthenticationMode.Required && !hasPassword) return false;

            var hasPublicKey = creds.HasFlag(CredentialType.PublicKey);

            if (PublicKeyAuth == AuthenticationMode.Required && !hasPublicKey) return false;

            if (hasPassword && PasswordAuth != AuthenticationMode.Disabled) return true;

            return hasPublicKey && PublicKeyAuth != AuthenticationMode.Disabled;
        }

        public static bool ValidatePassword(User user, string password)
        {
            // Call this only when HasPasswordSet is true; otherwise it throws.
            if (user.Hash == null) throw new InvalidOperationException("User has no password set.");

            // The supplied password is hashed again with the stored algorithm, salt and salt
            // order, and the resulting bytes are compared with the stored hash.
            var newHash = UserManager.ComputeHash(password, user.HashAlgorithm, user.Salt, user.SaltOrder);

            return user.Hash.SequenceEqual(newHash);
        }

        public IList<string> Roles
        {
            get => roles;
            set => roles = value;
        }

        /// <summary>
        /// Returns null when the Windows account is found, or an error message when it is not.
        /// </summary>
        public static string ValidateWinAccount(string username)
        {
            var result = WindowsUser.TryLookup(username, out _)
                ? null
                : "User cannot be found";

            return result;
        }

        #region Fields

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte[] hash;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private HashingAlgorithmId hashAlgorithm;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private bool impersonate;

        /// <summary>
        /// A new user starts with an empty array, not null, so Keys.Length can be read without a
        /// null check.
        /// </summary>
        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PublicKeySection[] keys = new PublicKeySection[0];

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private AuthenticationMode passwordAuth = AuthenticationMode.Enabled;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private PasswordAuthMode passwordAuthMode = PasswordAuthMode.Local;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private byte[] salt;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private SaltOrder saltOrder;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string username;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private string windowsAccount;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private AuthenticationMode publicKeyAuth = AuthenticationMode.Enabled;

        [DebuggerBrowsable(DebuggerBrowsableState.Never)]
        private IList<string> roles = new List<string>(1);

        #endregion
    }

    internal class UserAlreadyExistsException : ApplicationException
    {
    }
}
