/*
 * Whether multitenancy is enabled, as an interface and a plain record.
 */
namespace Oblatix.ManicTime.Shared.Multitenancy;

public interface IMultitenancySettings
{
	bool Enabled { get; }
}

public record MultitenancySettings(bool Enabled) : IMultitenancySettings;
