/*
 * Exposes user operations as thin async wrappers that each check the cancellation token first and
 * otherwise delegate to another method of this class, returning its result unchanged;
 * CreateUserSource instead builds a ManicTimeUser straight from its arguments.
 */
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Users;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Autofac;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
    /// <summary>
    /// Any optional argument left out is passed on to the ManicTimeUser constructor as null.
    /// </summary>
    public IUserSource CreateUserSource(
        string username,
        string displayName = null,
        string password = null,
        string token = null,
        string cookieSecret = null,
        string lockSecret = null,
        string passwordResetSecret = null)
    {
        return new ManicTimeUser(username, displayName, password, token, cookieSecret, lockSecret, passwordResetSecret);
    }


    
    public async Task<ServerUser> DeactivateAsync(ServerUser serverUser, CancellationToken cancellationToken)
    {
        // If the token is already cancelled, the given user is returned as is and no deactivation
        // is attempted.
        if (cancellationToken.IsCancellationRequested) { return serverUser; }
        return await DeactivateUserAsync(serverUser, cancellationToken).ConfigureAwait(false);
    }

    public async Task<bool> IsUserCountBelowLicenseLimitAsync(CancellationToken cancellationToken = default)
    {
        // A cancelled token yields false instead of throwing.
        if (cancellationToken.IsCancellationRequested) { return default; }
        return await ShouldLimitLicensedUsersAsync(cancellationToken).ConfigureAwait(false);
    }

    public async Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllowedOperationsAsync(IEnumerable<ServerUser> users, int currentUserId, CancellationToken cancellationToken = default)
    {
        // On cancellation this returns null, so callers must handle a null dictionary.
        if (cancellationToken.IsCancellationRequested) { return default; }
        return await GetUsersOperationsAsync(users, currentUserId, cancellationToken).ConfigureAwait(false);
    }
    public async Task<bool> CheckAllowedOperationsAsync(ServerUser user, int currentUserId, ServerUserOperation serverUserOperation, CancellationToken cancellationToken = default)
    {
        if (cancellationToken.IsCancellationRequested) { return default; }
        // The delegated call takes currentUserId before the target user, the reverse of this
        // method's parameter order.
        return await IsAuthorizedToAsync(currentUserId, user, serverUserOperation, cancellationToken).ConfigureAwait(false);
    }
    
}
