/*
 * Exercises the licence endpoints and the key and parameter types behind them. The HTTP tests
 * start a fresh server, sign in as the administrator or a plain user, and read the stored licence
 * and the key check. The last test round-trips LicenseKey text and the ProfileConfig XML, with and
 * without the private part.
 */
using System.Net;
using System.Net.Http.Json;
using Newtonsoft.Json.Linq;

namespace ManicTime.Server.Tests;

public class LicenseTests
{
	private static async Task<JObject?> GetLicenseAsync(HttpClient client)
	{
		var text = await client.GetStringAsync("ui-api/license");
		// An empty response body means no licence is stored.
		return text == "" ? null : JObject.Parse(text);
	}

	private static async Task<string?> CheckAsync(HttpClient client, string key) =>
		(string?)JObject.Parse(await client.GetStringAsync("ui-api/license/check?licenseName=Acme&licenseKey=" + key))["errorMessage"];

	[Fact]
	public async Task TheTrialIsStoredAndShownAndAKeyThatDoesNotVerifyIsRefused()
	{
		using var server = new TestServer();
		var client = await server.SignedInClientAsync();
		Assert.Null(await GetLicenseAsync(client));

		// A hex key that does not verify is refused. A licence type of "other" succeeds but leaves
		// nothing stored.
		var refused = await client.PostAsJsonAsync("ui-api/license", new { licenseType = "license", licenseName = "Acme", licenseKey = "02" + new string('0', 300) });
		Assert.False(refused.IsSuccessStatusCode);
		(await client.PostAsJsonAsync("ui-api/license", new { licenseType = "other" })).EnsureSuccessStatusCode();
		Assert.Null(await GetLicenseAsync(client));

		(await client.PostAsJsonAsync("ui-api/license", new { licenseType = "trial" })).EnsureSuccessStatusCode();
		var license = await GetLicenseAsync(client);
		Assert.Equal("trial", (string?)license!["licenseType"]);
		Assert.Equal(LicenseStatus.TrialUserLimit, (int?)license["quantity"]);

		await server.AddUserAsync("user@example.com");
		var user = await server.SignedInClientAsync("user@example.com", "Pass123");
		// A non-administrator sees no licence. The check gives that user no error message, even
		// for a key that is not hexadecimal.
		Assert.Null(await GetLicenseAsync(user));
		Assert.Null(await CheckAsync(user, "zz"));
	}

	[Fact]
	public async Task TheCheckAnswersInvalidForAKeyThatIsNotHexadecimalOrDoesNotVerifyAndSha1ForASha1Key()
	{
		using var server = new TestServer();
		var client = await server.SignedInClientAsync();

		// The first two hex digits pick the key's kind: "01" is answered as unsupported SHA-1. A
		// non-hex key and an unverifiable "02" key are both Invalid.
		Assert.Equal("Invalid", await CheckAsync(client, "zz"));
		Assert.Equal("Invalid", await CheckAsync(client, "02" + new string('a', 300)));
		Assert.Equal("SHA1NotSupported", await CheckAsync(client, "01" + new string('a', 300)));
	}

	[Fact]
	public void LicenseKeysAndTheLicenceParametersRoundTrip()
	{
		var key = LicenseKey.Create("Acme Inc.", "0AB1");
		Assert.Equal(key, LicenseKey.Parse(key.Format()));
		Assert.Equal(LicenseKey.Empty, LicenseKey.Parse(LicenseKey.Empty.Format()));

		var parameters = new ProfileConfig { Name = "Product", Description = "secret", Tier = 3, IsActive = true, IsDefault = false };
		var loaded = new ProfileConfig();
		loaded.LoadFromXml(parameters.ToXmlString(true));
		Assert.Equal(parameters.ToXmlString(true), loaded.ToXmlString(true));

		var publicOnly = new ProfileConfig();
		publicOnly.LoadFromXml(parameters.ToXmlString(false));
		// Loading the public-only XML leaves a signing key without its private part. The public
		// bytes still match the original.
		Assert.ThrowsAny<System.Security.Cryptography.CryptographicException>(() => publicOnly.SigningKey.ExportParameters(true));
		Assert.Equal(parameters.PublicKey, publicOnly.PublicKey);
	}
}
