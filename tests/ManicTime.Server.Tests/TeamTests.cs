/*
 * Checks how a user's teams and primary team follow the stored teams. Teams are written to
 * teams.json before the server starts, then changed through TeamDatabase or resolved by
 * PrimaryTeamUpdater. Results are read through the GetUserTeamsRequest endpoint or the user
 * database.
 */
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Server.PrimaryTeams;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Users;

namespace ManicTime.Server.Tests;

public class TeamTests
{
	private static TestServer ServerWithTeams(string teamsJson)
	{
		var dataDir = Directory.CreateTempSubdirectory("mts-").FullName;
		File.WriteAllText(Path.Combine(dataDir, "teams.json"), teamsJson);
		return new TestServer(dataDir);
	}

	[Fact]
	public async Task AUsersTeamsAndPrimaryTeamFollowTheSavedTeams()
	{
		using var server = ServerWithTeams("""[{"teamId": 1, "name": "First", "members": [{"userId": 1}]}, {"teamId": 2, "name": "Second", "members": []}]""");
		var client = await server.SignedInClientAsync();
		var teams = server.Services.GetRequiredService<TeamDatabase>();

		// Saves team 2 two hundred times on another thread while the loop reads. Each read must
		// still see exactly two teams, so a save replaces the team instead of adding one.
		var saving = Task.Run(async () =>
		{
			for (var i = 0; i < 200; i++)
				await teams.SaveAsync(new Team(2, "Second", [new TeamMember(1, null)]), CancellationToken.None);
		});
		while (!saving.IsCompleted)
			Assert.Equal(2, (await teams.GetTeamsAsync(CancellationToken.None)).Length);
		await saving;
		// The pause gives the server time before the user's teams are read.
		await Task.Delay(2000);
		var response = JObject.Parse(await (await server.RequestAsync(client, "GetUserTeamsRequest", new { userId = 1 })).Content.ReadAsStringAsync());
		Assert.Equal(["First", "Second"], response["teams"]!.Select(a => (string)a["name"]!));
		Assert.Equal(1, (int?)response["primaryTeamId"]);

		// Removes user 1 from every team, so afterwards the user has no teams and no primary team.
		await teams.DeleteForObjectsAsync([1], CancellationToken.None);
		await Task.Delay(2000);
		response = JObject.Parse(await (await server.RequestAsync(client, "GetUserTeamsRequest", new { userId = 1 })).Content.ReadAsStringAsync());
		Assert.Empty(response["teams"]!);
		Assert.Null((int?)response["primaryTeamId"]);
	}

	[Fact]
	public async Task ThePrimaryTeamIsKeptMovedOrClearedAndNeverOneThroughAnotherEnvironment()
	{
		// User 1 belongs to team A only through environment 7, and to team B directly.
		using var server = ServerWithTeams("""
			[{"teamId": 1, "name": "A", "members": [{"userId": 1, "environmentId": 7}, {"userId": 2}]},
			 {"teamId": 2, "name": "B", "members": [{"userId": 1}, {"userId": 2}]}]
			""");
		await server.SignedInClientAsync();
		var users = server.Services.GetRequiredService<IUserDatabase>();
		var two = await server.AddUserAsync("two@example.com");
		var three = await server.AddUserAsync("three@example.com");
		// The second user keeps a primary team it belongs to. The third is set to team 1, which
		// lists no member for it.
		await users.SaveAsync(two with { PrimaryTeamId = 2 }, CancellationToken.None);
		await users.SaveAsync(three with { PrimaryTeamId = 1 }, CancellationToken.None);

		await server.Services.GetRequiredService<PrimaryTeamUpdater>().UpdateAsync(CancellationToken.None);

		var primaryTeams = (await users.GetAllUsersAsync(CancellationToken.None)).OrderBy(a => a.UserId).Select(a => a.PrimaryTeamId);
		// Ordered by id, the administrator gets team 2, because A counts only through another
		// environment. The second user keeps 2, and the third is cleared.
		Assert.Equal([2, 2, null], primaryTeams);
	}
}
