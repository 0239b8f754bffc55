/*
 * Resolves user sources to stored server users, creating missing ones, and computes which
 * operations each user may perform. GetOrCreateUserAsync locks on the user type and key, looks the
 * user up, and either creates a new record or brings a changed username into line.
 * GetOrCreateUsersAsync calls it once per source, in order. GetUsersOperationsAsync reads the
 * authentication type and license headroom once, then builds an operation set for each user.
 */
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Profiling;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Server.Users;
public partial class UserService
    : IUserService
{
    public async Task<GetOrCreateUserResult> GetOrCreateUserAsync(IUserSource userSource, CancellationToken cancellationToken = default)
    {
        using var t = Profiler.Task("UserService.GetOrCreateUserAsync");

        // Locking on the formatted type and key stops two concurrent calls for the same source
        // from both missing the lookup and saving duplicate users, while other keys proceed in
        // parallel.
        using var lockToken = await _getOrCreateUserLock.LockAsync(
            UserTypeAndKey.Format(userSource.UserType, userSource.UserKey),
            cancellationToken: cancellationToken).ConfigureAwait(false);

        // SingleOrDefault throws if more than one stored user matches the type and key.
        var user = (await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(
            userSource.UserType,
            userSource.UserKey),
            cancellationToken)
            .ConfigureAwait(false))
            .SingleOrDefault();

        if (user is null)
        {
            // This is an exact type comparison, so a subclass of ManicTimeUser is not matched here
            // and falls through to creation.
            if (typeof(ManicTimeUser) == userSource.GetType())
            {
                throw new UserNotFoundException();
            }

            using (Profiler.Task("CreateUser"))
            {
                // The details may be null; the name then falls back to "" and the email to null.
                var userDetails = await userSource.GetUserDetailsAsync(timeout: TimeSpan.FromSeconds(10), cancellationToken);

                user = ServerUser.CreateNew(
                    userType: userSource.UserType,
                    userKey: userSource.UserKey,
                    username: userSource.Username ?? "",
                    name: userDetails?.Name ?? "",
                    email: userDetails?.Email,
                    mustChangePassword: null,
                    passwordSalt: null,
                    passwordHash: null,
                    lockSecret: null,
                    portalRole: PortalRoleInServer.PortalUser,
                    publicKey: null
                    );

                // Over the license limit the user is still created and saved, but in archived
                // form.
                if (!await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false))
                {
                    user = user.Archive();
                }

                user = await _userDatabase.SaveAsync(user, cancellationToken).ConfigureAwait(false);
            }

            // False marks a newly created user; the true below marks one that already existed.
            return new(user, false);
        }
        else
        {
            // A null source username counts as "", so a stored empty username with a null source
            // causes no save.
            if (user.Username != (userSource.Username ?? ""))
            {
                user = await _userDatabase.SaveAsync(
                    user.Update(username: userSource.Username ?? "", name: user.Name, userKey: user.UserKey, null),
                    cancellationToken).ConfigureAwait(false);
            }
        }

        return new(user, true);
    }

    public async Task<ServerUser[]> GetOrCreateUsersAsync(IEnumerable<IUserSource> userSources, CancellationToken cancellationToken = default)
    {
        using var t = Profiler.Task("UserService.GetOrCreateUsersAsync");

        var users = new List<ServerUser>();
        foreach (var userSource in userSources)
        {
            // Each source is awaited in turn under its own lock; an exception ends the loop, but
            // users saved for earlier sources stay saved.
            GetOrCreateUserResult res = await GetOrCreateUserAsync(userSource, cancellationToken).ConfigureAwait(false);
            users.Add(res.ServerUser);
        }

        return users.ToArray();
    }

    public async Task<ServerUser?> GetAsync(IUserSource userSource, CancellationToken cancellationToken = default)
    {
        using var t = Profiler.Task("UserService.GetAsync");

        var users = await _userDatabase.GetAsync(
            UserDatabaseQuery.All.WithUserTypeAndKey(userSource.UserType, userSource.UserKey),
            cancellationToken)
            .ConfigureAwait(false);
        var user = users.SingleOrDefault();

        return user;
    }

    public async Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetUsersOperationsAsync(
        IEnumerable<ServerUser> users,
        int currentUserId,
        CancellationToken cancellationToken)
    {
        var authenticationType = _globalAppSettings.GetSnapshot().AuthenticationType();
        var isUserCountBelowLicenseLimit = await IsUserCountBelowLicenseLimitAsync(cancellationToken).ConfigureAwait(false);
        var usersOperationBuilder = new UsersAllowedOperationsBuilder(new UserAllowedOperationsBuilder(authenticationType, currentUserId, isUserCountBelowLicenseLimit));

        // ToDictionary throws if two users share a UserId.
        var result = users.ToDictionary(a => a.UserId, usersOperationBuilder.Build);

        return result;
    }
}
