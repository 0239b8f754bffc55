using System.Diagnostics;

namespace Oblatix.ManicTime.Shared.Profiling;

/// <summary>
/// Times a piece of work as an activity (seen by Application Insights and other listeners).
/// </summary>
public static class Profiler
{
	private static readonly ActivitySource Source = new("Oblatix.ManicTime.Server");

	public static IDisposable? Task(string name, string? details = null)
	{
		var activity = Source.StartActivity(name);
		if (details != null)
			activity?.SetTag("details", details);
		return activity;
	}
}
