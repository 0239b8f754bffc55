/*
 * Checks the attendance report and its parsing helpers against a real server whose data directory
 * is filled with JSON before it starts. The first test writes computer-usage timelines, leave
 * types, leaves and one work-free day for the fortnight from Monday 30 November 2026, gives the
 * administrator a leave quota, and checks each day's status and the legend totals. The second test
 * calls the static day-of-week and hour-of-day parsers directly.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.Controllers.WebSite.Reports.Analytics;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Users;

namespace ManicTime.Server.Tests;

public class AttendanceTests
{
	[Fact]
	public async Task TheReportGivesEachDaysStatusAndTheLegendWithTheAnnualLeaveRemaining()
	{
		var dataDir = Directory.CreateTempSubdirectory("mts-").FullName;
		// Builds one active computer-usage activity lasting one hour; for example, day 2026-12-01
		// and hour 20 give 20:00 to 21:00.
		string Usage(string day, int hour) =>
			$$"""{"startTime": "{{day}}T{{hour:00}}:00:00", "endTime": "{{day}}T{{hour + 1:00}}:00:00", "isActive": true}""";
		// The usage on 1 December at 20:00 falls outside the requested hours 8-17, so the report
		// expects that day to be Absent rather than Active.
		File.WriteAllText(Path.Combine(dataDir, "timelines.json"), $$"""
			[{"timelineKey": "cu-1", "ownerId": 1, "schemaName": "ManicTime/ComputerUsage", "activities": [{{Usage("2026-11-30", 9)}}, {{Usage("2026-12-01", 20)}}, {{Usage("2026-12-02", 9)}}, {{Usage("2026-12-09", 9)}}]}]
			""");
		File.WriteAllText(Path.Combine(dataDir, "leave-types.json"), """[{"leaveTypeId": 1, "name": "Annual", "isAnnualLeave": true}, {"leaveTypeId": 2, "name": "Sick"}]""");
		// The annual leave runs Thursday 3 to Saturday 5 December. The June leave lies outside the
		// report range but still counts toward the year's annual leave used. The test expects none
		// of user 2's sick leave to appear.
		File.WriteAllText(Path.Combine(dataDir, "leaves.json"), """
			[{"userId": 1, "leaveTypeId": 1, "from": "2026-12-03", "to": "2026-12-05"}, {"userId": 1, "leaveTypeId": 2, "from": "2026-12-10", "to": "2026-12-10"},
			 {"userId": 1, "leaveTypeId": 1, "from": "2026-06-01", "to": "2026-06-02"}, {"userId": 2, "leaveTypeId": 2, "from": "2026-11-30", "to": "2026-12-13"}]
			""");
		File.WriteAllText(Path.Combine(dataDir, "settings.json"), """{"workTime": {"workFreeDays": ["2026-12-08"]}}""");
		using var server = new TestServer(dataDir);
		var client = await server.SignedInClientAsync();
		var users = server.Services.GetRequiredService<IUserDatabase>();
		// The administrator is the only stored user; the quota of 20 becomes the legend's annual
		// quota.
		await users.SaveAsync((await users.GetAllUsersAsync(CancellationToken.None)).Single() with { AnnualLeaveQuota = 20 }, CancellationToken.None);

		var response = await server.RequestAsync(client, "GetAttendanceDetailsReportRequest", new
		{
			from = "2026-11-30", to = "2026-12-13", teamId = (int?)null, userIds = Array.Empty<string>(), groupBy = 1,
			daysOfWeek = "", hoursOfDay = "8-17", attendanceFilter = "", singleUserDetails = true
		});
		var report = JObject.Parse(await response.Content.ReadAsStringAsync());

		// Saturday 5 December is on leave, so it shows Leave instead of Weekend, and only the 6th,
		// 12th and 13th count as weekends.
		Assert.Equal("Active Absent Active Leave Leave Leave Weekend Absent WorkFree Active Leave Absent Weekend Weekend",
			string.Join(" ", report["items"]!.Select(a => (string)a["status"]!)));
		// The tenth item is Wednesday 9 December, yet its group is the Monday that starts its
		// week.
		Assert.Equal("2026-12-07", (string?)report["items"]![9]!["group"]);
		var legend = report["legend"]!;
		// Annual counts 2 work days because the Saturday is not one. Used is 4: those 2 plus
		// Monday 1 and Tuesday 2 June. That leaves 20 - 4 = 16 remaining.
		Assert.Equal([("Annual", 2), ("Sick", 1)], legend["types"]!.Select(a => ((string)a["type"]!["name"]!, (int)a["totalWorkDays"]!)));
		Assert.Equal([3, 3, 3, 1], new[] { "activeDaysCount", "absentDaysCount", "weekendsCount", "workFreeDaysCount" }.Select(a => (int)legend[a]!));
		Assert.Equal(new JObject { ["year"] = 2026, ["quota"] = 20.0, ["used"] = 4, ["remaining"] = 16.0 }, legend["annualLeaveRemaining"]);
	}

	[Fact]
	public void DaysOfWeekAndHoursOfDayAreParsed()
	{
		// A name in any case and a number both map to a DayOfWeek, so 2 is Tuesday, and an empty
		// string means all seven days.
		Assert.Equal([DayOfWeek.Monday, DayOfWeek.Tuesday], AnalyticsService.ParseDaysOfWeek("monday, 2"));
		Assert.Equal(7, AnalyticsService.ParseDaysOfWeek("").Length);
		Assert.Throws<ArgumentValidationException>(() => AnalyticsService.ParseDaysOfWeek("Funday"));
		// The range 8-10 excludes its end and gives 8 and 9; null means all 24 hours, and 25 is
		// out of range.
		Assert.Equal([8, 9, 13], AnalyticsService.ParseHoursOfDays("8-10,13"));
		Assert.Equal(24, AnalyticsService.ParseHoursOfDays(null).Length);
		Assert.Throws<ArgumentValidationException>(() => AnalyticsService.ParseHoursOfDays("25"));
	}
}
