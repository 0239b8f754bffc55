/*
 * Checks what IWebCatApiKeyProvider returns in two modes. On premises, it returns a key signed for
 * the current UTC day, but only when the licence is valid for this server. In multitenant mode, it
 * returns the API key from the global settings, read again after those settings change.
 */
using System.Security.Cryptography;
using System.Text;
using Microsoft.Extensions.DependencyInjection;
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTime.Server.Tests;

public class WebCatTests
{
	/// <summary>
	/// Builds a server over a fresh data directory with the given settings.json and configuration
	/// pairs.
	/// </summary>
	private static TestServer ServerWithSettings(string settingsJson, params (string, string)[] configuration)
	{
		var dataDir = Directory.CreateTempSubdirectory("mts-").FullName;
		File.WriteAllText(Path.Combine(dataDir, "settings.json"), settingsJson);
		return new TestServer(dataDir, configuration);
	}

	private static Task<string?> ApiKeyAsync(TestServer server) => server.Services.GetRequiredService<IWebCatApiKeyProvider>().GetApiKeyAsync();

	[Fact]
	public async Task OnPremiseTheKeyIsTheSignedDayOfTheFirstStartForALicenceOfThisServerOnly()
	{
		using var trial = ServerWithSettings("""{"clientSettings": {"global": "{\"ClientSettingsLicensingDto\":{\"license\":\"trial\"}}"}}""");
		// The client is created before the key is read, and the key is expected to carry today's
		// UTC date.
		trial.CreateClient();
		// The payload is the 4 bytes BitConverter gives for the DayNumber of the UTC date; the key
		// is its Base64 form, a dot, and the Base64 HMAC-SHA256 of those same bytes under a fixed
		// key.
		var day = BitConverter.GetBytes(DateOnly.FromDateTime(DateTime.UtcNow).DayNumber);
		using var hmac = new HMACSHA256(Encoding.UTF8.GetBytes("PvADsi6Kw6e6QZx6UeRVpZbTXQeW2Cc3K44UrVaRFeVV7j9a3X0UUf8Fl2LoHmmldGkNU3GzyM5xrxkBt2U0qC36ojqyeZ6ktbYLGCIAZqbA"));
		Assert.Equal(Convert.ToBase64String(day) + "." + Convert.ToBase64String(hmac.ComputeHash(day)), await ApiKeyAsync(trial));

		using var none = ServerWithSettings("{}");
		none.CreateClient();
		// Without any licence no key is produced.
		Assert.Null(await ApiKeyAsync(none));

		using var invalid = ServerWithSettings("""{"clientSettings": {"global": "{\"ClientSettingsLicensingDto\":{\"license\":\"Acme|00AA\"}}"}}""");
		invalid.CreateClient();
		// A licence string that is not valid for this server also yields null.
		Assert.Null(await ApiKeyAsync(invalid));
	}

	[Fact]
	public async Task InTheCloudTheKeyIsTheSettingsKeyReadAgainAfterAChange()
	{
		// With Multitenancy:Enabled the key comes from automaticCategoryAssignment.apiKey in the
		// settings.
		using var server = ServerWithSettings("""{"automaticCategoryAssignment": {"apiKey": "first"}}""", ("Multitenancy:Enabled", "true"));
		server.CreateClient();
		Assert.Equal("first", await ApiKeyAsync(server));

		// Committing a new value through the global-scope updater makes the next call return it,
		// so the provider does not hold on to the first value.
		using (var updater = await server.Services.GetRequiredService<GlobalAppSettings>().GetUpdaterForGlobalScopeAsync(CancellationToken.None))
		{
			updater.Set("automaticCategoryAssignment.apiKey", "second");
			await updater.CommitAsync(CancellationToken.None);
		}
		Assert.Equal("second", await ApiKeyAsync(server));
	}
}
