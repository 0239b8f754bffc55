namespace Oblatix.ManicTime.Shared.Timelines.ChangeLogs.Schema;

/// <summary>
/// A schema of a change log, named by the entity type it holds.
/// </summary>
public record ChangeLogSchema(Type Type);

public static class ChangeLogSchemas
{
	public static readonly ChangeLogSchema Application = new(typeof(Application));
	public static readonly ChangeLogSchema Document = new(typeof(Document));
	public static readonly ChangeLogSchema ComputerUsage = new(typeof(ComputerUsage));
	public static readonly ChangeLogSchema Tag = new(typeof(Tag));
}

public class Application;

public class Document;

public class ComputerUsage;

public class Tag;

/// <summary>
/// The extra values of an entity, kept as XML.
/// </summary>
public class TextData;

/// <summary>
/// The values of an activity that its text data holds besides its own.
/// </summary>
public record ActivityChangeMetadata(bool IsOvernightActivity, int? RelatedActivityId, string? Notes);
