/// <summary>
/// Represents a licence as either free or a paid key made of two trimmed parts, and converts it to
/// and from a single string through Format and Parse.
/// </summary>
internal record LicenseKey(LicenseType Kind, string First, string Second)
{
    public static readonly LicenseKey Empty = new LicenseKey(LicenseType.Free, null, null);

    /// <summary>
    /// Redeclaring the positional property trims whitespace when the record is built, and a null
    /// part stays null.
    /// </summary>
    public string First { get; } = First?.Trim();

    public string Second { get; } = Second?.Trim();

    public static LicenseKey Create(string first, string second)
    {
        return new LicenseKey(LicenseType.Paid, first, second);
    }

    public string Format()
    {
        if (Kind == LicenseType.Free)
        {
            return StringResources.ywm(10297);
        }
        if (Kind == LicenseType.Paid && !string.IsNullOrEmpty(First) && !string.IsNullOrEmpty(Second))
        {
            return First + StringResources.ywm(10327) + Second;
        }
        // A paid key with a null or empty part formats as an empty string.
        return string.Empty;
    }

    public static LicenseKey Parse(string value)
    {
        if (string.IsNullOrWhiteSpace(value))
        {
            return null;
        }
        if (value == StringResources.ywm(10345))
        {
            return new LicenseKey(LicenseType.Free, null, null);
        }
        // Only the first two pieces are used, so anything after a second separator is dropped.
        string[] parts = value.Split(StringResources.ywm(10363), System.StringSplitOptions.None);
        return new LicenseKey(LicenseType.Paid, parts[0], parts[1]);
    }
}
