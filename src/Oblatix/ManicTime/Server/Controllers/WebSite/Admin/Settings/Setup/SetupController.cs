using System;
using System.DirectoryServices.AccountManagement;
using System.Linq;
using System.Runtime.Versioning;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Http;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.Setup
{
    [Route("ui-api/setup")]
    public class SetupController : Controller
    {
        private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
        private readonly GlobalAppSettings _globalAppSettings;
        private readonly IUserDatabase _userDatabase;
        private readonly ILogger<SetupController> _logger;

        public SetupController(IAuthorizationTokenAccessor authorizationTokenAccessor, 
            GlobalAppSettings globalAppSettings, IUserDatabase userDatabase, ILogger<SetupController> logger)
        {
            _authorizationTokenAccessor = authorizationTokenAccessor;
            _globalAppSettings = globalAppSettings;
            _userDatabase = userDatabase;
            _logger = logger;
        }

        [Authorize]
        [HttpGet]
        [Route("")]
        public DeploymentFileDto Get()
        {
            // The CreateSetup check runs before any settings are read; the same check opens every
            // action.
            this._authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);

            // Nothing is filled in here, so unlike Post, a missing server section or URL stays
            // missing.
            return _globalAppSettings.GetSnapshot().GetDeploymentContent();
        }

        [Authorize]
        [HttpGet]
        [Route("checkUser")]
        public async Task<object> CheckUser(
            string clientUsername, string clientPassword,
            bool updateClientPassword, CancellationToken cancellationToken)
        {
            this._authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);

            try
            {
                if (string.IsNullOrEmpty(clientUsername)) return ClientValidStatus.Invalid;

                var snapshot = _globalAppSettings.GetSnapshot();

                // This branch applies when the snapshot's authentication type is the same string
                // used as the user type in the database query below.
                if (snapshot.AuthenticationType() == "ManicTime")
                {
                    // The username is lowercased before lookup, so "Ann" is queried as "ann".
                    var dbUsers =
                        await _userDatabase.GetAsync(
                            UserDatabaseQuery.All.WithUserTypeAndKey("ManicTime", clientUsername.ToLower()),
                            cancellationToken: cancellationToken);

                    if (dbUsers.Length == 0)
                        return ClientValidStatus.Invalid;

                    // If every match has a LockSecret, the result is UserTakenOnIos. If more than
                    // one match has none, SingleOrDefault throws, and the catch below turns that
                    // into Invalid.
                    var user = dbUsers.SingleOrDefault(a => a.LockSecret == null);

                    return user != null ? ClientValidStatus.Ok : ClientValidStatus.UserTakenOnIos;
                } else
                {
                    // "CORP\ann" splits into domain "CORP" and user "ann". Both "ann" and "a\b\c"
                    // fail the length check and return Invalid.
                    var userSplit = clientUsername.Split(@"\");

                    if (userSplit.Length != 2)
                        return ClientValidStatus.Invalid;
                    // When the password is not being updated, the supplied password is ignored.
                    // The one stored in the deployment content's server section is checked
                    // instead, or null if there is none.
                    if (!updateClientPassword)
                    {
                        var deploymentFileDto = _globalAppSettings.GetSnapshot().GetDeploymentContent();

                        if (deploymentFileDto?.Server == null)
                            clientPassword = null;
                        else
                            clientPassword = deploymentFileDto.Server.Password;
                    }

                    return CheckWindowsUser(userSplit[0], userSplit[1], clientPassword)
                        ? ClientValidStatus.Ok
                        : ClientValidStatus.Invalid;
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Error checking user {user}", clientUsername);
                return ClientValidStatus.Invalid;
            }
        }

        [Authorize]
        [HttpPost]
        [Route("")]
        public object Post(CancellationToken cancellationToken)
        {
            this._authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);

            // Headers are set before the body is written, so the JSON is delivered as a file
            // attachment.
            Response.ContentType = MediaTypes.ApplicationJson;
            Response.Headers.Append("Content-Disposition", "attachment; filename=ManicTimeTrackerSettings.json");

            // A missing document or server section is replaced by empty objects, so that the
            // defaults below have somewhere to go.
            var deploymentContent = _globalAppSettings.GetSnapshot().GetDeploymentContent() ?? new DeploymentFileDto();
            var server = deploymentContent.Server ??= new ClientSettingsServerDto();

            server.Url ??= $"{Request.Scheme}://{Request.Host}";

            // Every downloaded file carries _override set to "forbid".
            deploymentContent._override = "forbid";

            // Null properties are dropped and names are camelCased, so only values that are set
            // appear in the file.
            return Json(deploymentContent, new JsonSerializerSettings()
            {
                Formatting = Formatting.Indented,
                NullValueHandling = NullValueHandling.Ignore,
                ContractResolver = new CamelCasePropertyNamesContractResolver()
            });
        }

        [SupportedOSPlatform("windows")]
        private bool CheckWindowsUser(string sDomain, string sUsername, string sPassword)
        {
            // The name is compared with the machine name ignoring case. "MYPC\ann" on a machine
            // named "mypc" validates against local accounts; any other prefix validates against
            // the domain.
            var type = sDomain.EqualsIgnoringCase(Environment.MachineName)
                ? ContextType.Machine
                : ContextType.Domain;

            try
            {
                // The context is disposed when the method returns. A failure to create it or to
                // validate the credentials is logged and treated as invalid.
                using var adRoot = new PrincipalContext(type, sDomain);
                return adRoot.ValidateCredentials(sUsername, sPassword);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error checking Windows user {user}", sUsername);
                return false;
            }
        }
    }

    public class SetupPostViewModel
    {
        public string ServerUrl { get; set; }
        public string DataFolderOption { get; set; }
        public string DataFolder { get; set; }
        public string LogOnAs { get; set; }
        public string ClientUsername { get; set; }
        public string ClientPassword { get; set; }
        public bool UpdateClientPassword { get; set; }
        public bool UpdatePassword { get; set; }
        public bool LogOnAsFollowingMtAuth { get; set; }
        public string ClientUsernameMtAuth { get; set; }
        public bool SendAsFollowingUser { get; set; }
    }
}
