/*
 * Reports the admin web's view of server state as objects returned from HTTP GET actions. Both
 * actions read one configuration snapshot from the repository and classify it with the same helper
 * pair: one gives a status value, the other gives the exception text, if there is any. The
 * detailed action also returns install and config paths, the SFTP endpoints from a valid
 * configuration, the web bindings, and the account and status of each of the two services. The
 * anonymous action returns only the configuration status and error.
 */
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Rebex;
using Rebex.SftpServer.AdminWeb.Models;
using Rebex.SftpServer.AdminWeb.Models.Configuration;
using Rebex.SftpServer.Config.YamlConfig;
using Rebex.SftpServer.WebConfig;
using System;
using System.Linq;

namespace Rebex.SftpServer.AdminWeb.Controllers.Api
{
    [Route("Api/[action]")]
    public class ApiAppStatusDetailsController : Controller
    {
        /// <summary>
        /// Both dependencies are required, and a null one throws ArgumentNullException when the
        /// controller is built.
        /// </summary>
        public ApiAppStatusDetailsController(YamlConfigurationRepository configRepo, WebConfiguration webConfiguration)
        {
            _configRepo = configRepo ?? throw new ArgumentNullException(nameof(configRepo));
            _webConfiguration = webConfiguration ?? throw new ArgumentNullException(nameof(webConfiguration));
        }

        // begin-snippet: api-app-details-ac
        private ConfigFileStatus ToConfigStatus(ServerConfigurationSnapshot c)
        {
            // The order of the checks decides the result. A missing file wins over everything
            // else, and a load failure wins over a validation failure, so a snapshot with both
            // exceptions is reported as Unparseable.
            if (c.IsMissing)
                return ConfigFileStatus.Missing;

            if (c.YamlConfigLoadException != null)
                return ConfigFileStatus.Unparseable;

            if (c.YamlConfigValidationException != null)
                return ConfigFileStatus.WithErrors;

            if (c.Config != null)
                return ConfigFileStatus.OK;

            // This is reached only when the snapshot is present, has no exceptions, and still has
            // a null Config.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Returns the full exception text, which includes the stack trace. A load error is
        /// preferred over a validation error, and null means no error.
        /// </summary>
        private string ToConfigErrorMessage(ServerConfigurationSnapshot c)
        {
            if (c.YamlConfigLoadException != null)
                return c.YamlConfigLoadException.ToString();
            if (c.YamlConfigValidationException != null)
                return c.YamlConfigValidationException.ToString();
            return null;
        }

        [HttpGet]
        [ValidateAntiForgeryToken]
        public AppStatusDetails GetStatusDetails()
        {
            // The snapshot is read once, so the status, the error and the YAML all describe the
            // same configuration.
            var configSnapshot = _configRepo.Configuration;
            var configStatus = ToConfigStatus(configSnapshot);
            // The model is built only for an OK snapshot. Otherwise cfg stays null, and
            // SftpServerEndpoints falls back to an empty array instead of null.
            var cfg = (configStatus == ConfigFileStatus.OK) ? ServerConfigurationModel.FromYamlConfig(configSnapshot.YamlConfig) : null;

            // A null service definition leaves the matching ServiceUser null, and no account
            // lookup is made.
            var sftpServiceDefinition = ServiceAccountHelper.GetSftpServiceDefinition(true);
            var webAdminServiceDefinition = ServiceAccountHelper.GetWebAdminServiceDefinition(true);
            return new AppStatusDetails()
            {
                ConfigDir = AppPaths.ConfigDir,
                ConfigError = ToConfigErrorMessage(configSnapshot),
                ConfigStatus = configStatus,
                InstallDir = AppPaths.InstallDir,
                MachineName = Environment.MachineName,

                SftpServerEndpoints = cfg?.Bindings ?? Array.Empty<SftpBindingSectionModel>(),
                SftpServiceUser = (sftpServiceDefinition != null) ? ServiceAccountHelper.GetServiceUser(sftpServiceDefinition) : null,
                SftpServiceStatus = _sftpServiceMonitor.Status,

                WABindings = _webConfiguration.Bindings.Select(b => b.SchemeAndEndpoint).ToArray(),
                WAServiceUser = (webAdminServiceDefinition != null) ? ServiceAccountHelper.GetServiceUser(webAdminServiceDefinition) : null,
                WAServiceStatus = _webAdminServiceMonitor.Status,
            };
        }
        // end-snippet

        // begin-snippet: api-app-status-ac
        [AllowAnonymous]
        [HttpGet]
        public AppStatus GetStatus()
        {
            // Needs no authorization, so it exposes only the configuration state, without paths,
            // endpoints or service details.
            var configSnapshot = _configRepo.Configuration;

            return new AppStatus()
            {
                ConfigError = ToConfigErrorMessage(configSnapshot),
                ConfigStatus = ToConfigStatus(configSnapshot),
            };
        }
        // end-snippet

        private readonly YamlConfigurationRepository _configRepo;
        private readonly WebConfiguration _webConfiguration;

        /// <summary>
        /// Each controller instance creates its own monitors, and their Status is read in
        /// GetStatusDetails.
        /// </summary>
        private readonly ServiceStatusMonitor _sftpServiceMonitor = new ServiceStatusMonitor("RebexBuruSftp");
        private readonly ServiceStatusMonitor _webAdminServiceMonitor = new ServiceStatusMonitor("RebexBuruSftpWA");
    }
}
