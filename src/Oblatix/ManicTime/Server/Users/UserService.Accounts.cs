/*
 * Manages server user accounts: it creates ManicTime users, changes a user's email, checks whether
 * an operation on a user is permitted, and deactivates users. Creation and authorization both ask
 * whether the user count is below the license limit, so a user created at or over the limit is
 * stored archived. Every write goes through the user database's SaveAsync, and creation and
 * deactivation return what it gives back.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Server.Users
{
    public partial class UserService : IUserService
    {
        #region Methods

        public async Task<ServerUser?> CreateUserAsync(IUserSource manicTimeUser, CancellationToken cancellationToken)
        {
            using var profiler = Profiler.Task("UserService.CreateUserAsync");

            // The cast throws if the source is not a ManicTimeUser; after it, a lock secret, a
            // username and a passing email check are all required.
            var user = (ManicTimeUser)manicTimeUser;
            if (string.IsNullOrEmpty(user.LockSecret) || string.IsNullOrEmpty(user.Username) || !user.ValidateEmail())
            {
                throw new ArgumentException("CreateUser arguments are invalid or missing.");
            }

            // Only the protected form of the lock secret is handed to the new user.
            var lockSecret = SecretHasher.Protect(user.LockSecret);

            var serverUser = ServerUser.CreateNew(
                "ManicTime",
                user.UserKey,
                user.Username,
                user.DisplayName,
                null,
                null,
                null,
                null,
                lockSecret,
                PortalRoleInServer.PortalUser,
                null
            );

            var isUserCountBelowLicenseLimit = await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false);

            // Reaching the license limit does not reject the user; it is still saved, only
            // archived.
            if (!isUserCountBelowLicenseLimit)
            {
                serverUser = serverUser.Archive();
            }

            // The caller gets the instance returned by SaveAsync, not the locally built one.
            serverUser = await _userDatabase.SaveAsync(serverUser, cancellationToken).ConfigureAwait(false);
            return serverUser;
        }

        public async Task ChangeUserEmailAsync(int userId, string email, CancellationToken cancellationToken)
        {
            using var profiler = Profiler.Task("UserService.ChangeUserEmailAsync");

            var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds([userId]), cancellationToken).ConfigureAwait(false);
            // SingleOrDefault throws if more than one user matches the id, and no match leads to
            // NotFoundException.
            var user = users.SingleOrDefault();
            if (user == null)
            {
                throw new NotFoundException($"User with id {userId} could not be found.");
            }

            // For ManicTime users the new email also becomes the username and user key, while
            // Windows users keep both and only their email changes; any other type throws.
            user = user.UserType switch
            {
                "ManicTime" => user.Update(email, user.Name, email, null),
                "Windows" => user.Update(user.Username, user.Name, user.UserKey, email),
                _ => throw new UserNotFoundException()
            };

            if (user.Password != null)
            {
                // When a password is set, ResetPasswordHard gets the current password and two
                // freshly generated tokens, each protected by SecretHasher.
                user = user.ResetPasswordHard(user.Password, SecretHasher.Protect(_tokenGenerator.Generate()), SecretHasher.Protect(_tokenGenerator.Generate()));
            }

            // CancellationToken.None means the caller's token cannot cancel this save once the
            // update is built.
            await _userDatabase.SaveAsync(user, CancellationToken.None).ConfigureAwait(false);
            _logger.LogInformation($"User updated: {user.UserId},{user.UserKey},{user.Username}");
        }

        public async Task<bool> IsAuthorizedToAsync(int currentUserId, ServerUser user, ServerUserOperation serverUserOperation, CancellationToken cancellationToken)
        {
            var authenticationType = _globalAppSettings.GetSnapshot().AuthenticationType();
            var isUserCountBelowLicenseLimit = await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false);
            // The operation is allowed only if it appears in the set built for the target user
            // from the authentication type, acting user id and license flag.
            var builder = new UsersAllowedOperationsBuilder(new UserAllowedOperationsBuilder(authenticationType, currentUserId, isUserCountBelowLicenseLimit));
            return builder.Build(user).Contains(serverUserOperation);
        }

        public async Task<ServerUser?> DeactivateUserAsync(ServerUser serverUser, CancellationToken cancellationToken)
        {
            // The stored user is found by type and key; no match returns null, and several matches
            // make SingleOrDefault throw.
            var serverUsers = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(serverUser.UserType, serverUser.UserKey), cancellationToken).ConfigureAwait(false);
            var existingUser = serverUsers.SingleOrDefault();
            if (existingUser == null)
            {
                return null;
            }

            var deactivatedUser = existingUser.Deactivate();
            return await _userDatabase.SaveAsync(deactivatedUser, cancellationToken).ConfigureAwait(false);
        }

        #endregion
    }
}
