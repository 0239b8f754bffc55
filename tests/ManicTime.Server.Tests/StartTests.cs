/*
 * Checks sign-in, persistence of the data-protection key across a restart, and the sampling
 * telemetry processor. The HTTP tests post to the login and request endpoints and read status
 * codes. The key test reopens the stored key with FileXmlRepository. The sampling test runs four
 * items through the processor, with a sink that discards them as the next processor.
 */
using System.Net;
using System.Xml.Linq;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.Extensions.Logging.Abstractions;
using Oblatix.ManicTime.Server.AppInsights;
using Oblatix.ManicTime.Shared.AppSettings;

namespace ManicTime.Server.Tests;

public class StartTests
{
	[Fact]
	public async Task TheFirstAdministratorSignsInAndAWrongPasswordOrNoCookieIsRefused()
	{
		using var server = new TestServer();
		var client = server.CreateClient();

		// Without a sign-in cookie a request is refused before the request name matters.
		Assert.Equal(HttpStatusCode.Unauthorized, (await server.RequestAsync(client, "WorkplaceRuleIpValidationRequest", new { })).StatusCode);
		Assert.Equal(HttpStatusCode.Unauthorized, (await server.LoginAsync(client, password: "wrong")).StatusCode);
		Assert.Equal(HttpStatusCode.Unauthorized, (await server.LoginAsync(client, "nobody@example.com")).StatusCode);
		Assert.Equal(HttpStatusCode.OK, (await server.LoginAsync(client)).StatusCode);
		// Once signed in, an unknown request name gives NotFound.
		Assert.Equal(HttpStatusCode.NotFound, (await server.RequestAsync(client, "NoSuchRequest", new { })).StatusCode);
	}

	[Fact]
	public async Task TheDataProtectionKeyIsStoredEncryptedAndTheCookieOutlivesARestart()
	{
		string dataDir;
		string cookie;
		using (var server = new TestServer())
		{
			dataDir = server.DataDir;
			// Cookies are not handled automatically, so the Set-Cookie header can be read;
			// splitting at ';' keeps only name=value.
			var client = server.CreateClient(new() { HandleCookies = false });
			var login = await server.LoginAsync(client);
			cookie = login.Headers.GetValues("Set-Cookie").Single().Split(';')[0];
		}

		var keyFile = Directory.GetFiles(Path.Combine(dataDir, "keys"), "*.xml").Single();
		// The stored key file does not load as plain XML. The repository reads it back as a "key"
		// element.
		Assert.Throws<System.Xml.XmlException>(() => XElement.Load(keyFile));
		var repository = new FileXmlRepository(new GlobalAppSettings(dataDir, false).GetSnapshot(), NullLoggerFactory.Instance);
		Assert.Equal("key", repository.GetAllElements().Single().Name.LocalName);

		using var restarted = new TestServer(dataDir);
		var again = restarted.CreateClient(new() { HandleCookies = false });
		again.DefaultRequestHeaders.Add("Cookie", cookie);
		// NotFound rather than Unauthorized shows the old cookie still authenticates after the
		// restart.
		Assert.Equal(HttpStatusCode.NotFound, (await restarted.RequestAsync(again, "NoSuchRequest", new { })).StatusCode);
	}

	private class Sink : ITelemetryProcessor
	{
		public void Process(ITelemetry item) { }
	}

	[Fact]
	public void SamplingKeepsEveryTraceAtTheExcludedSeverityAndEveryItemOfAnExcludedCategory()
	{
		// Categories starting with "Oblatix.Keep" are excluded from sampling, and Warning is the
		// severity given.
		var processor = new ExtendedSamplingTelemetryProcessor(new Sink(), ["Oblatix.Keep"], SeverityLevel.Warning);
		var error = new TraceTelemetry("e", SeverityLevel.Error);
		var info = new TraceTelemetry("i", SeverityLevel.Information);
		var kept = new RequestTelemetry();
		kept.Properties["CategoryName"] = "Oblatix.Keep.Something";
		var other = new RequestTelemetry();
		other.Properties["CategoryName"] = "Other";
		var items = new ISupportSampling[] { error, info, kept, other };

		foreach (var item in items)
		{
			item.SamplingPercentage = 10;
			processor.Process((ITelemetry)item);
		}

		// The Error trace and the request in the excluded category are raised to 100%. The
		// Information trace and the "Other" request keep 10%.
		Assert.Equal([100, 10, 100, 10], items.Select(a => a.SamplingPercentage));
	}
}
