/// <summary>
/// The licensing code's strings, looked up by id.
/// </summary>
internal static class StringResources
{
	private const string Trial = "trial";
	private const string Separator = "|";

	private static readonly Dictionary<int, string> Strings = new()
	{
		[10252] = "value",
		[10256] = "The tier is out of range.",
		[10297] = Trial,
		[10345] = Trial,
		[10327] = Separator,
		[10363] = Separator,
		[10620] = "Unexpected element {0} in the licence parameters.",
		[10707] = "LicenseParameters",
		[10321] = "Name", [10742] = "Name",
		[10472] = "Description", [10746] = "Description",
		[10341] = "SigningKey", [11786] = "SigningKey",
		[10488] = "PublicKey", [11823] = "PublicKey",
		[10504] = "PrivateKey", [11806] = "PrivateKey",
		[10359] = "Tier", [11839] = "Tier",
		[10521] = "IsActive", [11843] = "IsActive",
		[10585] = "Kind", [11871] = "Kind",
		[10606] = "IsDefault", [11884] = "IsDefault",
		[11073] = "ManicTime Server",
	};

	public static string ywm(int id) => Strings[id];
}

/// <summary>
/// The licensing code's numbers, looked up by id.
/// </summary>
internal static class StateMixer
{
	public static int yws(int id) => id switch
	{
		2 => (int)System.Xml.XmlNodeType.Element, // also: IsDefault is true unless stored
		7 => 0, // the lowest and default tier
		8 => 9, // the highest tier
		9 => 1, // rank of a profile that is not the default
		10 => 0, // rank of the default profile
		_ => throw new ArgumentOutOfRangeException(nameof(id))
	};
}

internal enum EntryKind
{
	Product
}

internal static class KeyHelper
{
	public static System.Security.Cryptography.RSACryptoServiceProvider xal() => new(2048);

	/// <summary>
	/// Writes the RSA key as an element; the private part only when full.
	/// </summary>
	public static void xad(System.Security.Cryptography.RSACryptoServiceProvider key, System.Xml.XmlWriter writer, string elementName, bool full) =>
		writer.WriteElementString(elementName, key.ToXmlString(full));

	/// <summary>
	/// Reads the RSA key element that <see cref="xad"/> wrote.
	/// </summary>
	public static void xae(System.Security.Cryptography.RSACryptoServiceProvider key, System.Xml.XmlReader reader, string elementName) =>
		key.FromXmlString(reader.ReadElementString(elementName));

	/// <summary>
	/// Reads a base64 element.
	/// </summary>
	public static byte[] xab(System.Xml.XmlReader reader, string elementName) =>
		Convert.FromBase64String(reader.ReadElementString(elementName));
}

internal static class ProfileLoader
{
	/// <summary>
	/// Derives the profile's public and private bytes from its description and tier.
	/// </summary>
	public static void wyx(ProfileConfig config)
	{
		var seed = System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes((config.Description ?? "") + config.Tier));
		config.PublicKey = seed[..16];
		config.PrivateKey = seed[16..];
	}
}
