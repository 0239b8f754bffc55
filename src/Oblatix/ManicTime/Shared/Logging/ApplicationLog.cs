/*
 * Writes informational messages to the System.Diagnostics trace listeners.
 */
using System.Diagnostics;

namespace Oblatix.ManicTime.Shared.Logging;

public static class ApplicationLog
{
	public static void WriteInfo(string message) => Trace.TraceInformation(message);
}
