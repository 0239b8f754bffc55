/*
 * Records a password reset on a stored user, matched by user type and key. The reset secret is
 * protected with SecretHasher and saved with the reset date, and the saved user is returned.
 */
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService
{
  public async Task<ServerUser?> ForgetPasswordAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken = default)
  {
    using var _ = Profiler.Task("UserService.ForgetPasswordAsync", null);

    // A missing secret or date is treated as a caller error and throws.
    if (string.IsNullOrEmpty(manicTimeUser.PasswordResetSecret) == true ||
        manicTimeUser.PasswordResetDate == null)
    {
      throw new ArgumentException("ForgetPassword arguments are missing.");
    }

    var serverUser = (await _userDatabase.GetAsync(
      UserDatabaseQuery.All.WithUserTypeAndKey(manicTimeUser.UserType, manicTimeUser.UserKey), cancellationToken).ConfigureAwait(false))
      .SingleOrDefault();

    // Returns null and saves nothing when no user matches or the user has a lock secret.
    if (serverUser == null || string.IsNullOrEmpty(serverUser.LockSecret) == false)
    {
      return null;
    }

    var user = serverUser.ForgetPassword(SecretHasher.Protect(manicTimeUser.PasswordResetSecret),
      manicTimeUser.PasswordResetDate.Value);

    return await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
  }
}
