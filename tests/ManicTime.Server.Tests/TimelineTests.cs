/*
 * Checks merging a tag timeline into the server tag timeline, and the legacy text-data helpers.
 * The merge tests write three timelines before start and call the myTimelines endpoints as the
 * administrator or a plain user. The round-trip test builds activity and group text data as XML
 * and reads values back from it.
 */
using System.Dynamic;
using System.Net;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.LegacyTimelines;
using Oblatix.ManicTime.Server.Resources;
using Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

namespace ManicTime.Server.Tests;

public class TimelineTests
{
	/// <summary>
	/// Owner 1 has a tag timeline and a server tag timeline. Owner 2 has a tag timeline with no
	/// activities.
	/// </summary>
	private const string Timelines = """
		[{"timelineKey": "tags-1", "ownerId": 1, "schemaName": "ManicTime/Tags", "activities": [{"startTime": "2026-12-01T09:00:00", "endTime": "2026-12-01T10:00:00", "name": "A"}]},
		 {"timelineKey": "server-1", "ownerId": 1, "schemaName": "ManicTime/ServerTags", "activities": [{"startTime": "2026-12-01T08:00:00", "endTime": "2026-12-01T09:00:00", "name": "B"}]},
		 {"timelineKey": "tags-2", "ownerId": 2, "schemaName": "ManicTime/Tags"}]
		""";

	private static TestServer ServerWithTimelines(string? dataDir = null)
	{
		dataDir ??= Directory.CreateTempSubdirectory("mts-").FullName;
		File.WriteAllText(Path.Combine(dataDir, "timelines.json"), Timelines);
		return new TestServer(dataDir);
	}

	[Fact]
	public async Task ATagTimelineIsMergedIntoTheServerTagTimelineAndTheMergeKeptOverARestart()
	{
		var dataDir = Directory.CreateTempSubdirectory("mts-").FullName;
		using (var server = ServerWithTimelines(dataDir))
		{
			var client = await server.SignedInClientAsync();
			var listed = JArray.Parse(await client.GetStringAsync("ui-api/myTimelines"));
			// Only owner 1's timelines are listed, and only the tag timeline can be merged.
			Assert.Equal([("tags-1", true), ("server-1", false)], listed.Select(a => ((string)a["timelineKey"]!, (bool)a["canMerge"]!)));

			(await client.PostAsync("ui-api/myTimelines/merge?timelineKey=tags-1", null)).EnsureSuccessStatusCode();
		}

		using var restarted = new TestServer(dataDir);
		var timeline = JArray.Parse(await (await restarted.SignedInClientAsync()).GetStringAsync("ui-api/myTimelines")).Single();
		Assert.Equal("server-1", (string?)timeline["timelineKey"]);
		var stored = JArray.Parse(File.ReadAllText(Path.Combine(dataDir, "timelines.json")));
		// After the merge only the server tag timeline is listed, and its stored activities hold B
		// followed by the merged A.
		Assert.Equal(["B", "A"], stored.Single(a => (string?)a["timelineKey"] == "server-1")["activities"]!.Select(a => (string)a["name"]!));
	}

	[Fact]
	public async Task TheMergeAnswersNotFoundBadRequestAndForbidden()
	{
		using var server = ServerWithTimelines();
		var client = await server.SignedInClientAsync();
		await server.AddUserAsync("user@example.com");
		var user = await server.SignedInClientAsync("user@example.com", "Pass123");

		Assert.Equal(HttpStatusCode.NotFound, (await client.PostAsync("ui-api/myTimelines/merge?timelineKey=none", null)).StatusCode);
		// Merging the server tag timeline itself, or owner 2's tag timeline, is a bad request.
		Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("ui-api/myTimelines/merge?timelineKey=server-1", null)).StatusCode);
		Assert.Equal(HttpStatusCode.BadRequest, (await client.PostAsync("ui-api/myTimelines/merge?timelineKey=tags-2", null)).StatusCode);
		// Merging is refused to a non-administrator.
		Assert.Equal(HttpStatusCode.Forbidden, (await user.PostAsync("ui-api/myTimelines/merge?timelineKey=tags-1", null)).StatusCode);
	}

	[Fact]
	public void TextDataRoundTripsAndGroupsFallBackToTheirDisplayName()
	{
		dynamic other = new ExpandoObject();
		other.color = "red";
		other.isOvernightActivity = "true";
		string textData = LegacyEntityTextDataHelper.GetTextDataFromActivity(ChangeLogSchemas.Tag.Type.Name, "Activity", 12, "note", (ExpandoObject)other);
		// The XML puts Color, IsOvernightActivity, RelatedActivityId and Notes in that order.
		Assert.Equal("<TagActivityTextData><Color>red</Color><IsOvernightActivity>true</IsOvernightActivity><RelatedActivityId>12</RelatedActivityId><Notes>note</Notes></TagActivityTextData>", textData);

		// A leading byte-order mark is accepted. The values come back as color, a numeric
		// relatedActivityId and notes, without the overnight flag.
		var values = LegacyEntityTextDataHelper.GetValuesFromTextData('\ufeff' + textData).ToArray();
		Assert.Equal([new("color", "red"), new("relatedActivityId", 12), new KeyValuePair<string, object>("notes", "note")], values);
		// An unknown group type gives no text data.
		Assert.Null(LegacyEntityTextDataHelper.GetTextDataFromGroup("Unknown", "Group", (ExpandoObject)other));

		var group = LegacyEntityValueFactory.CreateGroup(new GroupResource("<TagGroupTextData><Color>x</Color></TagGroupTextData>", "Shown", null, null, null, null, null, "k"), []);
		// The group's name comes from the resource's display name and its key from the last
		// argument, alongside the color read from the text data.
		Assert.Equal(new Dictionary<string, object> { ["color"] = "x", ["name"] = "Shown", ["key"] = "k" }, group.Values);
	}
}
