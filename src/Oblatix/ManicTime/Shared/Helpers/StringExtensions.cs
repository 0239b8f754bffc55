namespace Oblatix.ManicTime.Shared.Helpers;

public static class StringExtensions
{
	public static bool EqualsIgnoringCase(this string? value, string? other) =>
		string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
}

public static class ListExtensions
{
	public static void RemoveRange<T>(this List<T> list, IEnumerable<T> items)
	{
		foreach (var item in items)
			list.Remove(item);
	}
}
