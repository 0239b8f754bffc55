using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Oblatix.ManicTime.Shared;

/// <summary>
/// Keeps the records of one database in one JSON file of the data directory.
/// </summary>
public class JsonFileStore<T> where T : new()
{
	public static readonly JsonSerializerSettings SerializerSettings = new()
	{
		ContractResolver = new CamelCasePropertyNamesContractResolver(),
		Formatting = Formatting.Indented,
		NullValueHandling = NullValueHandling.Ignore
	};

	private readonly string _path;
	/// <summary>
	/// This lock covers reads and writes through this instance only. Another instance on the same
	/// file does not share it.
	/// </summary>
	private readonly SemaphoreSlim _lock = new(1, 1);

	public JsonFileStore(string dataDir, string fileName)
	{
		_path = Path.Combine(dataDir, fileName);
	}

	/// <summary>
	/// Reads the records, waiting for a change being written.
	/// </summary>
	public T Read()
	{
		_lock.Wait();
		try
		{
			return ReadFile();
		}
		finally
		{
			_lock.Release();
		}
	}

	private T ReadFile()
	{
		// A missing file or a file holding JSON null both give a new T.
		return File.Exists(_path)
			? JsonConvert.DeserializeObject<T>(File.ReadAllText(_path), SerializerSettings) ?? new T()
			: new T();
	}

	/// <summary>
	/// Reads the file, changes its records and writes them back, one change at a time.
	/// </summary>
	public async Task<TResult> UpdateAsync<TResult>(Func<T, TResult> update, CancellationToken cancellationToken)
	{
		await _lock.WaitAsync(cancellationToken).ConfigureAwait(false);
		try
		{
			var data = ReadFile();
			var result = update(data);
			// The data is written even when unchanged. If the update throws, nothing is written
			// and the lock is still released.
			Write(data);
			return result;
		}
		finally
		{
			_lock.Release();
		}
	}

	private void Write(T data)
	{
		// Creates the data directory on the first write.
		Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
		File.WriteAllText(_path, JsonConvert.SerializeObject(data, SerializerSettings));
	}
}

public static class JsonExtensions
{
	public static string ToJson(this object value) => JsonConvert.SerializeObject(value, JsonFileStore<object>.SerializerSettings);
}
