/*
 * Admin endpoints under ui-api/license that read, validate and save the server license, each gated
 * on the EditSettings permission. Get turns the current license status into a LicenseViewModel.
 * Check parses a candidate name and key without saving them. Post turns the posted type into a
 * LicenseKey and hands it to the settings updater. The type strings "license" and "trial" are
 * shared by Get's output and Post's input.
 */
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.License.Infralution;
using Oblatix.ManicTime.Server.Security;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.License
{
    [Route("ui-api/license")]
    public class LicenseController : Controller
    {
        /// <summary>
        /// Only Check uses this, to parse a candidate key; reading the current status and writing
        /// go through the next two fields.
        /// </summary>
        private readonly ClientSettingsService _licenseDataProvider;
        private readonly LicenseStatusProvider _licenseReader;
        private readonly LicenseSettingsUpdater _licenseWriter;
        private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;

        /// <summary>
        /// GetRequiredService throws if a service is not registered, so a missing registration
        /// makes controller creation fail.
        /// </summary>
        public LicenseController(IServiceProvider serviceProvider, IAuthorizationTokenAccessor authorizationTokenAccessor)
        {
            _licenseDataProvider = serviceProvider.GetRequiredService<ClientSettingsService>();
            _licenseReader = serviceProvider.GetRequiredService<LicenseStatusProvider>();
            _licenseWriter = serviceProvider.GetRequiredService<LicenseSettingsUpdater>();
            _authorizationTokenAccessor = authorizationTokenAccessor;
        }

        [Authorize]
        [HttpGet]
        public LicenseViewModel Get()
        {
            // Unauthorized callers get a null result rather than an exception, unlike Post.
            if (!_authorizationTokenAccessor.Token.IsAuthorized(Operation.EditSettings))
                return null;

            var currentLicenseInfo = _licenseReader.GetStatus();
            if (currentLicenseInfo == null)
                return null;

            // A Free license is shown as "trial" with only its limit; name, key, date and label
            // stay null.
            if (currentLicenseInfo.SourceData.Kind == LicenseType.Free)
            {
                return new LicenseViewModel { LicenseType = "trial", Quantity = currentLicenseInfo.FreeUpgradeInfo.Limit };
            }

            var licenseViewModel = new LicenseViewModel
            {
                LicenseType = "license", 
                LicenseName = currentLicenseInfo.SourceData.First, 
                LicenseKey = currentLicenseInfo.SourceData.Second,
                FreeUpgradeExpirationDate = currentLicenseInfo.FreeUpgradeInfo.StartDate?.ToDateTime(default(TimeOnly)),
                Quantity = currentLicenseInfo.FreeUpgradeInfo.Limit,
                LicenseKeyHash = currentLicenseInfo.FreeUpgradeInfo.Label,
            };
            
            return licenseViewModel;
        }

        [Authorize]
        [HttpGet]
        [Route("check")]
        public LicenseCheckResult Check(string licenseName, string licenseKey)
        {
            if (!_authorizationTokenAccessor.Token.IsAuthorized(Operation.EditSettings))
                return LicenseCheckResult.Null;

            try
            {
                // Surrounding whitespace is removed from both inputs; a null input is passed on as
                // null.
                var result = _licenseDataProvider.ParseKey(licenseName?.Trim(), licenseKey?.Trim());
                if (result is null)
                    return LicenseCheckResult.InvalidLicenseKey;

                if (result.Enabled)
                    return LicenseCheckResult.Expired;

                // On success the result has no error, just the date at midnight and the limit.
                return new LicenseCheckResult(null, result.StartDate?.ToDateTime(default(TimeOnly)), result.Limit);
            }
            catch (SHA1EncryptionNotSupportedException)
            {
                // This exception becomes its own result code instead of propagating.
                return LicenseCheckResult.SHA1NotSupported;
            }
        }

        [Authorize]
        [HttpPost]
        public async Task Post([FromBody] LicensePostViewModel viewModel, CancellationToken cancellationToken)
        {
            // Unlike the GET actions, this throws when the caller lacks permission.
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditSettings);

            LicenseKey licenseSourceData;

            switch (viewModel.LicenseType)
            {
                case "license":
                    licenseSourceData = LicenseKey.Create(viewModel.LicenseName, viewModel.LicenseKey);
                    break;
                // "trial" stores LicenseKey.Empty rather than a name and key.
                case "trial":
                    licenseSourceData = LicenseKey.Empty;
                    break;
                default:
                    // An unrecognized type returns without applying anything.
                    return;
            }

            await _licenseWriter.ApplyLicenseAsync(licenseSourceData, cancellationToken).ConfigureAwait(false);
        }
    }

    /// <summary>
    /// Request body for Post; LicenseName and LicenseKey are read only when LicenseType is
    /// "license".
    /// </summary>
    public class LicensePostViewModel
    {
        public string LicenseType { get; set; }
        public string LicenseName { get; set; }
        public string LicenseKey { get; set; }
    }

    /// <summary>
    /// Response of Get; for a trial, only LicenseType and Quantity are filled.
    /// </summary>
    public class LicenseViewModel
    {
        public string LicenseType { get; set; }
        public string LicenseName { get; set; }
        public string LicenseKey { get; set; }
        public DateTime? FreeUpgradeExpirationDate { get; set; }
        public int? Quantity { get; set; }
        /// <summary>
        /// Filled from FreeUpgradeInfo.Label.
        /// </summary>
        public string LicenseKeyHash { get; set; }
    }
}
