/*
 * Manages server users: deleting them, refreshing their details and administrator rights from the
 * Windows directory, and resetting usernames of users who share a source name. Deletion clears
 * team-member assignments before removing the user record. The directory refresh grants every
 * administrator role to users flagged as administrators, strips those roles from users the lookup
 * did not return, and then saves updated profile fields for each user that has details. The
 * username reset finds users sharing a source name and writes the directory's username onto each
 * of them.
 */
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.Notifications;
using Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;
using Oblatix.ManicTime.Server.Screenshots;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.AsyncHelpers;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.ProductivityAndCategories.Settings;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;
using System.Collections.Immutable;
using System.Globalization;
using System.Runtime.Versioning;

namespace Oblatix.ManicTime.Server.Users;

public partial class UserService : IUserService
{
	private readonly IUserDatabase _userDatabase;
	private readonly ServerRoleDatabase _serverRoleDatabase;
	private readonly TeamDatabase _teamDatabase;
	private readonly LeaveService _leaveService;
	private readonly LeaveTypeDatabase _leaveTypeDatabase;
	private readonly IWindowsUserFinder _windowsUserFinder;
	private readonly ITimelineService _timelineService;
	private readonly PasswordHasher _passwordHasher;
	private readonly ScreenshotsDiagnosticsService _screenshotsDiagnosticsService;
	private readonly GlobalAppSettings _globalAppSettings;
	private readonly ILogger<UserService> _logger;
	private readonly TokenGenerator _tokenGenerator;
	private readonly IUserContextScopeFactory _userContextScopeFactory;
	private readonly IMultitenancySettings _multitenancySettings;
	private readonly NotificationService _notificationService;
	private readonly TagCombinationListDatabase _tagCombinationListDatabase;
	private readonly AnnualLeaveDatabase _annualLeaveDatabase;
	private readonly AssignmentUpdaterFactory _assignmentUpdaterFactory;
	private readonly TimeProvider _timeProvider;
	private readonly LicenseStatusProvider _licenseReader;
	public bool CanEditUsers => true;

	public UserService(
		IUserDatabase userDatabase,
		ServerRoleDatabase serverRoleDatabase,
		TeamDatabase teamDatabase,
		LeaveService leaveService,
		LeaveTypeDatabase leaveTypeDatabase,
		IWindowsUserFinder windowsUserFinder,
		ITimelineService timelineService,
		PasswordHasher passwordHasher,
		ScreenshotsDiagnosticsService screenshotsDiagnosticsService,
		GlobalAppSettings globalAppSettings,
		ILogger<UserService> logger,
		TokenGenerator tokenGenerator,
		IUserContextScopeFactory userContextScopeFactory,
		IMultitenancySettings multitenancySettings,
		NotificationService notificationService,
		IServiceProvider serviceProvider,
		TagCombinationListDatabase tagCombinationListDatabase,
		AnnualLeaveDatabase annualLeaveDatabase,
		AssignmentUpdaterFactory assignmentUpdaterFactory,
		TimeProvider timeProvider)
	{
		_userDatabase = userDatabase;
		_teamDatabase = teamDatabase;
		_serverRoleDatabase = serverRoleDatabase;
		_timelineService = timelineService;
		_passwordHasher = passwordHasher;
		_multitenancySettings = multitenancySettings;
		_tokenGenerator = tokenGenerator;
		_leaveService = leaveService;
		_tagCombinationListDatabase = tagCombinationListDatabase;
		_globalAppSettings = globalAppSettings;
		_screenshotsDiagnosticsService = screenshotsDiagnosticsService;
		_notificationService = notificationService;
		_assignmentUpdaterFactory = assignmentUpdaterFactory;
		_annualLeaveDatabase = annualLeaveDatabase;
		_leaveTypeDatabase = leaveTypeDatabase;
		_logger = logger;
		_userContextScopeFactory = userContextScopeFactory;
		_windowsUserFinder = windowsUserFinder;
		// Resolved from the service provider while the constructor runs; GetRequiredService throws
		// if LicenseStatusProvider is not registered, so construction fails rather than yielding a
		// service without it.
		_licenseReader = serviceProvider.GetRequiredService<LicenseStatusProvider>();
		_timeProvider = timeProvider;
	}

	public async Task DeleteAsync(int userId, CancellationToken cancellationToken)
	{
		var user = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserIds(userId), cancellationToken);

		// Remove assignments used by the user.
		await _assignmentUpdaterFactory.GetAssignmentUpdater<TeamMember>()!.DeleteForObjectsAsync(new[] { userId }, cancellationToken);

		// Runs after the assignment cleanup, so the user's team-member assignments are already
		// gone when the user record is deleted.
		await _userDatabase.DeleteAsync(userId, cancellationToken);
	}

	private readonly AsyncLockWithKey _getOrCreateUserLock = new AsyncLockWithKey(true);

	/// <summary>
	/// Saves only when the user holds at least one administrator role, so users without one cause
	/// no write; the saved copy keeps all other roles. The save uses CancellationToken.None and
	/// cannot be cancelled.
	/// </summary>
	private async Task RemoveAdministratorRole(ServerUser user)
	{
		var adminRoles = await _serverRoleDatabase.GetAdministratorsRolesAsync(CancellationToken.None).ConfigureAwait(false);
		if (user.Roles.Intersect(adminRoles).Any())
			await _userDatabase.SaveAsync(user with { Roles = user.Roles.Except(adminRoles).ToArray() }, CancellationToken.None).ConfigureAwait(false);
	}

	[SupportedOSPlatform("windows")]
	public async Task UpdateUserDetailsFromActiveDirectoryAsync(IEnumerable<ServerUser> users, CancellationToken cancellationToken)
	{
		// Returns a map from user to directory details. A user missing from the keys counts as not
		// found, while a user present with a null value is skipped everywhere below, neither
		// granted nor stripped of administrator roles.
		var usersToDetails = await _windowsUserFinder.GetWindowsUserDetailsForAsync(users.ToImmutableList(), cancellationToken);
		var notFoundUsers = users.Except(usersToDetails.Keys).ToList();

		var detailsToAdminRoles = await usersToDetails.Values.ToImmutableListAsync(cancellationToken);
		var adminRoles = await _serverRoleDatabase.GetAdministratorsRolesAsync(cancellationToken);
		// The flag is compared to "true" ignoring case, so "TRUE" or "True" qualify and "yes" or
		// "1" do not. Each qualifying entry becomes a request that adds all administrator roles by
		// source name, and it runs inside a system-user context scope.
		await detailsToAdminRoles
			.Where(x => x is not null)
			.Where(x => !string.IsNullOrEmpty(x.AdministratorRight) && x.AdministratorRight.ToLower(CultureInfo.CurrentCulture).Equals("true", StringComparison.InvariantCultureIgnoreCase))
			.Select(x => new AddServerUserRolesByIdRequest(SourceName: x.SourceName, adminRoles)) // we can select Source Name from the first result because we search per SourceName
			.SelectAsync(x => _userContextScopeFactory.CreateForSystemUserAsync(u => _userDatabase.AddRolesToUsersAsync(x, u, cancellationToken)));

		// Users not returned by the directory lose any administrator roles, which removes rights
		// for accounts that have gone out of the directory.
		await notFoundUsers.SelectAsync(x => RemoveAdministratorRole(x));
		foreach (var windowsUser in usersToDetails)
		{
			if (windowsUser.Value == null)
				continue;

			// An IANA id takes priority and an unknown id gives null; otherwise the Windows
			// display name must match a system zone exactly, ignoring case; with neither, the zone
			// stays null.
			TimeZoneInfo? timeZone = null;
			if (!string.IsNullOrEmpty(windowsUser.Value.TimeZoneIanaId))
			{
				timeZone = TimeZoneInfo.TryFindSystemTimeZoneById(windowsUser.Value.TimeZoneIanaId, out var ianaTimeZone) ? ianaTimeZone : null;
			}
			else if (!string.IsNullOrEmpty(windowsUser.Value.TimeZone))
			{
				// Parsing the TimeZone string (e.g. "(UTC-08:00) Pacific Time (US & Canada)") into a proper TimeZoneInfo instance.
				timeZone = TimeZoneInfo.GetSystemTimeZones().FirstOrDefault(z => z.DisplayName.Equals(windowsUser.Value.TimeZone, StringComparison.OrdinalIgnoreCase));
			}

			// Only the jobTitle element of the returned value is used.
			var job = await _windowsUserFinder.GetJobTitleWithTicketNumberFrom(windowsUser.Value.Title);
			var company = _windowsUserFinder.GetBasicValueFrom(windowsUser.Value.Company);
			var department = _windowsUserFinder.GetBasicValueFrom(windowsUser.Value.Department);

			// Username, date of employment and annual leave quota are passed as null, while the
			// other fields come from the directory entry.
			var updater = windowsUser.Key.With(
				username: null,
				displayName: windowsUser.Value.DisplayName,
				email: windowsUser.Value.Email,
				timeZone: timeZone,
				isEnabled: windowsUser.Value.IsEnabled,
				jobTitle: job.jobTitle,
				company: company,
				department: department,
				dateOfEmployment: null,
				annualLeaveQuota: null);

			// Users are saved one at a time in map order, and a failed save stops the remaining
			// updates.
			await _userDatabase.SaveAsync(updater, cancellationToken);
		}
	}

	[SupportedOSPlatform("windows")]
	public async Task RenameDuplicateUsernamesAsync(CancellationToken cancellationToken)
	{
		var users = await _userDatabase.GetAllUsersAsync(cancellationToken);
		// Only groups with more than one member are kept. For example, three users with source
		// name A and one with B yield just the three A users, ordered by username and then by id.
		var duplicates = users.GroupBy(c => c.SourceName)
			.Where(g => g.Count() > 1)
			.SelectMany(c => c)
			.OrderBy(c => c.Username).ThenBy(c => c.UserId);

		foreach (var duplicate in duplicates)
		{
			// Users the directory cannot resolve keep their current username.
			var user = await _windowsUserFinder.GetUser(duplicate.SourceName!);
			if (user == null) continue;

			// Only the username is changed; the other fields stay as they were.
			var updater = duplicate.With(username: user.Username);

			await _userDatabase.SaveAsync(updater, cancellationToken);
		}
	}
}
