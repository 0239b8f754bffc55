namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// A user of the server, as the user store (DataDir/users.json) keeps it.
/// </summary>
public record ServerUser
{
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

	public bool Archived { get; init; }

	public bool Deleted { get; init; }

	/// <summary>
	/// The server roles of the user (<c>ServerRoleDatabase</c>).
	/// </summary>
	public string[] Roles { get; init; } = [];
}
