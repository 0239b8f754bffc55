using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.Users;

/// <summary>
/// By default archived users are included, users marked deleted are left out, and there is no id or
/// key filter; All keeps these defaults.
/// </summary>
public record UserDatabaseQuery
{
	public static readonly UserDatabaseQuery All = new();

	public bool IncludeArchived { get; init; } = true;

	public bool IncludeMarkedAsDeleted { get; init; }

	/// <summary>
	/// Null matches any id; an empty array matches none.
	/// </summary>
	public int[]? UserIds { get; init; }

	/// <summary>
	/// The type must match exactly; the key is compared ignoring case.
	/// </summary>
	public (string UserType, string UserKey)? UserTypeAndKey { get; init; }

	public UserDatabaseQuery WithUserIds(params int[] userIds) => this with { UserIds = userIds };

	public UserDatabaseQuery WithUserTypeAndKey(string userType, string userKey) => this with { UserTypeAndKey = (userType, userKey) };

	public bool Matches(ServerUser user) =>
		(IncludeArchived || !user.Archived)
		&& (IncludeMarkedAsDeleted || !user.Deleted)
		&& (UserIds == null || UserIds.Contains(user.UserId))
		&& (UserTypeAndKey == null || (user.UserType == UserTypeAndKey.Value.UserType && string.Equals(user.UserKey, UserTypeAndKey.Value.UserKey, StringComparison.OrdinalIgnoreCase)));
}

public interface IUserDatabase
{
	Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken);

	Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken);

	Task<ServerUser> SaveAsync(ServerUserUpdater updater, CancellationToken cancellationToken);

	Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken);

	Task DeleteAsync(int userId, CancellationToken cancellationToken);

	Task AddRolesToUsersAsync(AddServerUserRolesByIdRequest request, UserContext userContext, CancellationToken cancellationToken);
}

/// <summary>
/// The user store: DataDir/users.json, an array of <see cref="ServerUser"/>.
/// </summary>
public class UserDatabase(GlobalAppSettings appSettings) : IUserDatabase
{
	private readonly JsonFileStore<List<ServerUser>> _store = new(appSettings.GetSnapshot().DataDir(), "users.json");

	public Task<ServerUser[]> GetAsync(UserDatabaseQuery query, CancellationToken cancellationToken) =>
		Task.FromResult(_store.Read().Where(query.Matches).ToArray());

	/// <summary>
	/// Adds the user (a new id when it has none) or replaces the stored one with the same id.
	/// </summary>
	public Task<ServerUser> SaveAsync(ServerUser user, CancellationToken cancellationToken) =>
		_store.UpdateAsync(users =>
		{
			// A new id is one above the highest stored: ids 1 and 4 give 5, and an empty store
			// gives 1. DeleteAsync removes records, so deleting the highest user frees its id for
			// the next new one.
			if (user.UserId <= 0)
				user = user with { UserId = users.Select(a => a.UserId).DefaultIfEmpty().Max() + 1 };
			// Remove then add replaces the user with the same id, which moves to the end of the
			// list.
			users.RemoveAll(a => a.UserId == user.UserId);
			users.Add(user);
			return user;
		}, cancellationToken);

	/// <summary>
	/// Changes the values the updater names on the stored user and keeps the rest.
	/// </summary>
	public Task<ServerUser> SaveAsync(ServerUserUpdater updater, CancellationToken cancellationToken) =>
		_store.UpdateAsync(users =>
		{
			// An unknown id gives -1, and the indexer then throws ArgumentOutOfRangeException.
			var index = users.FindIndex(a => a.UserId == updater.UserId);
			return users[index] = updater.Apply(users[index]);
		}, cancellationToken);

	public Task<ServerUser[]> GetAllUsersAsync(CancellationToken cancellationToken) => Task.FromResult(_store.Read().ToArray());

	/// <summary>
	/// Removes the user's record.
	/// </summary>
	public Task DeleteAsync(int userId, CancellationToken cancellationToken) =>
		_store.UpdateAsync(users => users.RemoveAll(a => a.UserId == userId), cancellationToken);

	/// <summary>
	/// Adds the roles to the users of the request's directory name.
	/// </summary>
	public Task AddRolesToUsersAsync(AddServerUserRolesByIdRequest request, UserContext userContext, CancellationToken cancellationToken) =>
		_store.UpdateAsync(users =>
		{
			for (var i = 0; i < users.Count; i++)
			{
				// Users without a directory name never match, so a null SourceName changes nobody;
				// the name is compared case-sensitively. Union keeps the roles already held and
				// adds none twice.
				if (users[i].SourceName != null && users[i].SourceName == request.SourceName)
					users[i] = users[i] with { Roles = users[i].Roles.Union(request.RoleIds).ToArray() };
			}
			return users;
		}, cancellationToken);
}
