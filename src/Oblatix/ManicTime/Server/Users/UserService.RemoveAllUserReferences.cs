/*
 * Removes data tied to a deleted user's id. Custom work-time app settings whose UserId matches are
 * removed and committed first. Then each timeline keyed "Userbase-{id}" is deleted through the
 * timeline service.
 */
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService
{
  /// <summary>
  /// Removes what refers to the user: its custom work-time settings and its timelines.
  /// </summary>
  private async Task RemoveAllUserReferencesAsync(ServerUser user, CancellationToken cancellationToken)
  {
    await DeleteCustomWorkTimeSettings(user.UserId, cancellationToken).ConfigureAwait(false);
    await DeleteTimelines(user.UserId, cancellationToken).ConfigureAwait(false);
  }

  private async Task DeleteCustomWorkTimeSettings(int userId, CancellationToken cancellationToken = default)
  {
    var snapshot = _globalAppSettings.GetSnapshot(null, false);

    // The default updater is used only when OpenIdConnect authentication and multitenancy are both
    // on; otherwise the global-scope updater is used. The updater is disposed when the method
    // returns.
    using var appSettingsUpdater = snapshot.AuthenticationType() == "OpenIdConnect" && snapshot.MultitenancyEnabled()
      ? await _globalAppSettings.GetUpdaterAsync(CancellationToken.None)
      : await _globalAppSettings.GetUpdaterForGlobalScopeAsync(CancellationToken.None);

    // Clear work time references
    var workTimeSettings = appSettingsUpdater.GetWorkTimeCustomWorkTime();
    // ToArray copies the matches before they are removed from the same list.
    var settingsToRemove = workTimeSettings.Where(e => e.UserId == userId).ToArray();

    // Nothing is committed when no entry matched.
    if (settingsToRemove.Any())
    {
      workTimeSettings.RemoveRange(settingsToRemove);
      appSettingsUpdater.SetWorkTimeCustomWorkTime(workTimeSettings);

      await appSettingsUpdater.CommitAsync(cancellationToken).ConfigureAwait(false);
    }
  }

  private async Task DeleteTimelines(int userId, CancellationToken cancellationToken = default)
  {
    var timelines = await _timelineService.GetTimelinesAsync(cancellationToken).ConfigureAwait(false);

    // The whole key must match: user 7 matches "Userbase-7" but not "Userbase-70".
    foreach (var timeline in timelines.Where(e => e.TimelineKey.Key == $"Userbase-{userId}"))
    {
      await _timelineService.DeleteTimelineAsync(timeline.TimelineKey, "DeleteUser", null, cancellationToken)
        .ConfigureAwait(false);
    }
  }
}
