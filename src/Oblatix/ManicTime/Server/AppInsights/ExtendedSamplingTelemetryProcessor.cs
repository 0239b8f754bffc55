/*
 * A telemetry processor that runs ahead of the sampling processor and gives chosen items a
 * sampling percentage of 100. This applies to items that support sampling and are either traces at
 * or above the configured severity or carry a CategoryName property starting with an excluded
 * prefix. Every item, marked or not, is then handed to the next processor.
 */
using System;
using Oblatix.ManicTime.Shared.Helpers;
using System.Linq;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;

namespace Oblatix.ManicTime.Server.AppInsights;

public class ExtendedSamplingTelemetryProcessor : ITelemetryProcessor
{
	private readonly ITelemetryProcessor _next;

	private readonly string[]? _excludedCategories;

	private readonly SeverityLevel? _excludedMinSeverityLevel;

	public ExtendedSamplingTelemetryProcessor(ITelemetryProcessor next, string[]? excludedCategories, SeverityLevel? excludedMinSeverityLevel)
	{
		_next = next ?? throw new ArgumentNullException(nameof(next));
		_excludedCategories = excludedCategories;
		_excludedMinSeverityLevel = excludedMinSeverityLevel;
	}

	public void Process(ITelemetry telemetry)
	{
		if (telemetry is ISupportSampling samplingItem)
		{
			if (IsExcludedSeverityLevel(telemetry) || IsExcludedCategory(telemetry))
			{
				samplingItem.SamplingPercentage = 100;
			}
		}

		_next.Process(telemetry);
	}

	private bool IsExcludedSeverityLevel(ITelemetry telemetry)
	{
		// Only traces are checked; with a minimum of Warning, traces at Warning, Error and
		// Critical match.
		if (_excludedMinSeverityLevel != null && telemetry is TraceTelemetry trace && trace.SeverityLevel >= _excludedMinSeverityLevel)
		{
			return true;
		}

		return false;
	}

	private bool IsExcludedCategory(ITelemetry telemetry)
	{
		if (_excludedCategories is not null && _excludedCategories.Any())
		{
			if (telemetry is ISupportProperties props && props.Properties.TryGetValue("CategoryName", out string categoryName) && !string.IsNullOrWhiteSpace(categoryName))
			{
				// Prefix match ignoring case: the excluded entry "Microsoft.AspNetCore" matches
				// the category "microsoft.aspnetcore.Hosting".
				return _excludedCategories.Any(c => categoryName.StartsWith(c, System.StringComparison.OrdinalIgnoreCase));
			}
		}

		return false;
	}
}
