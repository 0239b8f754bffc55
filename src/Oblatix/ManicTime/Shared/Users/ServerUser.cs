namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// A user of the server, as the user store (DataDir/users.json) keeps it.
/// </summary>
public record ServerUser
{
	/// <summary>
	/// Zero or less until stored; UserDatabase.SaveAsync then gives the user the next id.
	/// </summary>
	public int UserId { get; init; }

	/// <summary>
	/// "ManicTime" or "Windows".
	/// </summary>
	public string UserType { get; init; } = "ManicTime";

	/// <summary>
	/// The key of the user within its type; the lower-case username for ManicTime users.
	/// </summary>
	public string UserKey { get; init; } = "";

	public string Username { get; init; } = "";

	public string Name { get; init; } = "";

	public string? Email { get; init; }

	/// <summary>
	/// The password hash (<c>PasswordHasher</c>).
	/// </summary>
	public string? Password { get; init; }

	/// <summary>
	/// Set while the user is locked; a locked user can't sign in.
	/// </summary>
	public string? LockSecret { get; init; }

	/// <summary>
	/// Archived and deleted users stay in the store; UserDatabaseQuery shows archived ones and
	/// hides deleted ones by default.
	/// </summary>
	public bool Archived { get; init; }

	public bool Deleted { get; init; }

	/// <summary>
	/// The server roles of the user (<c>ServerRoleDatabase</c>).
	/// </summary>
	public string[] Roles { get; init; } = [];

	/// <summary>
	/// False once the user is deactivated.
	/// </summary>
	public bool IsEnabled { get; init; } = true;

	/// <summary>
	/// The protected sign-in token and cookie secret of the ManicTime clients (<c>SecretHasher</c>).
	/// </summary>
	public string? Token { get; init; }

	public string? CookieSecret { get; init; }

	/// <summary>
	/// The protected secret of a pending password reset, and when it was asked for.
	/// </summary>
	public string? PasswordResetSecret { get; init; }

	public DateTime? PasswordResetDate { get; init; }

	public string? MailError { get; init; }

	public int? PrimaryTeamId { get; init; }

	/// <summary>
	/// The directory name of a Windows user (DOMAIN\name).
	/// </summary>
	public string? SourceName { get; init; }

	public string? TimeZone { get; init; }

	public string? JobTitle { get; init; }

	public string? Company { get; init; }

	public string? Department { get; init; }

	public DateOnly? DateOfEmployment { get; init; }

	public decimal? AnnualLeaveQuota { get; init; }

	/// <summary>
	/// A new user. A ManicTime user is locked with the protected lock secret given as <paramref name="lockSecret"/> until it unlocks.
	/// </summary>
	public static ServerUser CreateNew(string userType, string userKey, string username, string name, string? email,
		bool? mustChangePassword, string? passwordSalt, string? passwordHash, string? lockSecret, PortalRoleInServer portalRole, string? publicKey) =>
		new()
		{
			UserType = userType,
			UserKey = userKey,
			Username = username,
			Name = name,
			Email = email,
			Password = passwordHash,
			LockSecret = lockSecret
		};

	/// <summary>
	/// A null email keeps the current one; the other values are always replaced.
	/// </summary>
	public ServerUser Update(string username, string name, string userKey, string? email) =>
		this with { Username = username, Name = name, UserKey = userKey, Email = email ?? Email };

	/// <summary>
	/// An updater of the stored user that sets the given values; a null leaves the value as it is.
	/// </summary>
	public ServerUserUpdater With(string? username = null, string? displayName = null, string? email = null, TimeZoneInfo? timeZone = null,
		bool? isEnabled = null, string? jobTitle = null, string? company = null, string? department = null,
		DateOnly? dateOfEmployment = null, decimal? annualLeaveQuota = null) =>
		new(UserId, user => user with
		{
			Username = username ?? user.Username,
			Name = displayName ?? user.Name,
			Email = email ?? user.Email,
			TimeZone = timeZone?.Id ?? user.TimeZone,
			IsEnabled = isEnabled ?? user.IsEnabled,
			JobTitle = jobTitle ?? user.JobTitle,
			Company = company ?? user.Company,
			Department = department ?? user.Department,
			DateOfEmployment = dateOfEmployment ?? user.DateOfEmployment,
			AnnualLeaveQuota = annualLeaveQuota ?? user.AnnualLeaveQuota
		});

	public ServerUser Archive() => this with { Archived = true };

	public ServerUser Deactivate() => this with { IsEnabled = false };

	/// <summary>
	/// Only sets the flag and keeps the record, unlike UserDatabase.DeleteAsync, which removes it.
	/// </summary>
	public ServerUser Delete() => this with { Deleted = true };

	public ServerUser Lock(string lockSecret) => this with { LockSecret = lockSecret };

	/// <summary>
	/// The new password, token and cookie secret are set in the same copy that clears the lock.
	/// </summary>
	public ServerUser Unlock(string password, string token, string cookieSecret) =>
		this with { Password = password, Token = token, CookieSecret = cookieSecret, LockSecret = null };

	public ServerUser ForgetPassword(string passwordResetSecret, DateTime passwordResetDate) =>
		this with { PasswordResetSecret = passwordResetSecret, PasswordResetDate = passwordResetDate };

	/// <summary>
	/// The pending reset is cleared together with setting the new password, so a reset secret
	/// serves one reset.
	/// </summary>
	public ServerUser ResetPassword(string password, string token, string cookieSecret) =>
		RemoveResetPassword() with { Password = password, Token = token, CookieSecret = cookieSecret };

	/// <summary>
	/// Does the same as ResetPassword.
	/// </summary>
	public ServerUser ResetPasswordHard(string password, string token, string cookieSecret) => ResetPassword(password, token, cookieSecret);

	public ServerUser RemoveResetPassword() => this with { PasswordResetSecret = null, PasswordResetDate = null };

	public ServerUser SetMailError(string mailError) => this with { MailError = mailError };

	/// <summary>
	/// A null clears the primary team.
	/// </summary>
	public ServerUser SetPrimaryTeamId(int? primaryTeamId) => this with { PrimaryTeamId = primaryTeamId };
}

/// <summary>
/// A change of the user with the id, applied to the stored user when saved (<c>IUserDatabase.SaveAsync</c>).
/// </summary>
public record ServerUserUpdater(int UserId, Func<ServerUser, ServerUser> Apply);

public enum PortalRoleInServer
{
	PortalUser
}
