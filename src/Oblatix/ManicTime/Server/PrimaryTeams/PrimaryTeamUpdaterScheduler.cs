using Microsoft.Extensions.Logging;

namespace Oblatix.ManicTime.Server.PrimaryTeams;

/// <summary>
/// Runs the <see cref="PrimaryTeamUpdater"/> once after a delay; a later schedule before it runs moves it. One run at a time.
/// </summary>
public class PrimaryTeamUpdaterScheduler(PrimaryTeamUpdater primaryTeamUpdater, ILogger<PrimaryTeamUpdaterScheduler> logger)
{
    private readonly SemaphoreSlim _running = new(1, 1);
    private CancellationTokenSource? _pending;

    public void Schedule(TimeSpan delay)
    {
        var pending = new CancellationTokenSource();
        Interlocked.Exchange(ref _pending, pending)?.Cancel();
        _ = RunAfterAsync(delay, pending.Token);
    }

    /// <summary>
    /// Cancels a pending run and waits for one in progress.
    /// </summary>
    public async Task StopAsync()
    {
        Interlocked.Exchange(ref _pending, null)?.Cancel();
        await _running.WaitAsync().ConfigureAwait(false);
        _running.Release();
    }

    private async Task RunAfterAsync(TimeSpan delay, CancellationToken cancellationToken)
    {
        try
        {
            await Task.Delay(delay, cancellationToken).ConfigureAwait(false);
            await _running.WaitAsync(cancellationToken).ConfigureAwait(false);
            try
            {
                await primaryTeamUpdater.UpdateAsync(CancellationToken.None).ConfigureAwait(false);
            }
            finally
            {
                _running.Release();
            }
        }
        catch (OperationCanceledException)
        {
        }
        catch (Exception e)
        {
            logger.LogError(e, "Updating primary teams failed");
        }
    }
}
