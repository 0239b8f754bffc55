using System.Collections.Immutable;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Security;

/// <summary>
/// A user of the Windows directory (Active Directory).
/// </summary>
public record WindowsUserDetails(
	string SourceName,
	string Username,
	string UserKey,
	string? DisplayName,
	string? Email,
	bool IsEnabled,
	string? AdministratorRight,
	string? TimeZone,
	string? TimeZoneIanaId,
	string? Title,
	string? Company,
	string? Department);

/// <summary>
/// Finds users in the Windows directory.
/// </summary>
public interface IWindowsUserFinder
{
	WindowsUserDetails? Find(string username);

	Task<WindowsUserDetails?> GetUser(string sourceName);

	/// <summary>
	/// The directory details of the users found there, by user.
	/// </summary>
	Task<IReadOnlyDictionary<ServerUser, WindowsUserDetails?>> GetWindowsUserDetailsForAsync(ImmutableList<ServerUser> users, CancellationToken cancellationToken);

	Task<(string? jobTitle, string? ticketNumber)> GetJobTitleWithTicketNumberFrom(string? title);

	string? GetBasicValueFrom(string? value);
}
