using FluentValidation;

namespace Rebex.SftpServer.Config.RuntimeConfig
{
	/// <summary>A mapping needs an absolute virtual path and a physical path.</summary>
	public class PathMappingValidator : AbstractValidator<PathMapping>
	{
		public PathMappingValidator()
		{
			RuleFor(p => p.VirtualPath).NotEmpty().Must(v => v.StartsWith("/")).WithMessage("Virtual path must start with '/'");
			RuleFor(p => p.PhysicalPath).NotEmpty();
		}
	}
}
