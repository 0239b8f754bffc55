/*
 * Serves the admin UI's read and save actions for the global screenshot settings at
 * ui-api/screenshotsSettings. Both actions first require the caller's token to permit
 * EditScreenshotsSettings. When the configured authentication type is OpenIdConnect, reading
 * returns only the enabled flag and saving writes nothing. Saving gets a global-scope updater,
 * applies the change, commits it, and disposes the updater when the branch ends.
 */
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Screenshots.Settings;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.Screenshots
{
    [Route("ui-api/screenshotsSettings")]
    [Authorize]
    public class ScreenshotsSettingsController : Controller
    {
        private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
        /// <summary>
        /// Used only by the save action, to read the authentication type.
        /// </summary>
        private readonly IGlobalAppSettingsSnapshot _appSettingsSnapshot;
        /// <summary>
        /// Gives a fresh snapshot for the read action and the global-scope updater for the save
        /// action.
        /// </summary>
        private readonly GlobalAppSettings _globalAppSettings;

        public ScreenshotsSettingsController(IAuthorizationTokenAccessor authorizationTokenAccessor,
            IGlobalAppSettingsSnapshot appSettingsSnapshot, GlobalAppSettings globalAppSettings)
        {
            _authorizationTokenAccessor = authorizationTokenAccessor;
            _appSettingsSnapshot = appSettingsSnapshot;
            _globalAppSettings = globalAppSettings;
        }

        [HttpGet]
        [Route("")]
        public ScreenshotsSettingsViewModel GetScreenshotsSettings(CancellationToken cancellationToken)
        {
            // One snapshot supplies both the authentication type and the returned settings, so
            // they reflect the same state.
            var snapshot = _globalAppSettings.GetSnapshot();

            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditScreenshotsSettings);

            var settings = snapshot.GetScreenshotsSettings();

            // Under OpenIdConnect only Enabled is filled in, so the response leaves Dir and
            // KeepDays null.
            if (snapshot.AuthenticationType() == "OpenIdConnect")
                return new ScreenshotsSettingsViewModel
                {
                    Enabled = settings.Enabled
                };

            return new ScreenshotsSettingsViewModel
            {
                Enabled = settings.Enabled,
                KeepDays = settings.KeepDays,
                Dir = settings.Dir
                
            };
        }

        [HttpPost]
        [Route("")]
        public async Task SaveScreenshotsSettings(bool screenshotsEnabled, string path, bool isPathDefault, int? daysLimitValue)
        {
            _authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditScreenshotsSettings);

            // Returns without saving and without raising an error.
            if (_appSettingsSnapshot.AuthenticationType() == "OpenIdConnect")
                return;

            if (screenshotsEnabled)
            {
                using var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
                // Enabling replaces the settings object. If isPathDefault is true, the given path
                // is dropped and null is stored; otherwise the path is stored as given.
                // daysLimitValue may be null.
                updater.SetScreenshotsSettings(new ScreenshotsSettings(
                    true,
                    isPathDefault ? null : path,
                    null,
                    daysLimitValue,
                    true));
                await updater.CommitAsync(CancellationToken.None);
            }
            else
            {
                using var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);
                // Disabling passes only the flag, so no directory or day limit is supplied here.
                updater.SetScreenshotsEnabled(screenshotsEnabled);
                await updater.CommitAsync(CancellationToken.None);
            }
        }
    }

    /// <summary>
    /// Response body for the read action.
    /// </summary>
    public class ScreenshotsSettingsViewModel
    {
        public bool Enabled { get; set; }
        public string Dir { get; set; }
        public int? KeepDays { get; set; }
    }
}
