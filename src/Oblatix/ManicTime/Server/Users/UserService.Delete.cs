/*
 * Soft-deletes a user by id: the record is looked up, saved in its deleted state, and then the
 * user's custom work-time settings and timelines are removed.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService
{
  public async Task Delete(int userId, CancellationToken cancellationToken = default)
  {
    using var _ = Profiler.Task("UserService.Delete", null);

    var user = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken).ConfigureAwait(false)).SingleOrDefault();

    // A missing or already deleted user is skipped, so calling this again for the same id does
    // nothing.
    if (user != null && user.Deleted == false)
    {
      user = await _userDatabase.SaveAsync(user.Delete(), cancellationToken).ConfigureAwait(false);
      await RemoveAllUserReferencesAsync(user, cancellationToken).ConfigureAwait(false);
    }
  }
}
