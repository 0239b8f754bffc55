/*
 * Supports locking a user with a protected secret, cleaning up deleted users' references and
 * expired password resets, and checking whether active users remain under the licensed quantity.
 * Each method queries the user database, turns the loaded users into changed instances and saves
 * those back one by one.
 */
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.TimeProviders;
using Oblatix.ManicTime.Shared.Users;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.ManicTime.Server.Users
{
    public partial class UserService : IUserService
    {
        /// <summary>
        /// Returns true while non-archived users number fewer than the license quantity; with no
        /// license the limit is 1, so zero users gives true and one gives false.
        /// </summary>
        private async Task<bool> ShouldLimitLicensedUsersAsync(CancellationToken cancellationToken)
        {
            var license = _licenseReader.RawLicense();
            var users = await _userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeArchived = false }, cancellationToken).ConfigureAwait(false);
            return users.Length < (license?.Quantity ?? 1);
        }

        public async Task<ServerUser?> LockUserAsync(IUserSource user, CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task("UserService.LockUserAsync");

            // The cast throws InvalidCastException for any other IUserSource implementation.
            var u = (ManicTimeUser)user;

            if (String.IsNullOrEmpty(u.LockSecret))
                throw new ArgumentException("LockUser arguments are missing.");

            var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(u.UserType, u.UserKey), cancellationToken).ConfigureAwait(false);
            // Throws if several users share this type and key; with no match null is returned and
            // nothing is saved.
            var lockedUser = users.SingleOrDefault();
            if (lockedUser != null)
            {
                // Only the protected form of the secret is stored, and the instance returned by
                // SaveAsync is what the caller receives.
                lockedUser = lockedUser.Lock(SecretHasher.Protect(u.LockSecret));
                lockedUser = await _userDatabase.SaveAsync(lockedUser, cancellationToken).ConfigureAwait(false);
            }

            return lockedUser;
        }

        public async Task RemoveAllDeletedUserReferencesAsync(CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task("UserService.RemoveAllDeletedUserReferences");

            var users = await _userDatabase.GetAsync(
                UserDatabaseQuery.All with { IncludeMarkedAsDeleted = true },
                cancellationToken).ConfigureAwait(false);

            // Leave references go in one call before per-user cleanup runs for each user flagged
            // Deleted.
            await _leaveService.RemoveReferencesToDeletedUsersAsync(cancellationToken).ConfigureAwait(false);
            foreach (var user in users.Where(a => a.Deleted))
                await RemoveAllUserReferencesAsync(user, cancellationToken).ConfigureAwait(false);
        }

        public async Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken)
        {
            using var _ = Profiler.Task("UserService.RemoveAllExpiredPasswordResetsAsync");

            var users = await _userDatabase.GetAsync(UserDatabaseQuery.All, cancellationToken).ConfigureAwait(false);
            // A reset has expired when a secret exists and either no date is set or more than one
            // day has passed, so 25 hours counts and exactly 24 does not.
            var usersWithExpiredPasswordResets = users.Where(a =>
                a.PasswordResetSecret != null && (a.PasswordResetDate == null || _timeProvider.GetUtcDateTimeNow(DateTimeKind.Utc).Subtract(a.PasswordResetDate.Value).TotalDays > 1));

            foreach (var user in usersWithExpiredPasswordResets)
                await _userDatabase.SaveAsync(user.RemoveResetPassword(), cancellationToken).ConfigureAwait(false);
        }
    }
}
