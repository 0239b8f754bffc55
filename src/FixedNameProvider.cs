/// <summary>
/// Returns a name read from the string resources at one fixed index.
/// </summary>
internal class FixedNameProvider
{
	public string GetName()
	{
		return StringResources.ywm(11073);
	}
}
