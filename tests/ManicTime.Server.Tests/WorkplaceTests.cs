/*
 * Covers workplace rules that map local or external IP addresses to Office or Remote. It tests
 * parsing of addresses and rule types, and saving and validating rules over HTTP with admin-only
 * access and persistence in settings.json. It also checks the team dashboard's office and remote
 * percentages, computed from ComputerUsage timelines against those rules.
 */
using System.Net;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared.Workplaces.Settings;

namespace ManicTime.Server.Tests;

public class WorkplaceTests
{
	/// <summary>
	/// One rule maps a local /24 subnet to Office and the other maps one external address to
	/// Remote; the dashboard shares depend on both.
	/// </summary>
	private static readonly object[] Rules =
	[
		new { ipAddress = "192.168.1.0/24", ruleType = "LocalIp", workplace = "Office" },
		new { ipAddress = "88.1.1.1", ruleType = "ExternalIp", workplace = "Remote" }
	];

	[Fact]
	public void IpAddressesNetworksAndRuleTypesAreParsed()
	{
		// Plain IPv4, IPv6 and CIDR notation parse; empty text, words, an octet above 255 and an
		// IPv4 prefix longer than 32 bits do not.
		Assert.Equal([true, true, true, false, false, false, false],
			new[] { "10.1.2.3", "fe80::1", "10.0.0.0/8", "", "words", "300.1.1.1", "10.0.0.0/40" }
				.Select(a => WorkplaceSettingsFormatter.TryParseIpAddress(a, out _, out _, null)));
		// Rule type names match regardless of case: ExternalIp gives Remote, LocalIp gives Office,
		// and unknown names give null.
		Assert.Equal([WorkplaceRuleType.Remote, WorkplaceRuleType.Office, null],
			new[] { "ExternalIp", "localip", "other" }.Select(WorkplaceSettingsFormatter.ParseWorkplaceRuleType));
	}

	[Fact]
	public async Task RulesAreValidatedSavedAndKeptOverARestartAndBadOnesRefused()
	{
		string dataDir;
		using (var server = new TestServer())
		{
			dataDir = server.DataDir;
			var client = await server.SignedInClientAsync();
			// The validation request answers with an isValid flag rather than an error status.
			var validation = await server.RequestAsync(client, "WorkplaceRuleIpValidationRequest", new { ipAddress = "10.0.0.0/8" });
			Assert.True((bool)JObject.Parse(await validation.Content.ReadAsStringAsync())["isValid"]!);

			(await server.RequestAsync(client, "SaveWorkplaceRulesRequest", new { rules = Rules })).EnsureSuccessStatusCode();
			// A bad address fails the save with 400 and a message naming the offending value.
			var badIp = await server.RequestAsync(client, "SaveWorkplaceRulesRequest", new { rules = new[] { new { ipAddress = "x", ruleType = "LocalIp", workplace = "Office" } } });
			Assert.Equal((HttpStatusCode.BadRequest, "Could not parse ip Address x"), (badIp.StatusCode, (string?)JObject.Parse(await badIp.Content.ReadAsStringAsync())["message"]));
			var badType = await server.RequestAsync(client, "SaveWorkplaceRulesRequest", new { rules = new[] { new { ipAddress = "1.1.1.1", ruleType = "Other", workplace = "Office" } } });
			Assert.Equal(HttpStatusCode.BadRequest, badType.StatusCode);

			await server.AddUserAsync("user@example.com");
			var user = await server.SignedInClientAsync("user@example.com", "Pass123");
			// A signed-in non-admin user is refused with 403, even for an empty rule list.
			Assert.Equal(HttpStatusCode.Forbidden, (await server.RequestAsync(user, "SaveWorkplaceRulesRequest", new { rules = Array.Empty<object>() })).StatusCode);
		}

		// After a new server starts on the same data directory, the saved rules remain in
		// settings.json under workplace.rules, in the order they were sent.
		using var restarted = new TestServer(dataDir);
		var rules = JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "settings.json")))["workplace"]!["rules"]!;
		Assert.Equal(["192.168.1.0/24", "88.1.1.1"], rules.Select(a => (string)a["ipAddress"]!));
	}

	/// <summary>
	/// Posts a dashboard request and returns only its periodicalComparisonData part.
	/// </summary>
	private static async Task<JToken?> DashboardAsync(TestServer server, HttpClient client, object request) =>
		JObject.Parse(await (await server.RequestAsync(client, "GetTeamDashboardWorkplaceRequest", request)).Content.ReadAsStringAsync())["periodicalComparisonData"];

	[Fact]
	public async Task TheDashboardComparesTheTeamsOfficeAndRemoteSharesUpToToday()
	{
		var today = DateTime.Now.Date;
		// Builds one ComputerUsage timeline holding a single activity; the key combines owner and
		// start hour so each call gives a distinct timeline.
		string Usage(int owner, DateTime start, int hours, string local, string external, bool active = true) =>
			$$"""{"timelineKey": "cu-{{owner}}-{{start:yyyyMMddHH}}", "ownerId": {{owner}}, "schemaName": "ManicTime/ComputerUsage", "activities": [{"startTime": "{{start:s}}", "endTime": "{{start.AddHours(hours):s}}", "isActive": {{(active ? "true" : "false")}}, "localIp": "{{local}}", "externalIp": "{{external}}"}]}""";
		var dataDir = Directory.CreateTempSubdirectory("mts-").FullName;
		// Current period: user 1 has 2 active hours on the office subnet, 1 hour on the remote
		// external address and 1 inactive hour, and user 2 has 1 hour matching no rule. Previous
		// period: user 2 has 2 hours on the remote address. The last two entries fall today and
		// tomorrow.
		File.WriteAllText(Path.Combine(dataDir, "timelines.json"), "[" + string.Join(",",
			Usage(1, new DateTime(2026, 12, 1, 9, 0, 0), 2, "192.168.1.5", "1.2.3.4"),
			Usage(1, new DateTime(2026, 12, 1, 13, 0, 0), 1, "10.0.0.2", "88.1.1.1"),
			Usage(1, new DateTime(2026, 12, 1, 14, 0, 0), 1, "192.168.1.5", "1.2.3.4", active: false),
			Usage(2, new DateTime(2026, 12, 2, 9, 0, 0), 1, "10.1.1.1", "99.9.9.9"),
			Usage(2, new DateTime(2026, 11, 24, 10, 0, 0), 2, "10.1.1.1", "88.1.1.1"),
			Usage(1, today.AddHours(1), 1, "192.168.1.5", "1.2.3.4"),
			Usage(1, today.AddDays(1).AddHours(1), 1, "10.0.0.2", "88.1.1.1")) + "]");
		File.WriteAllText(Path.Combine(dataDir, "teams.json"), """[{"teamId": 1, "name": "T", "members": [{"userId": 1}, {"userId": 2}]}]""");
		using var server = new TestServer(dataDir);
		var client = await server.SignedInClientAsync();
		// The added user must own the owner-2 timelines for the percentages below to come out.
		var two = await server.AddUserAsync("two@example.com");
		var request = new { currentPeriodFrom = "2026-12-01", currentPeriodTo = "2026-12-02", previousPeriodFrom = "2026-11-24", previousPeriodTo = "2026-11-25", teamId = (int?)null, userIds = new[] { "1", two.UserId.ToString() } };

		// Before any rules are saved the comparison data is null.
		Assert.Equal(JTokenType.Null, (await DashboardAsync(server, client, request))!.Type);
		(await server.RequestAsync(client, "SaveWorkplaceRulesRequest", new { rules = Rules })).EnsureSuccessStatusCode();

		var comparison = (await DashboardAsync(server, client, request))!;
		// Trace: active hours are 2 + 1 + 1 = 4, so office is 2/4 = 50 and remote is 1/4 = 25; the
		// inactive hour is not counted. In the previous period 2 of 2 hours were remote, giving
		// 100.
		Assert.Equal(new JObject { ["officePct"] = 50, ["remotePct"] = 25 }, comparison["currentPeriod"]!["workplace"]);
		Assert.Equal(new JObject { ["officePct"] = 0, ["remotePct"] = 100 }, comparison["previousPeriod"]!["workplace"]);

		// The period reaches past today, but tomorrow's remote hour is not counted, so only
		// today's office hour remains and office is 100, even with no user ids given.
		var upToToday = await DashboardAsync(server, client, request with { currentPeriodFrom = $"{today.AddDays(-1):yyyy-MM-dd}", currentPeriodTo = $"{today.AddDays(5):yyyy-MM-dd}", userIds = Array.Empty<string>() });
		Assert.Equal(new JObject { ["officePct"] = 100, ["remotePct"] = 0 }, upToToday!["currentPeriod"]!["workplace"]);
	}
}
