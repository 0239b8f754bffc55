using System.Net.Http.Json;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared.Users;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ManicTime.Server.Tests;

/// <summary>
/// The real program on a data directory (a fresh temporary one unless given), with the first administrator.
/// </summary>
public sealed class TestServer(string? dataDir = null, params (string Key, string Value)[] settings) : WebApplicationFactory<Program>
{
	/// <summary>
	/// The program takes these as the first administrator's sign-in, so the default arguments below
	/// sign in as that administrator.
	/// </summary>
	public const string AdminUsername = "admin@example.com";
	public const string AdminPassword = "Secret123";

	/// <summary>
	/// Passing the same directory to a second server reopens what the first one stored, which is
	/// how the restart tests work.
	/// </summary>
	public string DataDir { get; } = dataDir ?? Directory.CreateTempSubdirectory("mts-").FullName;

	protected override void ConfigureWebHost(IWebHostBuilder builder)
	{
		builder.UseSetting("DataDir", DataDir);
		builder.UseSetting("Administrator:Username", AdminUsername);
		builder.UseSetting("Administrator:Password", AdminPassword);
		// These are applied after the fixed settings, so an extra setting with the same key
		// replaces one of them.
		foreach (var (key, value) in settings)
			builder.UseSetting(key, value);
	}

	/// <summary>
	/// The response is returned unchecked so tests can assert refused sign-ins.
	/// </summary>
	public Task<HttpResponseMessage> LoginAsync(HttpClient client, string username = AdminUsername, string password = AdminPassword) =>
		client.PostAsJsonAsync("ui-api/login", new { username, password });

	/// <summary>
	/// A client signed in as the given user (the administrator unless named).
	/// </summary>
	public async Task<HttpClient> SignedInClientAsync(string username = AdminUsername, string password = AdminPassword)
	{
		// The factory's client keeps cookies by default, so the sign-in below carries over to
		// later requests.
		var client = CreateClient();
		(await LoginAsync(client, username, password)).EnsureSuccessStatusCode();
		return client;
	}

	/// <summary>
	/// Stores a ManicTime user (not an administrator) with the given password.
	/// </summary>
	public Task<ServerUser> AddUserAsync(string username, string password = "Pass123", bool archived = false, string? lockSecret = null) =>
		Services.GetRequiredService<IUserDatabase>().SaveAsync(new ServerUser
		{
			UserKey = username.ToLowerInvariant(),
			Username = username,
			Name = username,
			Password = Services.GetRequiredService<PasswordHasher>().HashPassword(password),
			Archived = archived,
			LockSecret = lockSecret
		}, CancellationToken.None);

	public Task<HttpResponseMessage> RequestAsync(HttpClient client, string requestName, object request) =>
		client.PostAsJsonAsync("ui-api/request/" + requestName, request);
}
