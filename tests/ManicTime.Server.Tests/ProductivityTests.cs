/*
 * Checks the team dashboard's productivity comparison and top categories against applications
 * timelines written before the server starts. Without configured categories the comparison is
 * null. After categories and the productive and unproductive application lists are committed to
 * the global settings, the test checks percentages for two periods and the three largest
 * categories. It also checks that a current period reaching past today counts only activity up to
 * today.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTime.Server.Tests;

public class ProductivityTests
{
	[Fact]
	public async Task TheDashboardComparesProductivityAndShowsTheTopThreeCategoriesUpToToday()
	{
		var today = DateTime.Now.Date;
		// Lays the applications back to back from start, each lasting its hours. For example, 8:00
		// with Code 4, Chrome 3 and Outlook 1 gives Code 8-12, Chrome 12-15 and Outlook 15-16. The
		// timeline key is made from the owner and the day.
		string Apps(int owner, DateTime start, params (string App, double Hours)[] apps) =>
			$$"""{"timelineKey": "apps-{{owner}}-{{start:yyyyMMdd}}", "ownerId": {{owner}}, "schemaName": "ManicTime/Applications", "activities": [{{string.Join(",", apps.Select((a, i) =>
				$$"""{"startTime": "{{start.AddHours(apps.Take(i).Sum(b => b.Hours)):s}}", "endTime": "{{start.AddHours(apps.Take(i + 1).Sum(b => b.Hours)):s}}", "name": "{{a.App}}"}"""))}}]}""";
		var dataDir = Directory.CreateTempSubdirectory("mts-").FullName;
		File.WriteAllText(Path.Combine(dataDir, "timelines.json"), "[" + string.Join(",",
			Apps(1, new DateTime(2026, 12, 1, 8, 0, 0), ("Code", 4), ("Chrome", 3), ("Outlook", 1)),
			Apps(2, new DateTime(2026, 12, 2, 8, 0, 0), ("Steam", 0.5), ("Other", 1.5)),
			Apps(2, new DateTime(2026, 11, 24, 8, 0, 0), ("Steam", 1), ("Code", 1)),
			Apps(1, today, ("Code", 1)),
			Apps(1, today.AddDays(1), ("Steam", 1))) + "]");
		using var server = new TestServer(dataDir);
		var client = await server.SignedInClientAsync();
		// The second user is added so that owner 2's timelines belong to a stored user.
		await server.AddUserAsync("two@example.com");
		var request = new { currentPeriodFrom = "2026-12-01", currentPeriodTo = "2026-12-02", previousPeriodFrom = "2026-11-24", previousPeriodTo = "2026-11-25", teamId = (int?)null, userIds = Array.Empty<string>() };
		async Task<JToken> DashboardAsync(object body) =>
			JObject.Parse(await (await server.RequestAsync(client, "GetTeamDashboardProductivityAndCategoriesRequest", body)).Content.ReadAsStringAsync());

		Assert.Equal(JTokenType.Null, (await DashboardAsync(request))["periodicalComparisonData"]!.Type);

		var settings = server.Services.GetRequiredService<GlobalAppSettings>();
		using (var updater = await settings.GetUpdaterForGlobalScopeAsync(CancellationToken.None))
		{
			// Web lists "chrome" while the activity is named "Chrome", and the test still expects
			// Web to get its 3 hours.
			updater.Set("productivityAndCategories", JObject.Parse("""
				{"categories": [{"name": "Games", "color": "#000", "applications": ["Steam"]}, {"name": "Dev", "color": "#0f0", "applications": ["Code"]},
				                {"name": "Mail", "color": "#00f", "applications": ["Outlook"]}, {"name": "Web", "color": "#f00", "applications": ["chrome"]}],
				 "productiveApplications": ["Code", "Outlook"], "unproductiveApplications": ["Steam"]}
				"""));
			await updater.CommitAsync(CancellationToken.None);
		}

		var dashboard = await DashboardAsync(request);
		var comparison = dashboard["periodicalComparisonData"]!;
		// The current period holds 10 hours. Productive is Code 4 plus Outlook 1, which is 50%.
		// Unproductive is Steam 0.5, which is 5%. Chrome and Other are neither.
		Assert.Equal(new JObject { ["productivePct"] = 50, ["unproductivePct"] = 5 }, comparison["currentPeriod"]!["productivity"]);
		// The previous period has Steam 1 hour and Code 1 hour, giving 50% each.
		Assert.Equal(new JObject { ["productivePct"] = 50, ["unproductivePct"] = 50 }, comparison["previousPeriod"]!["productivity"]);
		// Dev 4 of 10 hours is 40%, Web 3 is 30% and Mail 1 is 10%; Games, at 0.5 hours (5%), is
		// fourth and left out.
		Assert.Equal([("Dev", 40, "4:00"), ("Web", 30, "3:00"), ("Mail", 10, "1:00")],
			dashboard["top3Categories"]!.Select(a => ((string)a["name"]!, (int)a["usagePct"]!, (string)a["totalTime"]!)));

		// The period runs from yesterday to five days ahead. Only today's hour of Code is expected
		// to count, not tomorrow's Steam, which gives 100% productive.
		var upToToday = await DashboardAsync(request with { currentPeriodFrom = $"{today.AddDays(-1):yyyy-MM-dd}", currentPeriodTo = $"{today.AddDays(5):yyyy-MM-dd}" });
		Assert.Equal(new JObject { ["productivePct"] = 100, ["unproductivePct"] = 0 }, upToToday["periodicalComparisonData"]!["currentPeriod"]!["productivity"]);
	}
}
