using FluentValidation;
using Rebex.Security.Cryptography;
using Rebex.SftpServer.Config;
using Rebex.SftpServer.Config.RuntimeConfig;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO.Enumeration;
using System.Security.Cryptography;
using System.Text;

namespace Rebex.SftpServer.Users
{
    /// <summary>
    /// Manages users and their passwords.
    /// </summary>
    public class UserManager
    {
        private readonly IUserStore _userStore;
        private readonly Func<IValidator<User>> _userValidatorFunc;
        private readonly UsersSection _usersConfig;

        /// <summary>
        /// Initializes a new instance of the <see cref="UserManager"/> class.
        /// </summary>
        /// <param name="userValidatorFunc">Function retrieving the user validator.</param>
        /// <param name="usersConfig">Users configuration section.</param>
        /// <param name="userStore">The user store to delegate to.</param>
        public UserManager(Func<IValidator<User>> userValidatorFunc, UsersSection usersConfig, IUserStore userStore)
        {
            _usersConfig = usersConfig;
            _userValidatorFunc = userValidatorFunc ?? throw new ArgumentNullException(nameof(userValidatorFunc));
            _userStore = userStore ?? throw new ArgumentNullException(nameof(userStore));
        }

        /// <summary>
        /// Gets the user with the specified username, or null if not found.
        /// </summary>
        /// <param name="username">The username of the user.</param>
        public User this[string username] => _userStore[username];


        /// <summary>
        /// Adds the specified user.
        /// </summary>
        /// <param name="user">The user to add.</param>
        public void Add(User user)
        {
            // The validator is fetched fresh on each call and only the add rule set runs; failures
            // throw instead of returning a result.
            this._userValidatorFunc()
                .Validate(user, x => x.ThrowOnFailures().IncludeRuleSets(UserRules.RULE_SET_ADD));

            // Checked before adding so a duplicate is reported as the same validation failure; the
            // store may still throw UserAlreadyExistsException if another caller adds the name in
            // between.
            if (this._userStore.UserExists(user.Username))
            {
                throw new ValidationException(new[] { new FluentValidation.Results.ValidationFailure(nameof(user.Username), "User already exists", user.Username), });
            }

            try
            {
                this._userStore.AddUser(user);

                Log.Information("Added user {Username}.", user.Username);
            }
            catch (UserAlreadyExistsException)
            {
                // Maps the store's duplicate error to the same ValidationException as the early
                // check, so callers see one failure shape for a duplicate username.
                throw new ValidationException(new[] { new FluentValidation.Results.ValidationFailure(nameof(user.Username), "User already exists", user.Username), });
            }
        }

        /// <summary>
        /// Gets all users.
        /// </summary>
        /// <returns>List of all users</returns>
        public IReadOnlyCollection<User> AllUsers()
        {
            return this._userStore.AllUsers();
        }

        /// <summary>
        /// Checks if the specified user exists.
        /// </summary>
        /// <param name="username">The username of the user.</param>
        /// <returns></returns>
        public bool Exists(string username)
        {
            return this._userStore.UserExists(username);
        }

        /// <summary>
        /// Sets the specified user's password.
        /// </summary>
        /// <param name="user">The user to change the password for.</param>
        /// <param name="password">The new password.</param>
        public void SetUserPassword(User user, string password)
        {
            SetUserPassword(user,
                password: password,
                hashingAlgorithmId: this._usersConfig.PasswordHashAlgorithm,
                saltSize: this._usersConfig.PasswordSaltSize);
        }

        /// <summary>
        /// Tries to get the user with the specified username.
        /// </summary>
        /// <param name="username">The username of the user to get.</param>
        /// <param name="user">If found, will contain the user. Otherwise, null.</param>
        /// <returns>True if the user was found. False otherwise.</returns>
        public bool TryGet(string username, out User user)
        {
            return this._userStore.TryGetUser(username, out user);
        }

        /// <summary>
        /// Tries to remove the specified user.
        /// </summary>
        /// <param name="username">The username of the user to remove.</param>
        /// <returns>True if the user was removed.</returns>
        public bool TryRemove(string username)
        {
            return this._userStore.TryRemoveUser(username);
        }

        /// <summary>
        /// Updates the specified user.
        /// </summary>
        /// <param name="user">The user to update.</param>
        public void Update(User user)
        {
            // Only the update rule set runs here, so rules that apply to adding alone are not
            // re-checked on update.
            this._userValidatorFunc().Validate(user, x => x.ThrowOnFailures().IncludeRuleSets(UserRules.RULE_SET_UPDATE));

            this._userStore.UpdateUser(user);
        }

        /// <summary>
        /// Validates the password against the user entity.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="password">The password.</param>
        /// <returns>true if the password matched the user, otherwise false.</returns>
        public bool ValidateLocalPassword(User user, string password)
        {
            if (!User.ValidatePassword(user, password))
            {
                return false;
            }


            // Re-hashing happens only after the password has matched, because the plain password
            // is needed to compute the new hash. A stored salt whose length differs from the
            // configured size also counts as outdated, e.g. 16 bytes stored against 32 configured.
            bool hashUpdateNeeded = this._usersConfig.PasswordHashAutoUpdate
                   && (user.HashAlgorithm != this._usersConfig.PasswordHashAlgorithm || user.Salt.Length != this._usersConfig.PasswordSaltSize);

            if (hashUpdateNeeded)
            {
                Serilog.Log.Debug("Rehashing password for user {User:l} using {Alg}", user.Username, this._usersConfig.PasswordHashAlgorithm);
                SetUserPassword(user, password, this._usersConfig.PasswordHashAlgorithm, this._usersConfig.PasswordSaltSize);
                // The new hash, salt and salt order live only on the in-memory user until Update
                // writes them through the store; an update that fails validation throws even
                // though the password was correct.
                Update(user);
            }

            return true;
        }

        public static (byte[] salt, byte[] hash) HashPassword(string password, HashingAlgorithmId hashingAlgorithmId, int saltSize, SaltOrder saltOrder)
        {
            // A fresh salt is drawn on every call, so hashing the same password twice gives
            // different hashes.
            byte[] salt = SecurityUtils.GenerateSalt(saltSize);
            var hash = ComputeHash(password, hashingAlgorithmId, salt, saltOrder);

            return (salt, hash);
        }

        /// <summary>
        /// Sets the specified user password.
        /// </summary>
        /// <param name="user">The user.</param>
        /// <param name="password">The password.</param>
        /// <param name="hashingAlgorithmId">The hashing algorithm id.</param>
        /// <param name="saltSize">Size of the salt.</param>
        public static void SetUserPassword(
            User user,
            string password,
            HashingAlgorithmId hashingAlgorithmId,
            int saltSize)
        {
            // New hashes always use salt-then-password; the order is stored on the user so hashes
            // made with the other order can still be checked.
            SaltOrder saltOrder = SaltOrder.SaltThenPassword;
            (byte[] salt, byte[] hash) = HashPassword(password, hashingAlgorithmId, saltSize, saltOrder);

            user.HashAlgorithm = hashingAlgorithmId;
            user.Hash = hash;
            user.Salt = salt;

            // All four fields are set together because a check needs the algorithm, hash, salt and
            // order that produced the hash.
            user.SaltOrder = saltOrder;
        }



        /// <summary>
        /// Computes the hash.
        /// </summary>
        /// <param name="password">The password to hash.</param>
        /// <param name="hashingAlgorithmId">The hashing algorithm to use.</param>
        /// <param name="salt">The salt to use.</param>
        /// <param name="saltOrder">The salt order to use.</param>
        /// <returns>The hashed password.</returns>
        internal static byte[] ComputeHash(string password, HashingAlgorithmId hashingAlgorithmId, byte[] salt,
           SaltOrder saltOrder)
        {
            SaltOrder order;


            if (password == null)
                throw new ArgumentNullException(nameof(password));

            // Empty and whitespace-only passwords are rejected, so no hash is ever made for them.
            if (string.IsNullOrWhiteSpace(password))
                throw new ArgumentException("Password cannot be empty", nameof(password));

            // An algorithm id of zero means none was chosen, and such a hash could not be checked
            // later.
            if (hashingAlgorithmId == 0)
                throw new ArgumentException("Hash algorithm is not set.", nameof(hashingAlgorithmId));


            // The password is trimmed before hashing, so leading or trailing spaces do not change
            // the hash; a password that differs only by them matches.
            byte[] passwordBytes = Encoding.UTF8.GetBytes(password.Trim());
            IHashTransform algorithm = new HashingAlgorithm(hashingAlgorithmId).CreateTransform();

            order = saltOrder;

            // Any order other than the two handled feeds no bytes at all, so the result is the
            // hash of empty input.
            if (order == SaltOrder.PasswordThenSalt)
            {
                algorithm.Process(passwordBytes, 0, passwordBytes.Length);
                algorithm.Process(salt, 0, salt.Length);
            }
            else if (order == SaltOrder.SaltThenPassword)
            {
                algorithm.Process(salt, 0, salt.Length);
                algorithm.Process(passwordBytes, 0, passwordBytes.Length);
            }

            return algorithm.GetHash();
        }
    }
}
