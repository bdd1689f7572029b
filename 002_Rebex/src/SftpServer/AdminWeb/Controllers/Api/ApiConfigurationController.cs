/*
 * Exposes the YAML server configuration to the admin web as JSON actions, all guarded by an
 * anti-forgery token. Configuration is read from, saved to and reset through the injected
 * repository, and a posted model is converted to YAML before it is saved. Two helper actions check
 * key material without changing the configuration. One parses posted public key bytes, and the
 * other loads private keys from a path and reports the log messages produced while loading.
 */
using Rebex.SftpServer.AdminWeb.Models;
using Rebex.SftpServer.AdminWeb.Models.Configuration;
using Rebex.SftpServer.Config.RuntimeConfig;
using Rebex.SftpServer.Config.YamlConfig;
using Rebex.SftpServer.KeyManagement;
using Microsoft.AspNetCore.Mvc;
using Serilog;
using System;
using System.Linq;
using System.Threading.Tasks;

namespace Rebex.SftpServer.AdminWeb.Controllers.Api
{
    [Route("Api/[action]")]
    [ValidateAntiForgeryToken]
    public class ApiConfigurationController : Controller
    {
        public ApiConfigurationController(YamlConfigurationRepository configRepo)
        {
            _configRepo = configRepo ?? throw new ArgumentNullException(nameof(configRepo));
        }

        // begin-snippet: api-configuration-getconfiguration-action-definition
        [HttpGet]
        public object GetConfiguration()
        {
            var conf = _configRepo.Configuration;
            if (conf.IsMissing)
            {
                // A missing file gets the non-standard status 555 and a JSON body with Data_Errors
                // set to "FileNotFound", instead of a configuration model.
                HttpContext.Response.StatusCode = 555;
                return Json(new { Data_Errors = "FileNotFound" });
            }
            return ServerConfigurationModel.FromYamlConfig(_configRepo.Configuration.YamlConfig);
        }
        // end-snippet

        // begin-snippet: api-configuration-resetconfiguration-action-definition
        [HttpPost]
        public Task ResetConfiguration([FromBody]bool overwrite)
        {
            // Passes the overwrite flag straight to the repository and returns its task unchanged.
            return _configRepo.Reset(overwrite);
        }
        // end-snippet

        // begin-snippet: api-configuration-saveconfiguration-action-definition
        [HttpPost]
        public async Task<object> SaveConfiguration([FromBody]ServerConfigurationModel configuration)
        {
            // A model that failed binding validation is never converted, and the caller gets a 400
            // with the validation errors.
            if (!ModelState.IsValid)
                return BadRequest(ModelState);

            await _configRepo.Save(configuration.ToYaml()).ConfigureAwait(false);
            // On success the response is a JSON null.
            return Json(null);
        }
        // end-snippet

        // begin-snippet: api-configuration-parsepublickey-action-definition
        [HttpPost]
        public object ParsePublicKey([FromBody]byte[] data)
        {
            object keys;
            try
            {
                keys = PublicKeySection.Load(data);
            }
            catch (Exception ex)
            {
                // Any exception from parsing becomes a model error under the key "publicKey",
                // returned with a 400 that carries the exception message.
                ModelState.AddModelError("publicKey", ex.Message);
                return BadRequest(ModelState);
            }

            return keys;
        }
        // end-snippet

        // begin-snippet: api-configuration-loadkeys-action-definition
        [HttpPost]
        public PrivateKeyGroup LoadKeys([FromBody]string path)
        {
            // The sink collects the messages the key manager logs while loading, so problems come
            // back as Errors and Warnings instead of exceptions.
            var messages = new MessageCollectorLogEventSink();

            var logger = new LoggerConfiguration()
                .AuditTo.Sink(messages)
                .CreateLogger();

            var keyManager = new SshKeyManager(logger, Array.Empty<string>());
            keyManager.LoadAndValidate(path);

            // Path echoes the request, and AssociatedKeys holds one KeyInfo for each key the
            // manager loaded.
            return new PrivateKeyGroup()
            {
                Errors = messages.ErrorMessages,
                Warnings = messages.WarningMessages,
                Path = path,
                AssociatedKeys = keyManager.Keys.Select(k => new KeyInfo(k)).ToArray(),
            };
        }
        // end-snippet

        private readonly YamlConfigurationRepository _configRepo;
    }
}
