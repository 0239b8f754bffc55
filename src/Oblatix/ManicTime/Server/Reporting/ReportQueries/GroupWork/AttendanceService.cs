/*
 * Builds the attendance report. Each chosen user gets one item for each day in the range whose
 * weekday was asked for, with a status taken from leaves, work-free days, weekends and active
 * computer-usage time. A legend then counts the statuses and each leave type's work days. For a
 * single user with a quota, it also shows the annual leave left in the current year. All of this
 * comes back as one entry for the whole from–to period.
 */
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.TeamReports;
using Oblatix.ManicTime.Server.Settings;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Intervals;
using Oblatix.ManicTime.Shared.Reporting.ReportQueries;

namespace Oblatix.ManicTime.Server.Reporting.ReportQueries.GroupWork;

/// <summary>
/// Users holds the names of the reported users, in their order.
/// </summary>
public record AttendanceDetailsHeader(DateOnly From, DateOnly To, string[] Users);

/// <summary>
/// A day of a user: its status ("Leave", "WorkFree", "Weekend", "Active" or "Absent"), the leave type on a leave,
/// and the first day of the group (day, week or month) it belongs to.
/// </summary>
public record AttendanceDetailsItem(int UserId, string User, DateOnly Day, DateOnly Group, string Status, LeaveType? LeaveType);

public record AttendanceLeaveTypeTotalWorkDays(LeaveType Type, int TotalWorkDays);

/// <summary>
/// Remaining goes negative when more work days were used than the quota allows.
/// </summary>
public record AttendanceAnnualLeaveRemaining(int Year, decimal Quota, int Used, decimal Remaining);

/// <summary>
/// The counts are taken after the attendance filter, so they match the returned items only.
/// </summary>
public record AttendanceLegend(
	AttendanceLeaveTypeTotalWorkDays[]? Types,
	int ActiveDaysCount,
	int AbsentDaysCount,
	int WeekendsCount,
	int WorkFreeDaysCount,
	AttendanceAnnualLeaveRemaining? AnnualLeaveRemaining);

public record AttendanceDetails(AttendanceDetailsHeader Header, AttendanceDetailsItem[] Items, AttendanceLegend Legend);

/// <summary>
/// The users' days: on leave when a leave covers the day, else work-free or weekend as the work-time settings say,
/// else active when their computer usage has active time in it (within the hours asked), else absent.
/// </summary>
public class AttendanceService(
	GlobalAppSettings appSettings,
	TeamReportUsers teamReportUsers,
	LeaveService leaveService,
	LeaveTypeDatabase leaveTypeDatabase)
{
	/// <summary>
	/// Always returns a single entry, keyed by from–to.
	/// </summary>
	public async Task<KeyValuePair<Interval<DateOnly>, AttendanceDetails>[]> GetAttendanceAndLeaveDetailsAsync(
		DateOnly from, DateOnly to, int? teamId, string[] userIds, GroupByUnit groupBy, DayOfWeek[] daysOfWeek, int[] hoursOfDay,
		string? attendanceFilter, bool singleUserDetails, DateOnly today, bool includeArchivedUsers, int currentUserId, CancellationToken cancellationToken)
	{
		// With singleUserDetails, only the current user is reported and teamId and userIds are
		// ignored. Each id is parsed with int.Parse, so a non-numeric id throws FormatException.
		var ids = singleUserDetails ? [currentUserId] : (userIds ?? []).Select(int.Parse).ToArray();
		var users = await teamReportUsers.GetUsersAsync(singleUserDetails ? null : teamId, ids, cancellationToken, includeArchivedUsers).ConfigureAwait(false);
		// Only active ComputerUsage activities are kept, each paired with its owner's id.
		var activities = (await teamReportUsers.GetTimelinesAsync(users, "ManicTime/ComputerUsage", cancellationToken).ConfigureAwait(false))
			.SelectMany(a => a.Activities.Where(b => b.IsActive == true).Select(b => (a.OwnerId, Activity: b)))
			.ToArray();
		var leaves = await leaveService.GetLeavesAsync(cancellationToken).ConfigureAwait(false);
		var leaveTypes = (await leaveTypeDatabase.GetLeaveTypesAsync(cancellationToken).ConfigureAwait(false)).ToDictionary(a => a.LeaveTypeId);
		var snapshot = appSettings.GetSnapshot();
		var weekendDays = snapshot.GetWeekendDays();
		var workFreeDays = snapshot.GetWorkFreeDays();

		bool IsWorkDay(DateOnly day) => !weekendDays.Contains(day.DayOfWeek) && !workFreeDays.Contains(day);
		// Where leaves overlap, the first in the store wins.
		Leave? LeaveOn(int userId, DateOnly day) => leaves.FirstOrDefault(a => a.UserId == userId && a.From <= day && day <= a.To);
		// An hour h counts when an activity overlaps h:00 up to h+1:00 on that day. An activity
		// from 8:50 to 9:10 is active for hour 9 but not for hour 10. An empty hoursOfDay never
		// makes a day active.
		bool IsActive(int userId, DateOnly day) => activities.Any(a => a.OwnerId == userId && hoursOfDay.Any(hour =>
			a.Activity.StartTime < day.ToDateTime(new TimeOnly(hour, 0)).AddHours(1) && a.Activity.EndTime > day.ToDateTime(new TimeOnly(hour, 0))));
		// ((int)DayOfWeek + 6) % 7 is the number of days since Monday: Wednesday (3) goes back 2
		// days, and Sunday (0) goes back 6.
		DateOnly GroupOf(DateOnly day) => groupBy switch
		{
			GroupByUnit.Week => day.AddDays(-(((int)day.DayOfWeek + 6) % 7)),
			GroupByUnit.Month => new DateOnly(day.Year, day.Month, 1),
			_ => day
		};

		// from and to are both included. If from is after to, the count is negative and
		// Enumerable.Range throws.
		var days = Enumerable.Range(0, to.DayNumber - from.DayNumber + 1).Select(a => from.AddDays(a)).Where(a => daysOfWeek.Contains(a.DayOfWeek)).ToArray();
		var items = users
			.SelectMany(user => days.Select(day =>
			{
				var leave = LeaveOn(user.UserId, day);
				// The checks run in a fixed order, so a leave on a weekend shows as "Leave" and a
				// work-free weekend day shows as "WorkFree".
				var status = leave != null ? "Leave"
					: workFreeDays.Contains(day) ? "WorkFree"
					: weekendDays.Contains(day.DayOfWeek) ? "Weekend"
					: IsActive(user.UserId, day) ? "Active"
					: "Absent";
				// A leave whose type id is unknown keeps the "Leave" status but has a null
				// LeaveType.
				return new AttendanceDetailsItem(user.UserId, user.Name, day, GroupOf(day), status, leave == null ? null : leaveTypes.GetValueOrDefault(leave.LeaveTypeId));
			}))
			.Where(a => string.IsNullOrEmpty(attendanceFilter) || a.Status.Equals(attendanceFilter, StringComparison.OrdinalIgnoreCase))
			.ToArray();

		var annualLeaveType = leaveTypes.Values.FirstOrDefault(a => a.IsAnnualLeave);
		// Shown only when exactly one user is reported, that user has a quota and an annual leave
		// type exists. It uses today's year and all of the user's annual leaves, not just those in
		// the range.
		var annualLeaveRemaining = users.Length != 1 || users[0].AnnualLeaveQuota == null || annualLeaveType == null
			? null
			: AnnualLeaveRemaining(users[0].AnnualLeaveQuota!.Value, today.Year, leaves.Where(a => a.UserId == users[0].UserId && a.LeaveTypeId == annualLeaveType.LeaveTypeId), IsWorkDay);

		// Leave days that fall on weekends or work-free days are left out of the per-type totals.
		var legend = new AttendanceLegend(
			items.Where(a => a.LeaveType != null && IsWorkDay(a.Day)).GroupBy(a => a.LeaveType!).Select(a => new AttendanceLeaveTypeTotalWorkDays(a.Key, a.Count())).ToArray(),
			items.Count(a => a.Status == "Active"),
			items.Count(a => a.Status == "Absent"),
			items.Count(a => a.Status == "Weekend"),
			items.Count(a => a.Status == "WorkFree"),
			annualLeaveRemaining);

		return [new(new Interval<DateOnly>(from, to), new AttendanceDetails(new AttendanceDetailsHeader(from, to, users.Select(a => a.Name).ToArray()), items, legend))];
	}

	/// <summary>
	/// The quota less the work days of the year's annual leaves.
	/// </summary>
	public static AttendanceAnnualLeaveRemaining AnnualLeaveRemaining(decimal quota, int year, IEnumerable<Leave> annualLeaves, Func<DateOnly, bool> isWorkDay)
	{
		// Expands each leave into its days and counts those in the given year that are work days.
		// With a quota of 20 and a Friday-to-Monday leave over a Saturday–Sunday weekend, used is
		// 2 and remaining is 18.
		var used = annualLeaves
			.SelectMany(a => Enumerable.Range(0, a.To.DayNumber - a.From.DayNumber + 1).Select(b => a.From.AddDays(b)))
			.Count(a => a.Year == year && isWorkDay(a));
		return new AttendanceAnnualLeaveRemaining(year, quota, used, quota - used);
	}
}
