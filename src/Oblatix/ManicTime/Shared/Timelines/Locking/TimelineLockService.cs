using Oblatix.ManicTime.Shared.AsyncHelpers;

namespace Oblatix.ManicTime.Shared.Timelines.Locking;

/// <summary>
/// One updater of a timeline at a time; the next waits, and past the timeout gets a <see cref="TimeoutException"/>.
/// </summary>
public class TimelineLockService
{
	private readonly AsyncLockWithKey _locks = new(false);

	public async Task<IDisposable> LockTimelineForUpdateAsync(TimelineKey timelineKey, TimeSpan timeout, CancellationToken cancellationToken)
	{
		using var timeoutCancellation = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);
		timeoutCancellation.CancelAfter(timeout);
		try
		{
			return await _locks.LockAsync(timelineKey.Key, timeoutCancellation.Token).ConfigureAwait(false);
		}
		catch (OperationCanceledException) when (!cancellationToken.IsCancellationRequested)
		{
			throw new TimeoutException($"Timeline {timelineKey.Key} is locked by another update.");
		}
	}
}
