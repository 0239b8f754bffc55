/*
 * Creates the first administrator at startup from the configuration when the user store has no
 * users at all. The check counts users marked deleted too, so it does not rerun once any user has
 * ever been saved. The new user is of type "ManicTime", and its key is the lowercased username,
 * which is how LoginController finds it.
 */
using Microsoft.Extensions.Configuration;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Authentication.ManicTime;

/// <summary>
/// Makes the first administrator (configuration Administrator:Username and Administrator:Password)
/// when the user store is empty.
/// </summary>
public class FirstAdministratorStartupService(
	IConfiguration configuration,
	IUserDatabase userDatabase,
	ServerRoleDatabase serverRoleDatabase,
	PasswordHasher passwordHasher) : IStartupService
{
	/// <summary>
	/// Returns Success even when no user is made, such as when users already exist or a setting is
	/// missing.
	/// </summary>
	public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
	{
		var username = configuration["Administrator:Username"];
		var password = configuration["Administrator:Password"];
		// Users marked deleted are included, so only a store with no records at all counts as
		// empty.
		var users = await userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeMarkedAsDeleted = true }, cancellationToken).ConfigureAwait(false);
		// Both settings must be non-empty, so a half-configured administrator is skipped without
		// an error.
		if (users.Length == 0 && !string.IsNullOrEmpty(username) && !string.IsNullOrEmpty(password))
		{
			// UserKey is the lowercased username so that a login with any letter case matches it.
			await userDatabase.SaveAsync(new ServerUser
			{
				UserType = "ManicTime",
				UserKey = username.ToLowerInvariant(),
				Username = username,
				Name = username,
				Email = username,
				Password = passwordHasher.HashPassword(password),
				Roles = await serverRoleDatabase.GetAdministratorsRolesAsync(cancellationToken).ConfigureAwait(false)
			}, cancellationToken).ConfigureAwait(false);
		}

		return StartupServiceStartResult.Success;
	}

	/// <summary>
	/// Start holds nothing open, so stopping has nothing to do.
	/// </summary>
	public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
}
