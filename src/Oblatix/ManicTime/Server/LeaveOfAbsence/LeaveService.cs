using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

/// <summary>
/// A leave of a user, from and to both included.
/// </summary>
public record Leave(int UserId, int LeaveTypeId, DateOnly From, DateOnly To);

/// <summary>
/// The users' leaves: DataDir/leaves.json, an array of <see cref="Leave"/>.
/// </summary>
public class LeaveService(GlobalAppSettings appSettings)
{
	private readonly JsonFileStore<List<Leave>> _store = new(appSettings.GetSnapshot().DataDir(), "leaves.json");

	public Task<Leave[]> GetLeavesAsync(CancellationToken cancellationToken) => Task.FromResult(_store.Read().ToArray());
}
