/*
 * Builds the attendance details report for a UI request. The request's filters, the client's
 * current date and the calling user's id go to the attendance service, whose single result is
 * mapped into response records for the header, items and legend. The day-of-week and hour-of-day
 * filters arrive as strings and are parsed before the service call.
 */
using Oblatix.ManicTime.Server.Client;
using Oblatix.ManicTime.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.ManicTime.Server.Reporting.ReportQueries.GroupWork;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.Helpers;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Reporting.ReportQueries;
using Oblatix.ManicTime.Shared.Ui;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Reports.Attendance.Details;

public class GetAttendanceDetailsReportRequestHandler : IRequestHandler<
    GetAttendanceDetailsReportRequest,
    GetAttendanceDetailsReportResponse>
{
	private readonly AttendanceService _attendanceService;
	private readonly IUserAccessor _userAccessor;
	private readonly IClientContextAccessor _clientContextAccessor;

	public GetAttendanceDetailsReportRequestHandler(AttendanceService attendanceService,
		IUserAccessor userAccessor,
		IClientContextAccessor clientContextAccessor)
	{
		_attendanceService = attendanceService;
		_userAccessor = userAccessor;
		_clientContextAccessor = clientContextAccessor;
	}

	public async Task<GetAttendanceDetailsReportResponse> Handle(
		GetAttendanceDetailsReportRequest request,
		CancellationToken cancellationToken)
	{
		// Single() throws unless the service returns exactly one entry. A null GroupBy becomes the
		// zero value of GroupByUnit. Today's date comes from the client context's time rather than
		// the server clock.
		var detailsData = (await _attendanceService.GetAttendanceAndLeaveDetailsAsync(request.From,
				request.To,
				request.TeamId,
				request.UserIds,
				((GroupByUnit?) request.GroupBy).GetValueOrDefault(),
				AnalyticsService.ParseDaysOfWeek(request.DaysOfWeek),
				AnalyticsService.ParseHoursOfDays(request.HoursOfDay),
				request.AttendanceFilter,
				request.SingleUserDetails,
				_clientContextAccessor.Context.Time.ToDateOnly(),
				false,
				_userAccessor.User.UserId,
				cancellationToken))
			.Single().Value;

		var header = AttendanceDetailsReportHeaderModel.CreateFromModel(detailsData.Header);

		// Each item is mapped independently, and the result is copied into an array so the
		// response holds a fixed list.
		var items = detailsData.Items.Select(AttendanceDetailsItemModel.CreateFromModel).ToArray();

		// A null Types list stays null instead of becoming an empty array. A null
		// AnnualLeaveRemaining also stays null. The four day counts are copied unchanged.
		var legend = new AttendanceLegendModel(
			detailsData.Legend.Types?.Select(x => new AttendanceLeaveTypeTotalWorkDaysModel(
				AttendanceLeaveTypeModel.CreateFromModel(x.Type),
				x.TotalWorkDays)).ToArray(),
			detailsData.Legend.ActiveDaysCount,
			detailsData.Legend.AbsentDaysCount,
			detailsData.Legend.WeekendsCount,
			detailsData.Legend.WorkFreeDaysCount,
			detailsData.Legend.AnnualLeaveRemaining == null
				? null
				: AttendanceYearAnnualLeaveRemainingModel.CreateFromModel(detailsData.Legend.AnnualLeaveRemaining));

		return new GetAttendanceDetailsReportResponse(header, items, legend);
	}
}

/// <summary>
/// GroupBy is a nullable int here and only becomes a GroupByUnit inside the handler.
/// </summary>
[UiRequest(UiRequestAccess.CanDetermineUser)]
public record GetAttendanceDetailsReportRequest(
	DateOnly From,
	DateOnly To,
	int? TeamId,
	string[] UserIds,
	int? GroupBy,
	string DaysOfWeek,
	string HoursOfDay,
	string AttendanceFilter,
	bool SingleUserDetails) : IRequest<GetAttendanceDetailsReportResponse>;

public record GetAttendanceDetailsReportResponse(
	AttendanceDetailsReportHeaderModel Header,
	AttendanceDetailsItemModel[] Items,
	AttendanceLegendModel Legend);

/// <summary>
/// Types and AnnualLeaveRemaining can be null, matching the legend mapping in the handler.
/// </summary>
public record AttendanceLegendModel(
	AttendanceLeaveTypeTotalWorkDaysModel[] Types,
	int ActiveDaysCount,
	int AbsentDaysCount,
	int WeekendsCount,
	int WorkFreeDaysCount,
	AttendanceYearAnnualLeaveRemainingModel AnnualLeaveRemaining);
