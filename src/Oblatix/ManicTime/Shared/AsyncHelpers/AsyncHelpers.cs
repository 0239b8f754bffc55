using System.Collections.Concurrent;
using System.Collections.Immutable;

namespace Oblatix.ManicTime.Shared.AsyncHelpers;

/// <summary>
/// One holder at a time for each key.
/// </summary>
public class AsyncLockWithKey(bool keysIgnoreCase)
{
	/// <summary>
	/// One semaphore per key, never removed, compared by case as the constructor says.
	/// </summary>
	private readonly ConcurrentDictionary<string, SemaphoreSlim> _locks = new(keysIgnoreCase ? StringComparer.OrdinalIgnoreCase : StringComparer.Ordinal);

	public async Task<IDisposable> LockAsync(string key, CancellationToken cancellationToken = default)
	{
		var semaphore = _locks.GetOrAdd(key, _ => new SemaphoreSlim(1, 1));
		// If cancelled while waiting, this throws and nothing is held.
		await semaphore.WaitAsync(cancellationToken).ConfigureAwait(false);
		return new Releaser(semaphore);
	}

	private sealed class Releaser(SemaphoreSlim semaphore) : IDisposable
	{
		public void Dispose() => semaphore.Release();
	}
}

public static class AsyncEnumerableExtensions
{
	/// <summary>
	/// Runs the action for each item, one after the other.
	/// </summary>
	public static async Task SelectAsync<T>(this IEnumerable<T> source, Func<T, Task> action)
	{
		foreach (var item in source)
			await action(item).ConfigureAwait(false);
	}

	/// <summary>
	/// Completes at once on the calling thread.
	/// </summary>
	public static Task<ImmutableList<T>> ToImmutableListAsync<T>(this IEnumerable<T> source, CancellationToken cancellationToken) =>
		Task.FromResult(source.ToImmutableList());
}
