/*
 * Exercises UserService against TestServer instances whose data directory is seeded with JSON
 * files. It covers creation and the licence limit, locking and unlocking, password resets, e-mail
 * changes, lookups by user source, allowed operations, deletion together with what refers to a
 * user, and duplicate usernames. Most tests sign in first, then resolve UserService through Users
 * and build sources with CreateUserSource. Without a trial licence in settings.json a newly
 * created user comes back archived, so tests that need active users start from TrialServerAsync.
 */
using System.Net;
using System.Net.Http.Json;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;

namespace ManicTime.Server.Tests;

public class UserServiceTests
{
	/// <summary>
	/// Windows-type user source with a fixed key whose details are made up from the username, so
	/// GetOrCreateUserAsync can create or rename a user without a real directory.
	/// </summary>
	private sealed class DirectorySource(string userKey, string username) : IUserSource
	{
		public string UserType => "Windows";
		public string UserKey => userKey;
		public string? Username => username;
		/// <summary>
		/// Ignores the timeout and cancellation and always returns details, so the display name
		/// becomes "Directory " followed by the username.
		/// </summary>
		public Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken) =>
			Task.FromResult<UserDetails?>(new UserDetails("Directory " + username, username + "@example.com"));
	}

	/// <summary>
	/// Each call resolves UserService from a newly created scope of the server's service provider.
	/// </summary>
	private static UserService Users(TestServer server) => server.Services.CreateScope().ServiceProvider.GetRequiredService<UserService>();

	/// <summary>
	/// Seeds settings.json with a trial licence inside the global client settings unless other JSON
	/// is passed, then signs in before handing the server back.
	/// </summary>
	private static async Task<TestServer> TrialServerAsync(string? settingsJson = null)
	{
		var dataDir = Directory.CreateTempSubdirectory("mts-").FullName;
		File.WriteAllText(Path.Combine(dataDir, "settings.json"), settingsJson ?? """{"clientSettings": {"global": "{\"ClientSettingsLicensingDto\":{\"license\":\"trial\"}}"}}""");
		var server = new TestServer(dataDir);
		await server.SignedInClientAsync();
		return server;
	}

	/// <summary>
	/// Creates the user locked with the secret "lock", then unlocks it with that same secret plus a
	/// password, token and cookie; the unlock returns null when the secrets differ, so both calls
	/// must use the same one.
	/// </summary>
	private static async Task<ServerUser> CreateUnlockedAsync(UserService users, string username, string password = "Pass123")
	{
		await users.CreateUserAsync(users.CreateUserSource(username, "Name", lockSecret: "lock"), CancellationToken.None);
		return await users.UnlockUserAsync(users.CreateUserSource(username, null, password, "token", "cookie", "lock"), CancellationToken.None);
	}

	[Fact]
	public async Task ANewUserPastTheLicenceLimitIsArchivedAndInvalidPartsThrow()
	{
		using var server = new TestServer();
		var users = Users(server);
		await server.SignedInClientAsync();

		// No licence is configured on this server, so even the first created user is archived.
		var archived = await users.CreateUserAsync(users.CreateUserSource("one@example.com", "One", lockSecret: "lock"), CancellationToken.None);
		Assert.True(archived!.Archived);
		// The username must be an e-mail address, and a source carrying just a username is
		// rejected as well.
		await Assert.ThrowsAsync<ArgumentException>(() => users.CreateUserAsync(users.CreateUserSource("not an e-mail", "X", lockSecret: "lock"), CancellationToken.None));
		await Assert.ThrowsAsync<ArgumentException>(() => users.CreateUserAsync(users.CreateUserSource("two@example.com"), CancellationToken.None));

		using var trial = await TrialServerAsync();
		// Under the trial licence the same creation leaves the user active.
		Assert.False((await Users(trial).CreateUserAsync(users.CreateUserSource("one@example.com", "One", lockSecret: "lock"), CancellationToken.None))!.Archived);
	}

	[Fact]
	public async Task AnUnlockedUserSignsInAndALockedOneIsRefused()
	{
		using var server = await TrialServerAsync();
		var users = Users(server);
		await users.CreateUserAsync(users.CreateUserSource("u@example.com", "U", lockSecret: "lock"), CancellationToken.None);
		var client = server.CreateClient();
		// A newly created user stays locked and cannot sign in until it is unlocked.
		Assert.Equal(HttpStatusCode.Unauthorized, (await server.LoginAsync(client, "u@example.com", "Pass123")).StatusCode);

		// A wrong lock secret makes UnlockUserAsync return null rather than throw.
		Assert.Null(await users.UnlockUserAsync(users.CreateUserSource("u@example.com", null, "Pass123", "t", "c", "wrong"), CancellationToken.None));
		var unlocked = await users.UnlockUserAsync(users.CreateUserSource("u@example.com", null, "Pass123", "t", "c", "lock"), CancellationToken.None);
		// The token is stored protected; SecretHasher.Unprotect turns it back into the plain
		// value.
		Assert.Equal("t", SecretHasher.Unprotect(unlocked.Token!));
		// Signing in with a differently cased username succeeds, so login matching ignores case.
		Assert.Equal(HttpStatusCode.OK, (await server.LoginAsync(client, "U@example.com", "Pass123")).StatusCode);

		// Locking again with a new secret blocks the password that worked a moment earlier.
		await users.LockUserAsync(users.CreateUserSource("u@example.com", lockSecret: "again"), CancellationToken.None);
		Assert.Equal(HttpStatusCode.Unauthorized, (await server.LoginAsync(client, "u@example.com", "Pass123")).StatusCode);
	}

	[Fact]
	public async Task APasswordIsResetWithTheStoredSecretOrHardAndOldResetsExpire()
	{
		using var server = await TrialServerAsync();
		var users = Users(server);
		await CreateUnlockedAsync(users, "u@example.com");
		// The cast to ManicTimeUser exposes PasswordResetDate, so the test can choose when the
		// reset was requested.
		var forget = (ManicTimeUser)users.CreateUserSource("u@example.com", passwordResetSecret: "reset");
		forget.PasswordResetDate = DateTime.UtcNow;
		Assert.NotNull((await users.ForgetPasswordAsync(forget))!.PasswordResetDate);

		var wrong = (ManicTimeUser)users.CreateUserSource("u@example.com", null, "New123", "t", "c", passwordResetSecret: "other");
		// A reset whose secret differs from the stored one yields null.
		Assert.Null(await users.ResetPasswordAsync(wrong, CancellationToken.None));
		var reset = (ManicTimeUser)users.CreateUserSource("u@example.com", null, "New123", "t", "c", passwordResetSecret: "reset");
		// A matching reset clears the stored reset secret, and the new password takes effect.
		Assert.Null((await users.ResetPasswordAsync(reset, CancellationToken.None)).PasswordResetSecret);
		Assert.Equal(HttpStatusCode.OK, (await server.LoginAsync(server.CreateClient(), "u@example.com", "New123")).StatusCode);

		// ResetPasswordHardAsync sets the password without any reset secret.
		await users.ResetPasswordHardAsync((ManicTimeUser)users.CreateUserSource("u@example.com", null, "Hard123", "t", "c"), CancellationToken.None);
		Assert.Equal(HttpStatusCode.OK, (await server.LoginAsync(server.CreateClient(), "u@example.com", "Hard123")).StatusCode);

		await CreateUnlockedAsync(users, "old@example.com");
		// Expiry trace: u's reset is dated 23 hours back and old's two days back; after
		// RemoveAllExpiredPasswordResetsAsync only old loses its secret, so the cutoff lies
		// between those two ages.
		forget.PasswordResetDate = DateTime.UtcNow.AddHours(-23);
		await users.ForgetPasswordAsync(forget);
		var old = (ManicTimeUser)users.CreateUserSource("old@example.com", passwordResetSecret: "reset");
		old.PasswordResetDate = DateTime.UtcNow.AddDays(-2);
		await users.ForgetPasswordAsync(old);
		await users.RemoveAllExpiredPasswordResetsAsync(CancellationToken.None);
		var stored = await server.Services.GetRequiredService<IUserDatabase>().GetAllUsersAsync(CancellationToken.None);
		// Reads the stored users straight from IUserDatabase and expects u to keep its secret and
		// old to lose it.
		Assert.Equal([true, false], new[] { "u@example.com", "old@example.com" }.Select(u => stored.Single(a => a.Username == u).PasswordResetSecret != null));
	}

	[Fact]
	public async Task TheEmailAndMailErrorAreChanged()
	{
		using var server = await TrialServerAsync();
		var users = Users(server);
		var user = await CreateUnlockedAsync(users, "u@example.com");
		// After the change the new address signs in and the old one is refused.
		await users.ChangeUserEmailAsync(user.UserId, "New@Example.COM", CancellationToken.None);
		Assert.Equal(HttpStatusCode.OK, (await server.LoginAsync(server.CreateClient(), "new@example.com", "Pass123")).StatusCode);
		Assert.Equal(HttpStatusCode.Unauthorized, (await server.LoginAsync(server.CreateClient(), "u@example.com", "Pass123")).StatusCode);

		// An unlocked user cannot be given a mail error, whereas the invited, still locked user
		// below records it.
		await Assert.ThrowsAsync<InvalidOperationException>(() => users.SetMailErrorAsync(user.UserId, "bounced", CancellationToken.None));
		var invited = await users.CreateUserAsync(users.CreateUserSource("i@example.com", "I", lockSecret: "lock"), CancellationToken.None);
		await users.SetMailErrorAsync(invited!.UserId, "bounced", CancellationToken.None);
		Assert.Equal("bounced", (await users.GetAsync(users.CreateUserSource("i@example.com")))!.MailError);
	}

	[Fact]
	public async Task UsersFromASourceAreFoundCreatedOrRenamed()
	{
		using var server = new TestServer();
		var users = Users(server);
		await server.SignedInClientAsync();

		// An e-mail source for an unknown user is not created here; it throws
		// UserNotFoundException.
		await Assert.ThrowsAsync<UserNotFoundException>(() => users.GetOrCreateUserAsync(users.CreateUserSource("nobody@example.com")));
		// A directory source is created from its details; with no licence configured it comes back
		// archived and Existing is false.
		var created = await users.GetOrCreateUserAsync(new DirectorySource("s-1", "jane"));
		Assert.Equal(("Directory jane", true, false), (created.ServerUser.Name, created.ServerUser.Archived, created.Existing));

		// The same user key with a new username renames the stored user, and the administrator in
		// the same batch is found unchanged.
		var renamed = await users.GetOrCreateUsersAsync([new DirectorySource("s-1", "jane.doe"), users.CreateUserSource(TestServer.AdminUsername)]);
		Assert.Equal(["jane.doe", TestServer.AdminUsername], renamed.Select(a => a.Username));
		// An empty username still finds the user, so directory users are matched on their key.
		Assert.Equal(created.ServerUser.UserId, (await users.GetAsync(new DirectorySource("s-1", "")))!.UserId);
	}

	[Fact]
	public async Task OperationsFollowWhoAsksTheAuthenticationTypeAndTheLicenceLimit()
	{
		using var server = new TestServer();
		var users = Users(server);
		await server.SignedInClientAsync();
		var admin = (await users.GetAsync(users.CreateUserSource(TestServer.AdminUsername)))!;
		var archived = (await users.CreateUserAsync(users.CreateUserSource("a@example.com", "A", lockSecret: "l"), CancellationToken.None))!;

		// Operations are worked out per target user for the asking user: the administrator looking
		// at itself gets no Delete, and the archived user can be deleted but gets no Unarchive on
		// this unlicensed server.
		var operations = await users.GetUsersOperationsAsync([admin, archived], admin.UserId, CancellationToken.None);
		// Order() sorts the returned operations so the comparison does not depend on their order.
		Assert.Equal([ServerUserOperation.Edit, ServerUserOperation.ResetPassword], operations[admin.UserId].Order());
		Assert.Equal([ServerUserOperation.Edit, ServerUserOperation.ResetPassword, ServerUserOperation.Delete], operations[archived.UserId].Order());
		Assert.False(await users.IsAuthorizedToAsync(admin.UserId, admin, ServerUserOperation.Delete, CancellationToken.None));

		// With Windows authentication and a trial licence the archived user gets Unarchive but no
		// ResetPassword.
		using var windows = await TrialServerAsync("""{"authenticationType": "Windows", "clientSettings": {"global": "{\"ClientSettingsLicensingDto\":{\"license\":\"trial\"}}"}}""");
		var windowsUsers = Users(windows);
		// Under the trial licence the new user is active, so Archive() supplies the archived user
		// whose operations are checked.
		var archivedInTrial = (await windowsUsers.CreateUserAsync(windowsUsers.CreateUserSource("a@example.com", "A", lockSecret: "l"), CancellationToken.None))!.Archive();
		Assert.Equal([ServerUserOperation.Edit, ServerUserOperation.Unarchive, ServerUserOperation.Delete],
			(await windowsUsers.GetUsersOperationsAsync([archivedInTrial], admin.UserId, CancellationToken.None))[archivedInTrial.UserId].Order());
	}

	[Fact]
	public async Task UsersAreDeactivatedDeletedAndRemovedWithWhatRefersToThem()
	{
		// Seeds data for user ids 2 and 3, which the two users created below are expected to
		// receive after the administrator: custom work time, owned timelines, a leave for 2 plus
		// one for 1, and one team holding both.
		var dataDir = Directory.CreateTempSubdirectory("mts-").FullName;
		File.WriteAllText(Path.Combine(dataDir, "settings.json"), """{"clientSettings": {"global": "{\"ClientSettingsLicensingDto\":{\"license\":\"trial\"}}"}, "workTime": {"customWorkTime": [{"userId": 2, "hours": 6}, {"userId": 3, "hours": 7}]}}""");
		File.WriteAllText(Path.Combine(dataDir, "timelines.json"), """[{"timelineKey": "Userbase-2", "ownerId": 2}, {"timelineKey": "Userbase-3", "ownerId": 3}]""");
		File.WriteAllText(Path.Combine(dataDir, "leaves.json"), """[{"userId": 2, "leaveTypeId": 1, "from": "2026-12-03", "to": "2026-12-05"}, {"userId": 1, "leaveTypeId": 1, "from": "2026-12-03", "to": "2026-12-03"}]""");
		File.WriteAllText(Path.Combine(dataDir, "teams.json"), """[{"teamId": 1, "name": "T", "members": [{"userId": 2}, {"userId": 3}]}]""");
		using var server = new TestServer(dataDir);
		await server.SignedInClientAsync();
		var users = Users(server);
		var two = await CreateUnlockedAsync(users, "two@example.com");
		var three = await CreateUnlockedAsync(users, "three@example.com");

		// Deactivation returns the user with IsEnabled false and blocks sign-in without deleting
		// anything.
		Assert.False((await users.DeactivateUserAsync(two, CancellationToken.None))!.IsEnabled);
		Assert.Equal(HttpStatusCode.Unauthorized, (await server.LoginAsync(server.CreateClient(), "two@example.com", "Pass123")).StatusCode);

		// Delete removes user 2's sign-in, owned timeline and custom work time entry, while user
		// 3's entry with 7 hours stays.
		await users.Delete(two.UserId);
		Assert.Equal(HttpStatusCode.Unauthorized, (await server.LoginAsync(server.CreateClient(), "two@example.com", "Pass123")).StatusCode);
		Assert.Equal(["Userbase-3"], (await server.Services.GetRequiredService<ITimelineService>().GetTimelinesAsync(CancellationToken.None)).Select(a => a.TimelineKey.Key));
		// These text checks rely on the key and value spacing used when the settings file is
		// written.
		Assert.DoesNotContain("\"userId\": 2", File.ReadAllText(Path.Combine(dataDir, "settings.json")));
		Assert.Contains("\"hours\": 7", File.ReadAllText(Path.Combine(dataDir, "settings.json")));

		await users.DeleteAsync(three.UserId, CancellationToken.None);
		Assert.Null(await users.GetAsync(users.CreateUserSource("three@example.com")));
		// After both deletions the team lists only member 2.
		Assert.Equal([2], (await server.Services.GetRequiredService<TeamDatabase>().GetTeamsAsync(CancellationToken.None)).Single().Members.Select(a => a.UserId));

		// The timelines file is rewritten with a timeline for the deleted user 2, which
		// RemoveAllDeletedUserReferencesAsync then removes along with user 2's leave, leaving only
		// user 1's leave.
		File.WriteAllText(Path.Combine(dataDir, "timelines.json"), """[{"timelineKey": "Userbase-2", "ownerId": 2}]""");
		await users.RemoveAllDeletedUserReferencesAsync(CancellationToken.None);
		Assert.Empty(await server.Services.GetRequiredService<ITimelineService>().GetTimelinesAsync(CancellationToken.None));
		Assert.Equal([1], (await server.Services.GetRequiredService<LeaveService>().GetLeavesAsync(CancellationToken.None)).Select(a => a.UserId));

		// SetPrimaryTeamAsync returns the updated user 1 carrying the team id that was passed.
		Assert.Equal(5, (await users.SetPrimaryTeamAsync(1, 5, CancellationToken.None)).PrimaryTeamId);
	}

	[Fact]
	public async Task DuplicateUsernamesAreRenamedAndDirectoryDetailsApplied()
	{
		// Seeds five Windows users, three of whom share a username apart from case, and a
		// directory listing with entries only for keys k2 and k5.
		var dataDir = Directory.CreateTempSubdirectory("mts-").FullName;
		File.WriteAllText(Path.Combine(dataDir, "settings.json"), """{"authenticationType": "Windows"}""");
		File.WriteAllText(Path.Combine(dataDir, "users.json"), """
			[{"userId": 1, "userType": "Windows", "userKey": "k1", "username": "jane", "sourceName": "D\\jane", "roles": ["Administrators"]},
			 {"userId": 2, "userType": "Windows", "userKey": "k2", "username": "Jane", "sourceName": "D\\jane"},
			 {"userId": 3, "userType": "Windows", "userKey": "k3", "username": "JANE", "sourceName": "D\\jane3"},
			 {"userId": 4, "userType": "Windows", "userKey": "k4", "username": "bob", "sourceName": "D\\bob", "roles": ["Administrators"]},
			 {"userId": 5, "userType": "Windows", "userKey": "k5", "username": "ann", "sourceName": "D\\ann"}]
			""");
		File.WriteAllText(Path.Combine(dataDir, "windows-users.json"), """
			[{"sourceName": "D\\jane", "username": "jane", "userKey": "k2", "displayName": "Jane Doe", "email": "jane@d.com", "isEnabled": true, "administratorRight": "true", "title": "Developer #12", "company": " Acme "},
			 {"sourceName": "D\\ann", "username": "ann", "userKey": "k5", "displayName": "Ann Lee", "isEnabled": true, "administratorRight": "false", "title": "Tester"}]
			""");
		using var server = new TestServer(dataDir);
		var users = Users(server);
		var database = server.Services.GetRequiredService<IUserDatabase>();

		// User 2, whose key k2 the directory lists, keeps Jane; the other clashing names get
		// suffixes in id order, jane_old and then JANE_old1, while bob and ann are left alone.
		await users.RenameDuplicateUsernames(CancellationToken.None);
		Assert.Equal(["jane_old", "Jane", "JANE_old1", "bob", "ann"], (await database.GetAllUsersAsync(CancellationToken.None)).OrderBy(a => a.UserId).Select(a => a.Username));

		// User 3 is left out of the update.
		await users.UpdateUserDetailsFromActiveDirectoryAsync((await database.GetAllUsersAsync(CancellationToken.None)).Where(a => a.UserId != 3), CancellationToken.None);
		var updated = (await database.GetAllUsersAsync(CancellationToken.None)).OrderBy(a => a.UserId).ToArray();
		// User 2 takes the directory display name, the job title without its '#' part and the
		// company with surrounding spaces trimmed, and gains Administrators from its administrator
		// right.
		Assert.Equal(("Jane Doe", "Developer", "Acme"), (updated[1].Name, updated[1].JobTitle, updated[1].Company));
		Assert.Contains("Administrators", updated[1].Roles);
		// Ann gets her name and title but no roles, since her administrator right is false.
		Assert.Equal(("Ann Lee", "Tester", 0), (updated[4].Name, updated[4].JobTitle, updated[4].Roles.Length));
		// Bob had Administrators but has no directory entry, and ends up with no roles.
		Assert.Empty(updated[3].Roles);

		// RenameDuplicateUsernamesAsync is a separate method; afterwards both users sharing that
		// source name read jane.
		await users.RenameDuplicateUsernamesAsync(CancellationToken.None);
		Assert.Equal(["jane", "jane"], (await database.GetAllUsersAsync(CancellationToken.None)).Where(a => a.SourceName == "D\\jane").Select(a => a.Username));
	}
}
