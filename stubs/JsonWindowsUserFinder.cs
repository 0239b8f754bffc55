// Stand-in for the Windows directory (Active Directory), a server these machines lack: the directory's users are
// read from DataDir/windows-users.json, an array of WindowsUserDetails.
using System.Collections.Immutable;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Stubs;

public class JsonWindowsUserFinder(GlobalAppSettings appSettings) : IWindowsUserFinder
{
	private readonly JsonFileStore<List<WindowsUserDetails>> _directory = new(appSettings.GetSnapshot().DataDir(), "windows-users.json");

	public WindowsUserDetails? Find(string username) =>
		_directory.Read().FirstOrDefault(a => string.Equals(a.Username, username, StringComparison.OrdinalIgnoreCase));

	public Task<WindowsUserDetails?> GetUser(string sourceName) =>
		Task.FromResult(_directory.Read().FirstOrDefault(a => string.Equals(a.SourceName, sourceName, StringComparison.OrdinalIgnoreCase)));

	public Task<IReadOnlyDictionary<ServerUser, WindowsUserDetails?>> GetWindowsUserDetailsForAsync(ImmutableList<ServerUser> users, CancellationToken cancellationToken)
	{
		var directory = _directory.Read();
		IReadOnlyDictionary<ServerUser, WindowsUserDetails?> found = users
			.Select(user => (user, details: directory.FirstOrDefault(a => string.Equals(a.SourceName, user.SourceName, StringComparison.OrdinalIgnoreCase))))
			.Where(a => a.details != null)
			.ToDictionary(a => a.user, a => a.details);
		return Task.FromResult(found);
	}

	/// <summary>
	/// A title such as "Developer #123" holds the job title and a ticket number.
	/// </summary>
	public Task<(string? jobTitle, string? ticketNumber)> GetJobTitleWithTicketNumberFrom(string? title)
	{
		var parts = (title ?? "").Split('#', 2);
		return Task.FromResult((GetBasicValueFrom(parts[0]), parts.Length > 1 ? GetBasicValueFrom(parts[1]) : null));
	}

	public string? GetBasicValueFrom(string? value) => string.IsNullOrWhiteSpace(value) ? null : value.Trim();
}
