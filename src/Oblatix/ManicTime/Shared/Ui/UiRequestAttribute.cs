namespace Oblatix.ManicTime.Shared.Ui;

public enum UiRequestAccess
{
	CanDetermineUser,
	Manager,
	EditWorktimeSettings
}

/// <summary>
/// Marks a request that the UI may send to ui-api/request/{RequestName}, and the access it needs.
/// </summary>
[AttributeUsage(AttributeTargets.Class)]
public class UiRequestAttribute(UiRequestAccess access) : Attribute
{
	public UiRequestAccess Access { get; } = access;
}
