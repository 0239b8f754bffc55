/*
 * Holds the server's settings in memory as a snapshot loaded from settings.json, and changes them
 * through updaters. An updater takes a one-slot semaphore and edits a deep copy of the values.
 * CommitAsync writes the file, swaps the snapshot and notifies subscribers. Disposing the updater
 * is what releases the semaphore. Readers never wait for that lock; every scope and tenant id gets
 * the same current snapshot.
 */
using System.Reactive.Subjects;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Oblatix.ManicTime.Shared.AppSettings;

/// <summary>
/// A read-only copy of the server's settings (DataDir/settings.json).
/// </summary>
public interface IGlobalAppSettingsSnapshot
{
	string DataDirectory { get; }

	bool Multitenancy { get; }

	JObject Values { get; }
}

internal record GlobalAppSettingsSnapshot(string DataDirectory, bool Multitenancy, JObject Values) : IGlobalAppSettingsSnapshot;

/// <summary>
/// The server's settings: one JSON object in DataDir/settings.json. While multitenancy is off,
/// the tenant scope and the global scope are the same settings.
/// </summary>
public class GlobalAppSettings : IObservable<IGlobalAppSettingsSnapshot>
{
	private readonly string _path;
	private readonly SemaphoreSlim _updaterLock = new(1, 1);
	private readonly Subject<IGlobalAppSettingsSnapshot> _changes = new();
	private IGlobalAppSettingsSnapshot _current;

	public GlobalAppSettings(string dataDir, bool multitenancyEnabled)
	{
		_path = Path.Combine(dataDir, "settings.json");
		// A missing file starts with empty settings. Content that is not a JSON object makes
		// JObject.Parse throw, so construction fails.
		var values = File.Exists(_path) ? JObject.Parse(File.ReadAllText(_path)) : new JObject();
		_current = new GlobalAppSettingsSnapshot(dataDir, multitenancyEnabled, values);
	}

	/// <summary>
	/// tenantId and noCache do not change the result; every caller gets the one current snapshot.
	/// </summary>
	public IGlobalAppSettingsSnapshot GetSnapshot(string? tenantId = null, bool noCache = false) => _current;

	public IGlobalAppSettingsSnapshot GetSnapshotForGlobalScope(string? tenantId = null, bool noCache = false) => _current;

	public Task<GlobalAppSettingsUpdater> GetUpdaterAsync(CancellationToken cancellationToken) => GetUpdaterForGlobalScopeAsync(cancellationToken);

	public async Task<GlobalAppSettingsUpdater> GetUpdaterForGlobalScopeAsync(CancellationToken cancellationToken)
	{
		// The slot stays taken until the returned updater is disposed. A second caller waits here,
		// or gets OperationCanceledException when its token is cancelled.
		await _updaterLock.WaitAsync(cancellationToken).ConfigureAwait(false);
		// The deep clone keeps uncommitted edits out of the snapshot that readers see.
		return new GlobalAppSettingsUpdater(this, (JObject)_current.Values.DeepClone());
	}

	public IDisposable Subscribe(IObserver<IGlobalAppSettingsSnapshot> observer) => _changes.Subscribe(observer);

	internal async Task CommitAsync(JObject values, CancellationToken cancellationToken)
	{
		Directory.CreateDirectory(_current.DataDirectory);
		// The file is written before the snapshot is swapped, so if the write throws, the
		// in-memory settings stay as they were.
		await File.WriteAllTextAsync(_path, values.ToString(Formatting.Indented), cancellationToken).ConfigureAwait(false);
		// The values are cloned again so that later edits through the same updater do not change
		// the published snapshot.
		_current = new GlobalAppSettingsSnapshot(_current.DataDirectory, _current.Multitenancy, (JObject)values.DeepClone());
		// Subscribers are notified on the committing caller's path, before CommitAsync completes.
		_changes.OnNext(_current);
	}

	internal void Release() => _updaterLock.Release();
}

/// <summary>
/// Edits a copy of the settings; <see cref="CommitAsync"/> writes them. Only one updater is open at a time.
/// </summary>
public class GlobalAppSettingsUpdater : IDisposable
{
	private readonly GlobalAppSettings _settings;
	/// <summary>
	/// Guards Release, because a second Release would either free a slot another updater now holds
	/// or throw SemaphoreFullException.
	/// </summary>
	private bool _disposed;

	internal GlobalAppSettingsUpdater(GlobalAppSettings settings, JObject values)
	{
		_settings = settings;
		Values = values;
	}

	public JObject Values { get; }

	public T? Get<T>(string path) => Values.Get<T>(path);

	/// <summary>
	/// Sets the value at a dotted path (e.g. "screenshots.enabled").
	/// </summary>
	public void Set(string path, object? value)
	{
		// Walks the dotted path. For example, Set("a.b.c", 1) on {"a":5} gives
		// {"a":{"b":{"c":1}}}.
		var parts = path.Split('.');
		var parent = Values;
		foreach (var part in parts[..^1])
		{
			// Any part holding a non-object value is overwritten with an empty object, and that
			// value is lost.
			if (parent[part] is not JObject child)
				parent[part] = child = new JObject();
			parent = child;
		}
		parent[parts[^1]] = value == null ? JValue.CreateNull() : JToken.FromObject(value, JsonSerializer.Create(JsonFileStore<object>.SerializerSettings));
	}

	/// <summary>
	/// Committing does not release the lock; the updater must still be disposed.
	/// </summary>
	public Task CommitAsync(CancellationToken cancellationToken) => _settings.CommitAsync(Values, cancellationToken);

	public void Dispose()
	{
		if (_disposed) return;
		_disposed = true;
		_settings.Release();
	}
}

public static class GlobalAppSettingsSnapshotExtensions
{
	public static T? Get<T>(this IGlobalAppSettingsSnapshot snapshot, string path) => snapshot.Values.Get<T>(path);

	internal static T? Get<T>(this JObject values, string path)
	{
		// SelectToken reads a dotted path as nested properties, the same layout that Set writes.
		var token = values.SelectToken(path);
		// A missing value and a JSON null both give default(T), for example null for a reference
		// type or 0 for int.
		return token == null || token.Type == JTokenType.Null ? default : token.ToObject<T>(JsonSerializer.Create(JsonFileStore<object>.SerializerSettings));
	}

	public static string DataDir(this IGlobalAppSettingsSnapshot snapshot) => snapshot.DataDirectory;

	public static bool MultitenancyEnabled(this IGlobalAppSettingsSnapshot snapshot) => snapshot.Multitenancy;
}
