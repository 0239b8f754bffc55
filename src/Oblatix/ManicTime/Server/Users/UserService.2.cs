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
using Oblatix.Utilities.Extensions;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.AspNetCore.Components.Web;
using Microsoft.Extensions.Logging;
using Microsoft.Win32;
using Autofac;
using Mjml.Net;
using Oblatix.ManicTime.Shared.Exceptions;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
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

    public async Task<ServerUser> ForgetPasswordAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
    {
        return await SetResetSecretAndSendPasswordResetMail(manicTimeUser, LogCategory.ForgetPassword, cancellationToken);
    }

    public async Task<ServerUser> ResetPasswordAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
    {
        return await SetResetSecretAndSendPasswordResetMail(manicTimeUser, LogCategory.AdministratorResetPassword, cancellationToken);
    }


    
    public async Task<ServerUser> DeactivateAsync(ServerUser serverUser, CancellationToken cancellationToken)
    {
        if (cancellationToken.IsCancellationRequested) { return serverUser; }
        var (manicTimeUser, deactivationSecret) = await ActiveMtUser.Copy().CreateNewDeactivationSecretAsync()
                                               .ConfigureAwait(false);
        var welcomeMail = new WelcomeMail(PublicBaseUrlPath);
        var sendingMail = welcomeMail.CreateMail(ServerConstants.SiteTitle, manicTimeUser.Email, deactivationSecret, WelcomeMailKind.Deactivation);
        await emailServer.SendEmailAsync(sendingMail, CultureInfo.CreateSpecificCulture(manicTimeUser.Locale)).ConfigureAwait(false);
        await dbServer.RecordMailAsync("Deactivación", welcomeMail.Subject, manicTimeUser.UserId).ConfigureAwait(false);
        return manicTimeUser.ToServerUser();
    }

    public async Task<bool> IsUserCountBelowLicenseLimitAsync(CancellationToken cancellationToken = default)
    {
        if (cancellationToken.IsCancellationRequested) { return default; }
        return licensing.MaxNumberOfActiveUserCount > await dbServer.GetActiveUserCountAsync().ConfigureAwait(false);
    }

    public async Task<Dictionary<int, IReadOnlySet<ServerUserOperation>>> GetAllowedOperationsAsync(IEnumerable<ServerUser> users, int currentUserId, CancellationToken cancellationToken = default)
    {
        if (cancellationToken.IsCancellationRequested) { return default; }
        var returnVar = new Dictionary<int, IReadOnlySet<ServerUserOperation>>();
        foreach (var user in users)
        {
            returnVar[user.UserId] = await CheckAllowedOperationsAsync(user, currentUserId, cancellationToken).ConfigureAwait(false);
        }
        return returnVar;
    }
    public async Task<bool> CheckAllowedOperationsAsync(ServerUser user, int currentUserId, ServerUserOperation serverUserOperation, CancellationToken cancellationToken = default)
    {
        if (cancellationToken.IsCancellationRequested) { return default; }
        return (await CheckAllowedOperationsAsync(user, currentUserId, cancellationToken).ConfigureAwait(false)).Contains(serverUserOperation);
    }

    public async Task RemoveAllExpiredPasswordResetsAsync(CancellationToken cancellationToken)
    {
        switch (dbServer.ServerType)
        {
            case DbServerType.SqlServer:
                if (cancellationToken.IsCancellationRequested) { return; }
                await dbServer.ExecuteSqlAsync("RemoveAllExpiredPasswordResets").ConfigureAwait(false);
                break;
            default:
                if (cancellationToken.IsCancellationRequested) { return; }
                await dbServer.ExecuteSqlAsync("RemoveAllExpiredPasswordResets").ConfigureAwait(false);
                break;
        }
    }

    public async Task ChangeUserEmailAsync(int userId, string email, CancellationToken cancellationToken)
    {
        if (cancellationToken.IsCancellationRequested) { return; }
        var parameters = new { UserId = userId, Email = email };
        await dbServer.ExecuteSqlAsync("UpdateEmailUser", parameters).ConfigureAwait(false);
    }

    public async Task SetMailErrorAsync(int userId, string mailError, CancellationToken cancellationToken)
    {
        if (cancellationToken.IsCancellationRequested) { return; }
        var parameters = new { UserId = userId, mailError };
        await dbServer.ExecuteSqlAsync(SqlIntegrator.Ms.SetMailErrorAsync, parameters).ConfigureAwait(false);
    }

    public async Task<ServerUser> ResetPasswordHardAsync(ManicTimeUser manicTimeUser, CancellationToken cancellationToken)
    {
        if (cancellationToken.IsCancellationRequested) { return default; }
        await SetPasswordToAsync(manicTimeUser.UserId, null, cancellationToken, LogCategory.AdministratorResetPasswordHardly).ConfigureAwait(false);
        return manicTimeUser.ToServerUser();
    }


    private async Task<ServerUser> SetResetSecretAndSendPasswordResetMail(ManicTimeUser manicTimeUser, LogCategory logCategory, CancellationToken cancellationToken)
    {
        if (cancellationToken.IsCancellationRequested) { return default; }
        var resetPasswordUser = await ActiveMtUser.Copy().CreateNewPasswordResetAsync().ConfigureAwait(false);
        var forgetPasswordMail = new ResetPasswordMail(publicBaseUrlPath);
        var sendingMail = forgetPasswordMail.CreateMail(ServerConstants.SiteTitle, resetPasswordUser.Email, resetPasswordUser.PasswordResetSecret);
        await emailServer.SendEmailAsync(sendingMail, CultureInfo.CreateSpecificCulture(resetPasswordUser.Locale)).ConfigureAwait(false);
        await dbServer.RecordMailAsync("Recuperación de clave", forgetPasswordMail.Subject, resetPasswordUser.UserId).ConfigureAwait(false);
        await lockService.CreateLogAsync(SensitiveLogCategory.None, logCategory.ToString(), null, resetPasswordUser.Username).ConfigureAwait(false);
        return resetPasswordUser.ToServerUser();
    }
    
}
