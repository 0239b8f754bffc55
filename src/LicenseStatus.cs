internal enum LicenseType
{
	Free,
	Paid
}

internal enum LicenseKind
{
	OnPremise
}

internal record LicenseValidation(bool IsInvalid);

internal record LicenseInfo(LicenseKind Kind, string? WebApiKey);

/// <summary>
/// The licence held in this server's settings: the trial (<see cref="Free"/>) or a verified key.
/// </summary>
internal class LicenseStatus(LicenseKey sourceData, ReportFilter freeUpgradeInfo)
{
	public const int TrialUserLimit = 10;

	public static readonly LicenseStatus Free = new(LicenseKey.Empty, new ReportFilter(false, null, TrialUserLimit, null));

	public LicenseKey SourceData { get; } = sourceData;

	/// <summary>
	/// Enabled = expired, StartDate = the free-upgrade expiry, Limit = the licensed number of users, Label = the key's hash.
	/// </summary>
	public ReportFilter FreeUpgradeInfo { get; } = freeUpgradeInfo;

	public LicenseValidation Validation => new(FreeUpgradeInfo.Enabled);

	public LicenseInfo License => new(LicenseKind.OnPremise, null);
}
