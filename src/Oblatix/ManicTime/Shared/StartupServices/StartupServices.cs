/*
 * Runs the registered startup services within the host's lifetime. On start, each one is awaited
 * in turn in enumeration order. On stop, they are awaited in reverse order.
 */
using Microsoft.Extensions.Hosting;

namespace Oblatix.ManicTime.Shared.StartupServices;

public enum StartupServiceStartResult
{
	Success
}

public interface IStartupService
{
	Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken);

	Task StopAsync(CancellationToken cancellationToken);
}

/// <summary>
/// Starts every registered <see cref="IStartupService"/> with the host and stops them when it stops.
/// </summary>
public class StartupServicesRunner(IEnumerable<IStartupService> startupServices) : IHostedService
{
	public async Task StartAsync(CancellationToken cancellationToken)
	{
		// When a service throws, the loop ends, so the services after it are not started.
		foreach (var service in startupServices)
			await service.StartAsync(cancellationToken).ConfigureAwait(false);
	}

	public async Task StopAsync(CancellationToken cancellationToken)
	{
		// Reverse enumerates the services again, so they should come back in the same order as at
		// start.
		foreach (var service in startupServices.Reverse())
			await service.StopAsync(cancellationToken).ConfigureAwait(false);
	}
}
