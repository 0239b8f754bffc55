using System.Security.Cryptography;
using System.Text;
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.License.Infralution;
using Oblatix.ManicTime.Server.Licensing;

namespace Oblatix.ManicTime.Server;

/// <summary>
/// Verifies licence keys against the product's licence parameters (LicenseParameters.xml, the public part only).
/// A key is hexadecimal: a marker byte (1: made with SHA1, 2: SHA256), the expiry, the free-upgrade expiry
/// (day numbers, 0 for none), the number of users, then the RSA signature of all that with the product and licence name.
/// </summary>
internal class ClientSettingsService
{
	private const byte Sha1Marker = 1;
	private const int PayloadLength = 13;

	private readonly ProfileConfig _parameters = new();
	private readonly TimeProvider _timeProvider;

	public ClientSettingsService(TimeProvider timeProvider)
	{
		_timeProvider = timeProvider;
		using var stream = typeof(ClientSettingsService).Assembly.GetManifestResourceStream("LicenseParameters.xml")!;
		_parameters.LoadFromXml(new StreamReader(stream).ReadToEnd());
	}

	/// <summary>
	/// The licence details of a key that verifies, else null. Throws <see cref="SHA1EncryptionNotSupportedException"/> for a key made with SHA1.
	/// </summary>
	public ReportFilter? ParseKey(string? licenseName, string? licenseKey)
	{
		byte[] bytes;
		try
		{
			bytes = CharByteDecoder.Decode(licenseKey ?? "");
		}
		catch (ArgumentException)
		{
			return null;
		}

		if (bytes.Length <= PayloadLength)
			return null;
		if (bytes[0] == Sha1Marker)
			throw new SHA1EncryptionNotSupportedException("Licence keys made with SHA1 are not supported.");

		var payload = bytes[..PayloadLength];
		var signed = _parameters.PublicKey.Concat(Encoding.UTF8.GetBytes(new FixedNameProvider().GetName() + "\n" + licenseName)).Concat(payload).ToArray();
		if (!_parameters.SigningKey.VerifyData(signed, bytes[PayloadLength..], HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1))
			return null;

		var expiry = BitConverter.ToInt32(payload, 1);
		var freeUpgradeExpiry = BitConverter.ToInt32(payload, 5);
		var today = DateOnly.FromDateTime(_timeProvider.GetUtcNow().UtcDateTime);
		return new ReportFilter(
			expiry != 0 && DateOnly.FromDayNumber(expiry) < today,
			freeUpgradeExpiry == 0 ? null : DateOnly.FromDayNumber(freeUpgradeExpiry),
			BitConverter.ToInt32(payload, 9),
			LicenseKeyHashGenerator.GenerateHash(licenseKey!));
	}

	public ReportFilter? ValidateLicense(string? licenseName, string? licenseKey) => ParseKey(licenseName, licenseKey);

	public ReportFilter? TryParseAndValidateLicense(string? licenseName, string? licenseKey) => ParseKey(licenseName, licenseKey);
}
