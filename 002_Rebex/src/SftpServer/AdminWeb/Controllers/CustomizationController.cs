/*
 * Serves a JSON customization document at /Api/Customization to anonymous callers. The content is
 * computed once per process through a static Lazy set up by the first controller instance. The
 * customization file is read only when the license product is the Pro Edition; otherwise "{}" is
 * returned.
 */
using System;
using System.IO;
using System.Threading;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Rebex.SftpServer.Licensing;

namespace Rebex.SftpServer.AdminWeb.Controllers
{
	[AllowAnonymous]
	public class CustomizationController : Controller
	{
		/// <summary>
		/// Shared by all instances, so the license check captured by whichever constructor installs
		/// it decides the content for the whole process lifetime.
		/// </summary>
		private static Lazy<string> _customizationLazy;

		public CustomizationController(SftpServerLicenseProvider licenseProvider)
		{
			bool allowCustomization = licenseProvider.LicenseData != null &&
									  licenseProvider.LicenseData.Product == "Buru SFTP Server Pro Edition";

			if (_customizationLazy == null)
			{
				// The Lazy is installed only while the field is still null, so concurrent first
				// requests end up sharing one instance and the spare ones are dropped unevaluated.
				Interlocked.CompareExchange(ref _customizationLazy,
					new Lazy<string>(() => LoadCustomization(allowCustomization)), null);
			}
		}

		private static string LoadCustomization(bool allowCustomization)
		{
			if (allowCustomization && System.IO.File.Exists(AppPaths.CustomizationFileName))
				return System.IO.File.ReadAllText(AppPaths.CustomizationFileName);
			return "{}";
		}

		[Microsoft.AspNetCore.Mvc.Route("/Api/Customization"), HttpGet]
		public ContentResult GetCustomization()
		{
			HttpContext.Response.ContentType = "application/json";
			return Content(_customizationLazy.Value);
		}
	}
}
