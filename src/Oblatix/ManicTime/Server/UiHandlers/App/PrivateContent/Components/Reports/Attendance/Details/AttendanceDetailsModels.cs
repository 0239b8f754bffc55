using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.Reporting.ReportQueries.GroupWork;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance.Details;

public record AttendanceDetailsReportHeaderModel(DateOnly From, DateOnly To, string[] Users)
{
	public static AttendanceDetailsReportHeaderModel CreateFromModel(AttendanceDetailsHeader header) => new(header.From, header.To, header.Users);
}

public record AttendanceLeaveTypeModel(int LeaveTypeId, string Name, string? Color)
{
	public static AttendanceLeaveTypeModel CreateFromModel(LeaveType type) => new(type.LeaveTypeId, type.Name, type.Color);
}

/// <summary>
/// LeaveType is null for days without a leave.
/// </summary>
public record AttendanceDetailsItemModel(int UserId, string User, DateOnly Day, DateOnly Group, string Status, AttendanceLeaveTypeModel? LeaveType)
{
	/// <summary>
	/// An item without a leave type gives a null LeaveType rather than an empty model.
	/// </summary>
	public static AttendanceDetailsItemModel CreateFromModel(AttendanceDetailsItem item) =>
		new(item.UserId, item.User, item.Day, item.Group, item.Status, item.LeaveType == null ? null : AttendanceLeaveTypeModel.CreateFromModel(item.LeaveType));
}

public record AttendanceLeaveTypeTotalWorkDaysModel(AttendanceLeaveTypeModel Type, int TotalWorkDays);

/// <summary>
/// Quota and Remaining may hold fractions of a day, while Used is a whole number.
/// </summary>
public record AttendanceYearAnnualLeaveRemainingModel(int Year, decimal Quota, int Used, decimal Remaining)
{
	public static AttendanceYearAnnualLeaveRemainingModel CreateFromModel(AttendanceAnnualLeaveRemaining remaining) =>
		new(remaining.Year, remaining.Quota, remaining.Used, remaining.Remaining);
}
