/*
 * Saves a license key into the global client settings. A paid key must first pass validation
 * through ClientSettingsService. The key is then stored as its formatted string under the
 * licensing entry, through an updater for the global scope.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.ClientSettings.Dto;
using Oblatix.ManicTime.Server.Requests;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;

internal class LicenseSettingsUpdater
{
	private readonly GlobalAppSettings _globalAppSettings;

	private readonly ClientSettingsService _clientSettingsService;

	public LicenseSettingsUpdater(GlobalAppSettings globalAppSettings, ClientSettingsService clientSettingsService)
	{
		_globalAppSettings = globalAppSettings;
		_clientSettingsService = clientSettingsService;
	}

	public async Task ApplyLicenseAsync(LicenseKey licenseKey, CancellationToken cancellationToken = default(CancellationToken))
	{
		// Only paid keys are validated, and all other kinds are stored without a check. A null
		// validation result throws before any settings are read or written.
		if (licenseKey.Kind == LicenseType.Paid)
		{
			ReportFilter validatedPolicy = _clientSettingsService.TryParseAndValidateLicense(licenseKey.First, licenseKey.Second);
			if (validatedPolicy == null)
			{
				throw new InvalidOperationException($"License on the front-end was {LicenseType.Paid}, but policy validation failed.");
			}
		}

		ClientSettingsLicensingDto licensingSettings = new ClientSettingsLicensingDto
		{
			License = licenseKey.Format()
		};

		// The updater is disposed when the block exits, including when the commit throws or is
		// cancelled.
		using (var updater = await _globalAppSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false))
		{
			var clientSettings = updater.GetClientSettings();
			// The record copy replaces only Global. Its licensing entry is keyed by the DTO type
			// name, and the other client settings stay as read.
			updater.SetClientSettings(clientSettings with
			{
				Global = new DynamicSettings(clientSettings.Global)
					.Update(nameof(ClientSettingsLicensingDto), licensingSettings)
					.Serialize()
			});

			await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
		}
	}
}
