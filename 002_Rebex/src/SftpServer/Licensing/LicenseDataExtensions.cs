using System;
using System.Linq;

namespace Rebex.SftpServer.Licensing
{
	/// <summary>The product a licence is checked against.</summary>
	public interface IContext
	{
		Version CurrentProduct { get; }
		DateTime CurrentProductReleaseDate { get; }
	}

	/// <summary>A licence holder.</summary>
	internal interface INamedEntity
	{
		string CompanyName { get; }
		string Email { get; }
		string FirstName { get; }
		string LastName { get; }
	}

	internal interface IHasFullDescription : INamedEntity
	{
		string FullDescription();
	}

	internal static class LicenseDataExtensions
	{
		/// <summary>
		/// "First Last, Company", or the e-mail when neither a name nor a company is given; null when
		/// the holder is not named at all.
		/// </summary>
		public static string GetDisplayName(this INamedEntity entity)
		{
			string name = string.Join(" ", new[] { entity.FirstName, entity.LastName }.Where(s => !string.IsNullOrWhiteSpace(s)));
			string displayName = string.Join(", ", new[] { name, entity.CompanyName }.Where(s => !string.IsNullOrWhiteSpace(s)));
			if (displayName.Length > 0)
				return displayName;
			return string.IsNullOrWhiteSpace(entity.Email) ? null : entity.Email;
		}
	}
}
