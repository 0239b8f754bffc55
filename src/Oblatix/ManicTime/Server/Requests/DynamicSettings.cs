using Newtonsoft.Json.Linq;
using Oblatix.ManicTime.Shared;

namespace Oblatix.ManicTime.Server.Requests;

/// <summary>
/// A JSON object held as a string, changed one key at a time.
/// </summary>
public class DynamicSettings(string? json)
{
	private readonly JObject _values = string.IsNullOrEmpty(json) ? new JObject() : JObject.Parse(json);

	public DynamicSettings Update(string key, object? value)
	{
		_values[key] = value == null ? JValue.CreateNull() : JToken.FromObject(value, Newtonsoft.Json.JsonSerializer.Create(JsonFileStore<object>.SerializerSettings));
		return this;
	}

	public string Serialize() => _values.ToString(Newtonsoft.Json.Formatting.None);
}
