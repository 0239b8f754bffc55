using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

/// <summary>
/// A leave of a user, from and to both included.
/// </summary>
public record Leave(int UserId, int LeaveTypeId, DateOnly From, DateOnly To);

/// <summary>
/// The users' leaves: DataDir/leaves.json, an array of <see cref="Leave"/>.
/// </summary>
public class LeaveService(GlobalAppSettings appSettings, IUserDatabase userDatabase)
{
	private readonly JsonFileStore<List<Leave>> _store = new(appSettings.GetSnapshot().DataDir(), "leaves.json");

	public Task<Leave[]> GetLeavesAsync(CancellationToken cancellationToken) => Task.FromResult(_store.Read().ToArray());

	/// <summary>
	/// Removes the leaves of the users marked deleted.
	/// </summary>
	public async Task RemoveReferencesToDeletedUsersAsync(CancellationToken cancellationToken)
	{
		var deletedUserIds = (await userDatabase.GetAsync(UserDatabaseQuery.All with { IncludeMarkedAsDeleted = true }, cancellationToken).ConfigureAwait(false))
			.Where(a => a.Deleted).Select(a => a.UserId).ToHashSet();
		await _store.UpdateAsync(leaves => leaves.RemoveAll(a => deletedUserIds.Contains(a.UserId)), cancellationToken).ConfigureAwait(false);
	}
}
