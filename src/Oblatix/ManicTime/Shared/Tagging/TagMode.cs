namespace Oblatix.ManicTime.Shared.Tagging;

/// <summary>
/// How imported tags meet the tags already there.
/// </summary>
public enum TagMode
{
	/// <summary>
	/// Added beside them.
	/// </summary>
	Add
}
