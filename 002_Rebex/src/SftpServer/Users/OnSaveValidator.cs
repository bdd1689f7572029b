using FluentValidation;
using Rebex.SftpServer.Config.RuntimeConfig;

namespace Rebex.SftpServer.Users
{
	/// <summary>
	/// Rules a user must meet when stored: a new user's name follows the configured pattern; on add
	/// and on update a user who signs in with a local password has one, and the paths are valid.
	/// </summary>
	internal class OnSaveValidator : AbstractValidator<User>
	{
		public OnSaveValidator(UsersSection usersSection)
		{
			RuleSet(Users.RuleSet.Create, () =>
			{
				RuleFor(u => u.Username).NotEmpty().Matches(usersSection.UsernameRegex);
			});

			RuleSet(Users.RuleSet.Create + "," + Users.RuleSet.Update, () =>
			{
				RuleFor(u => u.Hash)
					.NotNull()
					.When(u => u.PasswordAuth == AuthenticationMode.Required && u.PasswordAuthMode == PasswordAuthMode.Local)
					.WithMessage("Password is required for local password authentication.");
				RuleForEach(u => u.PathMappings).SetValidator(new PathMappingValidator());
			});
		}
	}
}
