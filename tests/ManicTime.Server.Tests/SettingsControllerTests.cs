/*
 * Checks the screenshot and setup endpoints of the settings controller for the administrator, for
 * plain users, and under OpenID Connect and Windows authentication. Settings are written to
 * settings.json before start, or posted and then read back after a restart on the same data
 * directory. The setup tests check the stored deployment content, the client-username check and
 * the downloadable tracker settings file.
 */
using System.Net;
using Newtonsoft.Json.Linq;

namespace ManicTime.Server.Tests;

public class SettingsControllerTests
{
	private static async Task<JObject> GetJsonAsync(HttpClient client, string url) => JObject.Parse(await client.GetStringAsync(url));

	[Fact]
	public async Task ScreenshotSettingsAreSavedDisabledKeepingTheRestAndKeptOverARestart()
	{
		// The first server is disposed before the second starts on the same data directory, so
		// what is read back comes from stored settings.
		string dataDir;
		using (var server = new TestServer())
		{
			dataDir = server.DataDir;
			var client = await server.SignedInClientAsync();
			(await client.PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=true&path=/shots&isPathDefault=false&daysLimitValue=5", null)).EnsureSuccessStatusCode();
			(await client.PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=false", null)).EnsureSuccessStatusCode();

			await server.AddUserAsync("user@example.com");
			var user = await server.SignedInClientAsync("user@example.com", "Pass123");
			// Screenshot settings are refused to a non-administrator.
			Assert.Equal(HttpStatusCode.Forbidden, (await user.GetAsync("ui-api/screenshotsSettings")).StatusCode);
		}

		using var restarted = new TestServer(dataDir);
		var settings = await GetJsonAsync(await restarted.SignedInClientAsync(), "ui-api/screenshotsSettings");
		Assert.Equal(new JObject { ["enabled"] = false, ["dir"] = "/shots", ["keepDays"] = 5 }, settings);
	}

	[Fact]
	public async Task UnderOpenIdConnectScreenshotSettingsShowOnlyEnabledAndDoNotChange()
	{
		var dataDir = Directory.CreateTempSubdirectory("mts-").FullName;
		// Screenshots are enabled with a directory and keep days in the stored settings.
		File.WriteAllText(Path.Combine(dataDir, "settings.json"), """{"authenticationType": "OpenIdConnect", "screenshots": {"enabled": true, "dir": "/d", "keepDays": 3}}""");
		using var server = new TestServer(dataDir);
		var client = await server.SignedInClientAsync();

		(await client.PostAsync("ui-api/screenshotsSettings?screenshotsEnabled=false", null)).EnsureSuccessStatusCode();

		// Under OpenID Connect the post that disables screenshots leaves them enabled. Reading
		// them back shows only the enabled flag, with the directory and keep days null.
		Assert.Equal(new JObject { ["enabled"] = true, ["dir"] = null, ["keepDays"] = null }, await GetJsonAsync(client, "ui-api/screenshotsSettings"));
	}

	[Fact]
	public async Task SetupShowsChecksAndDownloadsTheDeploymentContent()
	{
		var dataDir = Directory.CreateTempSubdirectory("mts-").FullName;
		File.WriteAllText(Path.Combine(dataDir, "settings.json"), """{"deploymentContent": {"server": {"password": "pw"}}}""");
		using var server = new TestServer(dataDir);
		var client = await server.SignedInClientAsync();
		// The lock secret marks this user as the case answered with UserTakenOnIos below.
		await server.AddUserAsync("locked@example.com", lockSecret: "secret");

		Assert.Equal("pw", (string?)(await GetJsonAsync(client, "ui-api/setup"))["server"]!["password"]);
		// The answer is a JSON string, hence the quotes. An empty or unknown name is Invalid. The
		// administrator's name matches in a different case.
		foreach (var (username, status) in new[] { ("", "Invalid"), ("nobody", "Invalid"), ("Admin@example.com", "Ok"), ("locked@example.com", "UserTakenOnIos") })
			Assert.Equal($"\"{status}\"", await client.GetStringAsync("ui-api/setup/checkUser?clientUsername=" + username));

		var download = await client.PostAsync("ui-api/setup", null);
		// Reads the file name from the parsed Content-Disposition, or else from the raw header
		// after its '='.
		Assert.Equal("ManicTimeTrackerSettings.json", download.Content.Headers.ContentDisposition?.FileName ?? download.Headers.GetValues("Content-Disposition").Single().Split('=')[1]);
		var content = JObject.Parse(await download.Content.ReadAsStringAsync());
		// The download adds the server URL, the test host's address, and an "_override" of
		// "forbid" to the stored content.
		Assert.Equal(new JObject { ["server"] = new JObject { ["url"] = "http://localhost", ["password"] = "pw" }, ["_override"] = "forbid" }, content);

		await server.AddUserAsync("user@example.com");
		var user = await server.SignedInClientAsync("user@example.com", "Pass123");
		Assert.Equal(HttpStatusCode.Forbidden, (await user.PostAsync("ui-api/setup", null)).StatusCode);
		// Both setup actions are refused to a non-administrator.
		Assert.Equal(HttpStatusCode.Forbidden, (await user.GetAsync("ui-api/setup/checkUser?clientUsername=Admin@example.com")).StatusCode);
	}

	[Fact]
	public async Task UnderWindowsAuthenticationAUsernameWithoutDomainIsInvalid()
	{
		var dataDir = Directory.CreateTempSubdirectory("mts-").FullName;
		// No directory users are written to this data directory.
		File.WriteAllText(Path.Combine(dataDir, "settings.json"), """{"authenticationType": "Windows"}""");
		using var server = new TestServer(dataDir);
		var client = await server.SignedInClientAsync();

		Assert.Equal("\"Invalid\"", await client.GetStringAsync("ui-api/setup/checkUser?clientUsername=someone"));
		// A name with a domain is still Invalid here, even when a client password is sent and its
		// update requested.
		Assert.Equal("\"Invalid\"", await client.GetStringAsync("ui-api/setup/checkUser?clientUsername=DOMAIN\\someone&clientPassword=x&updateClientPassword=true"));
	}
}
