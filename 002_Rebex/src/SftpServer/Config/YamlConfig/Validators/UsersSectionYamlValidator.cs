using FluentValidation;
using Rebex.Security.Cryptography;

namespace Rebex.SftpServer.Config.YamlConfig.Validators
{
    /// <summary>
    /// Validates the users section; a setting left unset passes both rules and is not checked
    /// further.
    /// </summary>
    internal class UsersSectionYamlValidator : AbstractValidator<UsersSectionYaml>
    {
        public UsersSectionYamlValidator()
        {
            // Password hash algorithm may be only one of SHA-2 or may not be set
            RuleFor(x => x.PasswordHashAlgorithm)
                .Must(algId => !algId.HasValue || ConfigConstants.IsAllowedPasswordHashAlgorithm(algId.Value))
                .WithMessage($"Password hash algorithm must be SHA256, SHA384 or SHA512");

            // Password salt length must be lie in the range of 8 to 256 bytes
            RuleFor(x => x.PasswordSaltSize)
                .InclusiveBetween(8, 256)
                .Unless(x => !x.PasswordSaltSize.HasValue);
        }
    }
}
