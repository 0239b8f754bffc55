using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Server.LeaveOfAbsence;

/// <summary>
/// A kind of leave; the annual leave counts against the users' annual leave quota.
/// </summary>
public record LeaveType(int LeaveTypeId, string Name, string? Color, bool IsAnnualLeave);

/// <summary>
/// The leave types: DataDir/leave-types.json, an array of <see cref="LeaveType"/>.
/// </summary>
public class LeaveTypeDatabase(GlobalAppSettings appSettings)
{
	private readonly JsonFileStore<List<LeaveType>> _store = new(appSettings.GetSnapshot().DataDir(), "leave-types.json");

	public Task<LeaveType[]> GetLeaveTypesAsync(CancellationToken cancellationToken) => Task.FromResult(_store.Read().ToArray());
}
