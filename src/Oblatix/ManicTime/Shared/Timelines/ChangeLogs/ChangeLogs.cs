namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs;

/// <summary>
/// The values of an entity of a timeline's change log, without the null ones.
/// </summary>
public class EntityValues(IReadOnlyDictionary<string, object> values)
{
	public IReadOnlyDictionary<string, object> Values { get; } = values;

	public static EntityValues CreateNonNullValues(params KeyValuePair<string, object>[] values) =>
		new(values.Where(a => a.Value != null).ToDictionary(a => a.Key, a => a.Value));
}

/// <summary>
/// A change of a timeline's change log, and the entity it made.
/// </summary>
public record Change(int EntityId);
