using System.Net.Mail;

namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// Where a user comes from: its type and key, and the details of a new user.
/// </summary>
public interface IUserSource
{
	string UserType { get; }

	string UserKey { get; }

	string? Username { get; }

	Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken);
}

public record UserDetails(string Name, string? Email);

/// <summary>
/// A ManicTime user as its client or the sign-up gives it: the username is an e-mail address, the key its lower case.
/// </summary>
public class ManicTimeUser(string username, string displayName, string password, string token, string cookieSecret, string lockSecret, string passwordResetSecret) : IUserSource
{
	public string UserType => "ManicTime";

	public string UserKey => Username.ToLowerInvariant();

	public string Username { get; } = username;

	public string DisplayName { get; } = displayName;

	public string Password { get; } = password;

	public string Token { get; } = token;

	public string CookieSecret { get; } = cookieSecret;

	public string LockSecret { get; } = lockSecret;

	public string PasswordResetSecret { get; } = passwordResetSecret;

	public DateTime? PasswordResetDate { get; set; }

	public bool ValidateEmail() => MailAddress.TryCreate(Username, out var address) && address.Address == Username;

	public Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken) =>
		Task.FromResult<UserDetails?>(new UserDetails(DisplayName ?? Username, Username));
}

public record GetOrCreateUserResult(ServerUser ServerUser, bool Existing);

public class UserNotFoundException() : Exception("The user was not found.");

public static class UserTypeAndKey
{
	public static string Format(string userType, string userKey) => userType + ":" + userKey;
}

/// <summary>
/// Reversible protection of the secrets kept on users (lock, reset, token and cookie secrets), with the data directory's key.
/// </summary>
public static class SecretHasher
{
	public static string Protect(string value) => Convert.ToBase64String(SecretProtector.Encrypt(new System.Xml.Linq.XElement("secret", value)));

	public static string Unprotect(string protectedValue) => SecretProtector.Decrypt(Convert.FromBase64String(protectedValue)).Value;
}

public class TokenGenerator
{
	public string Generate() => Convert.ToBase64String(System.Security.Cryptography.RandomNumberGenerator.GetBytes(32));
}
