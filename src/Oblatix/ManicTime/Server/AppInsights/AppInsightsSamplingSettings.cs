/*
 * Holds optional Application Insights sampling settings; each property is nullable, so a value
 * left unset stays null.
 */
using System.Diagnostics.CodeAnalysis;
using Microsoft.ApplicationInsights.DataContracts;

namespace Oblatix.ManicTime.Server.AppInsights;

public class AppInsightsSamplingSettings
{
	public double? Percentage { get; set; }

	public string[]? ExcludedTypes { get; set; }

	public string[]? ExcludedCategories { get; set; }

	public SeverityLevel? ExcludedMinSeverityLevel { get; set; }
}
