/*
 * Helpers for case-insensitive comparison, removing items from a list, changing the case of a
 * first letter, and date conversion.
 */
namespace Oblatix.ManicTime.Shared.Helpers;

public static class StringExtensions
{
	/// <summary>
	/// The comparison is ordinal, so two nulls are equal and culture rules do not apply.
	/// </summary>
	public static bool EqualsIgnoringCase(this string? value, string? other) =>
		string.Equals(value, other, StringComparison.OrdinalIgnoreCase);
}

public static class ListExtensions
{
	public static void RemoveRange<T>(this List<T> list, IEnumerable<T> items)
	{
		// Remove drops only the first match for each item, so a duplicate stays in the list unless
		// items repeats it.
		foreach (var item in items)
			list.Remove(item);
	}
}

public static class CaseExtensions
{
	/// <summary>
	/// Only the first character changes: "UserId" becomes "userId".
	/// </summary>
	public static string ToCamelCase(this string value) => value.Length == 0 ? value : char.ToLowerInvariant(value[0]) + value[1..];

	public static string ToPascalCase(this string value) => value.Length == 0 ? value : char.ToUpperInvariant(value[0]) + value[1..];
}

public static class DateTimeExtensions
{
	public static DateOnly ToDateOnly(this DateTime value) => DateOnly.FromDateTime(value);
}
