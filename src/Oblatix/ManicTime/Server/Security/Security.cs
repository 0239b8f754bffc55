using System.Security.Claims;
using Microsoft.AspNetCore.Identity;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// What a signed-in user may do. An administrator holds every operation; any other user holds none.
/// </summary>
public enum Operation
{
	EditSettings,
	EditScreenshotsSettings,
	CreateSetup,
	EditTimelines,
	EditWorktimeSettings
}

public class AuthorizationToken(bool isAdministrator)
{
	public bool IsAdministrator { get; } = isAdministrator;

	public bool IsAuthorized(Operation operation) => IsAdministrator;

	/// <summary>
	/// Throws <see cref="UnauthorizedAccessException"/> (answered with 403) when the operation is not allowed.
	/// </summary>
	public void AssertAuthorized(Operation operation)
	{
		if (!IsAuthorized(operation))
			throw new UnauthorizedAccessException($"Operation {operation} is not allowed.");
	}
}

public interface IAuthorizationTokenAccessor
{
	AuthorizationToken Token { get; }
}

public interface IUserAccessor
{
	/// <summary>
	/// The signed-in user, or null.
	/// </summary>
	ServerUser? User { get; }
}

/// <summary>
/// The signed-in user of the current request (its id is the cookie's name identifier claim) and what it may do.
/// </summary>
public class HttpContextUserAccessor(IHttpContextAccessor httpContextAccessor, IUserDatabase userDatabase) : IUserAccessor, IAuthorizationTokenAccessor
{
	private ServerUser? _user;

	public ServerUser? User => _user ??= LoadUser();

	public AuthorizationToken Token => new(User?.Roles.Contains(ServerRoleDatabase.AdministratorsRole) == true);

	private ServerUser? LoadUser()
	{
		var id = httpContextAccessor.HttpContext?.User.FindFirstValue(ClaimTypes.NameIdentifier);
		if (!int.TryParse(id, out var userId))
			return null;
		return userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(userId), CancellationToken.None).GetAwaiter().GetResult()
			.SingleOrDefault(a => !a.Archived && a.IsEnabled && a.LockSecret == null);
	}
}

public class PasswordHasher
{
	private readonly PasswordHasher<object> _hasher = new();

	public string HashPassword(string password) => _hasher.HashPassword(null!, password);

	public bool VerifyPassword(string? hashedPassword, string password) =>
		hashedPassword != null && _hasher.VerifyHashedPassword(null!, hashedPassword, password) != PasswordVerificationResult.Failed;
}
