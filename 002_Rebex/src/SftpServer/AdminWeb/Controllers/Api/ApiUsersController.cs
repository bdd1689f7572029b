/*
 * Serves the admin web UI's JSON API for listing, reading, adding, editing and deleting SFTP
 * users, and for clearing a user's failed-login count. Each action is routed by its method name
 * under Api/ and falls under the class-level antiforgery token check. User records go through
 * UserManager, while lockout state comes from the login history store, judged against the lockout
 * policy. Validation errors from the injected validator or from UserManager are copied into
 * ModelState and returned as a 400 response.
 */
using DasMulli.Win32.ServiceUtils;
using FluentValidation;
using FluentValidation.AspNetCore;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using System;
using Rebex.SftpServer.AdminWeb.Models;
using Rebex.SftpServer.Users;
using System.Linq;
using Rebex.SftpServer.Config.RuntimeConfig;

namespace Rebex.SftpServer.AdminWeb.Controllers.Api
{
    [ValidateAntiForgeryToken]
    [Route("Api/[action]")]
    public class ApiUsersController : Controller
    {

        private readonly AccountLockoutPolicy _lockoutPolicy;
        private readonly UserManager _users;
        private readonly IValidator<UserEditModel> _userModelValidator;
        private readonly ILoginHistoryStore _lhStore;

        public ApiUsersController(
            UserManager users,
            IValidator<UserEditModel> userModelValidator,
            ILoginHistoryStore lhStore,
            AccountLockoutPolicy lockoutPolicy)
        {
            _lhStore = lhStore ?? throw new ArgumentNullException(nameof(lhStore));
            _users = users ?? throw new ArgumentNullException(nameof(users));
            _userModelValidator = userModelValidator ?? throw new ArgumentNullException(nameof(userModelValidator));
            _lockoutPolicy = lockoutPolicy ?? throw new ArgumentNullException(nameof(lockoutPolicy));
        }

        [HttpGet]
        public AuditUsersModel AuditUsersForFreeLicense()
        {
            // Only users with Windows password authentication active are listed, each with one
            // warning, because that mode is unavailable under the free license.
            AuditUserRecord[] users = _users.AllUsers()
                .Where(u => u.PasswordAuthWindowsActive)
                .Select(u => new AuditUserRecord(u.Username, new[] { $"Windows authentication will be no longer available." }))
                .ToArray();

            return new AuditUsersModel(users);
        }

        [HttpPost]
        [RuleSetForClientSideMessages("default", "name")]
        public object AddUser([FromBody]UserEditModel userModel)
        {
            // Only the "name" rule set runs here. Any further rule violations surface as a
            // ValidationException thrown by _users.Add below.
            FluentValidation.Results.ValidationResult result = _userModelValidator.Validate(userModel, options => options.IncludeRuleSets("name"));
            result.AddToModelState(this.ModelState, null);
            if (!ModelState.IsValid)
                return BadRequest(ModelState);
            User user = userModel.ToUser(_users);
            try
            {
                _users.Add(user);
            }
            catch (ValidationException e)
            {
                e.AddToModelState(ModelState, null);
                return BadRequest(ModelState);
            }
            // A successful add returns a JSON null body rather than the created user.
            return Json(null);
        }

        [HttpGet]
        public UserEditModel GetUser(string username)
        {
            // The value is URL-decoded again, so a passed "a+b" becomes "a b" before lookup.
            username = System.Net.WebUtility.UrlDecode(username);
            User user = _users[username];
            return new UserEditModel(user, true);
        }

        /// <summary>
        /// Get a list of users sorted by name
        /// </summary>
        [HttpGet]
        public GetUsersModel GetUsers()
        {
            // A user is flagged as locked out when their stored login history fails the current
            // lockout policy.
            UserGridViewModel[] users = _users.AllUsers()
                .OrderBy(u => u.Username)
                .Select(u => new UserGridViewModel(u, _lhStore.Get(u.Username).IsLockedOut(_lockoutPolicy)))
                .ToArray();
            ServiceDefinition serviceDefinition = ServiceAccountHelper.GetSftpServiceDefinition(true);
            // The name is null when no service definition is found. A definition with no
            // credential user name is reported as "SYSTEM".
            string svcName = serviceDefinition != null ? (serviceDefinition.Credentials.UserName ?? "SYSTEM") : null;
            return new GetUsersModel(svcName, users);
        }

        [HttpDelete]
        public object RemoveUser(string username)
        {
            // The result of TryRemove is ignored, so removing an unknown user still returns 200.
            _users.TryRemove(username);
            return Ok();
        }

        [HttpPost]
        public object EditUser([FromBody]UserEditModel user)
        {
            // Unlike AddUser, there is no explicit validator call here, so only errors already in
            // ModelState are caught at this point.
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            if (!_users.TryGet(user.Username, out Users.User existingUser))
            {
                ModelState.AddModelError("username", $"User {user.Username} does not exist.");
                return BadRequest(ModelState);
            }

            user.ApplyToExistingUser(existingUser, _users);

            try
            {
                _users.Update(existingUser);
            }
            catch (ValidationException e)
            {
                e.AddToModelState(ModelState, null);
                return BadRequest(ModelState);
            }

            // This runs only after Update succeeds and only when a new password was supplied.
            // Setting a password therefore also clears the failed-login count that drives lockout.
            if (user.PasswordSet && user.Password != null)
            {
                _lhStore.GetModifySave(
                    existingUser.Username,
                    lh => new UserLoginHistory(lh) { FailedLoginCount = 0 });
            }

            return Json(null);
        }

        [HttpPost]
        public StatusCodeResult UnlockUser([FromBody]string username)
        {
            // A blank or whitespace name is rejected. Otherwise the count is reset without
            // checking that the user exists.
            if (string.IsNullOrWhiteSpace(username))
                return BadRequest();

            _lhStore.GetModifySave(
                username,
                lh => new UserLoginHistory(lh) { FailedLoginCount = 0 });

            return Ok();
        }

    }
}
