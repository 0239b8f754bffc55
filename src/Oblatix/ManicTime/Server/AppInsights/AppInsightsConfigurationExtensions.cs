/*
 * Sets up Application Insights sampling from AppInsightsSamplingSettings when the percentage lies
 * between 0 and 100. If any exclusion is configured, the extended processor goes into the
 * telemetry processor chain first, followed by the standard sampling processor. The chain is then
 * built and the applied settings are logged as JSON.
 */
using Oblatix.ManicTime.Shared;
using Microsoft.ApplicationInsights.AspNetCore.Extensions;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Oblatix.ManicTime.Server.AppInsights;

public static class AppInsightsConfigurationExtensions
{
	/// <summary>
	/// Configures AppInsights sampling.
	/// </summary>
	public static IApplicationBuilder ConfigureAppInsights(this IApplicationBuilder app)
	{
		var settings = app.ApplicationServices.GetService<IOptions<AppInsightsSamplingSettings>>()!.Value;

		// A null Percentage fails both comparisons, so sampling is left unconfigured; the later
		// Percentage!.Value relies on this check.
		if (settings.Percentage >= 0 && settings.Percentage <= 100)
		{
			var telemetryProcessorChainBuilder = app.ApplicationServices.GetService<TelemetryConfiguration>()!.DefaultTelemetrySink.TelemetryProcessorChainBuilder;

			if (settings.ExcludedCategories is not null || settings.ExcludedMinSeverityLevel is not null)
			{
				telemetryProcessorChainBuilder.Use(a => new ExtendedSamplingTelemetryProcessor(a, settings.ExcludedCategories, settings.ExcludedMinSeverityLevel));
			}

			// Excluded types are joined into one list, so ["Event","Exception"] becomes
			// "Event,Exception".
			var excludedTypes = settings.ExcludedTypes == null ? null : string.Join(",", settings.ExcludedTypes);
			telemetryProcessorChainBuilder.UseSampling(settings.Percentage!.Value, excludedTypes);
			telemetryProcessorChainBuilder.Build();

			var logger = app.ApplicationServices.GetService<ILoggerFactory>()!.CreateLogger(typeof(AppInsightsConfigurationExtensions).FullName!);
			logger.LogInformation("Sampling enabled: " + settings.ToJson());
		}

		return app;
	}
}
