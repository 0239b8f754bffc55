using System.Net;
using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Shared.AppSettings;

namespace Oblatix.ManicTime.Shared.Workplaces.Settings;

/// <summary>
/// Which IP of a computer a rule looks at: Remote, the external IP; Office, the local IP.
/// </summary>
public enum WorkplaceRuleType
{
	Remote,
	Office
}

/// <summary>
/// A workplace rule as the UI and the settings (key "workplace.rules") hold it.
/// </summary>
/// <param name="IpAddress">An IP address, or a network in CIDR form.</param>
/// <param name="RuleType">"ExternalIp" or "LocalIp".</param>
/// <param name="Workplace">"Office" or "Remote".</param>
public record WorkplaceRuleSettingsModel(string IpAddress, string RuleType, string Workplace);

/// <summary>
/// Computer usage whose IP of the rule's type is the address, or within the network, happens at the workplace.
/// </summary>
public record WorkplaceRule(WorkplaceRuleType RuleType, IPAddress IpAddress, IPNetwork? Network, string Workplace)
{
	public bool Matches(string? localIp, string? externalIp) =>
		IPAddress.TryParse(RuleType == WorkplaceRuleType.Office ? localIp : externalIp, out var ip)
		&& (Network?.Contains(ip) ?? ip.Equals(IpAddress));
}

public static class WorkplaceSettingsFormatter
{
	public static bool TryParseIpAddress(string? ipAddress, out IPAddress? address, out IPNetwork? network, ILogger? logger)
	{
		address = null;
		network = null;
		if (ipAddress?.Contains('/') == true && IPNetwork.TryParse(ipAddress, out var parsedNetwork))
		{
			network = parsedNetwork;
			address = parsedNetwork.BaseAddress;
		}
		else if (IPAddress.TryParse(ipAddress, out var parsedAddress))
		{
			address = parsedAddress;
		}
		else
		{
			logger?.LogDebug("Not an IP address or network: {IpAddress}", ipAddress);
		}
		return address != null;
	}

	public static WorkplaceRuleType? ParseWorkplaceRuleType(string? ruleType) =>
		ruleType?.ToLowerInvariant() switch
		{
			"externalip" => WorkplaceRuleType.Remote,
			"localip" => WorkplaceRuleType.Office,
			_ => null
		};

	public static string FormatWorkplaceRuleType(WorkplaceRuleType ruleType) => ruleType == WorkplaceRuleType.Remote ? "ExternalIp" : "LocalIp";
}

public static class WorkplaceSettingsExtensions
{
	private const string Key = "workplace.rules";

	public static void SetWorkplaceRules(this GlobalAppSettingsUpdater updater, WorkplaceRule[] rules) =>
		updater.Set(Key, rules.Select(a => new WorkplaceRuleSettingsModel(
			a.Network?.ToString() ?? a.IpAddress.ToString(), WorkplaceSettingsFormatter.FormatWorkplaceRuleType(a.RuleType), a.Workplace)));

	public static WorkplaceRule[] GetWorkplaceRules(this IGlobalAppSettingsSnapshot snapshot) =>
		(snapshot.Get<WorkplaceRuleSettingsModel[]>(Key) ?? [])
		.Select(a =>
		{
			WorkplaceSettingsFormatter.TryParseIpAddress(a.IpAddress, out var address, out var network, null);
			return new WorkplaceRule(WorkplaceSettingsFormatter.ParseWorkplaceRuleType(a.RuleType)!.Value, address!, network, a.Workplace);
		})
		.ToArray();
}
