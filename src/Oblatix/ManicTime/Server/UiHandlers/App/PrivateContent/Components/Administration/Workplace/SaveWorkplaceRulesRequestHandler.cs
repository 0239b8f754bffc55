/*
 * Saves the administrator's workplace rules. It first checks that the caller may edit worktime
 * settings, then gets a settings updater: GetUpdaterAsync when multitenancy is enabled, otherwise
 * the global-scope one. Each submitted rule is turned into a WorkplaceRule, and the updater
 * commits the set. One bad IP address or rule type throws ArgumentValidationException before
 * SetWorkplaceRules is called, so nothing is committed. The updater is disposed whether or not the
 * commit succeeds.
 */
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Workplaces.Settings;
using Microsoft.Extensions.Logging;
using Oblatix.ManicTime.Shared.Multitenancy;

namespace Oblatix.ManicTime.Server.UiHandlers.App.PrivateContent.Components.Administration.Workplace
{
	/// <summary>
	/// Request handler for <see cref="SaveWorkplaceRulesRequest"/>.
	/// </summary>
	public class SaveWorkplaceRulesRequestHandler
		: IRequestHandler<SaveWorkplaceRulesRequest, Unit>
	{
		private readonly GlobalAppSettings _appSettings;
		private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
		private readonly IMultitenancySettings _multitenancySettings;
		private readonly ILogger<SaveWorkplaceRulesRequestHandler> _logger;

		/// <summary>
		/// Constructs an object of type <see cref="SaveWorkplaceRulesRequestHandler"/>.
		/// </summary>
		/// <param name="appSettings">Application settings access.</param>
		/// <param name="authorizationTokenAccessor">Authorization token accessor.</param>
		/// <param name="multitenancySettings">Multitenancy settings.</param>
		/// <param name="logger">Logger.</param>
		public SaveWorkplaceRulesRequestHandler(
			GlobalAppSettings appSettings,
			IAuthorizationTokenAccessor authorizationTokenAccessor,
			IMultitenancySettings multitenancySettings,
			ILogger<SaveWorkplaceRulesRequestHandler> logger)
		{
			_appSettings = appSettings;
			_authorizationTokenAccessor = authorizationTokenAccessor;
			_multitenancySettings = multitenancySettings;
			_logger = logger;
		}

		/// <inheritdoc />
		public async Task<Unit> Handle(SaveWorkplaceRulesRequest request, CancellationToken cancellationToken)
		{
			// Authorization runs before any updater is obtained, so an unauthorized call never
			// opens one.
			_authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditWorktimeSettings);
			var updater = _multitenancySettings.Enabled
				? await _appSettings.GetUpdaterAsync(cancellationToken).ConfigureAwait(false)
				: await _appSettings.GetUpdaterForGlobalScopeAsync(cancellationToken).ConfigureAwait(false);
			try
			{
				// ToArray forces the Select, so every rule is parsed and checked before
				// SetWorkplaceRules receives the array.
				updater.SetWorkplaceRules(request.Rules
					.Select(a => {
						// The parser yields both an address and a network for the rule, and
						// failures are passed the logger.
						if (!WorkplaceSettingsFormatter.TryParseIpAddress(a.IpAddress, out var parsedIpAddress, out var parsedNetwork, _logger))
						{
							throw new ArgumentValidationException("Could not parse ip Address " + a.IpAddress);
						}
						var ruleType = WorkplaceSettingsFormatter.ParseWorkplaceRuleType(a.RuleType);
						if(!ruleType.HasValue)
						{
							throw new ArgumentValidationException("Rule type not correct: " + a.RuleType);
						}
						// The null-forgiving operator relies on TryParseIpAddress having returned
						// true just above.
						return new WorkplaceRule(ruleType.Value, parsedIpAddress!, parsedNetwork, a.Workplace);
					}).ToArray());

				// Commit is reached only when every rule converted without throwing.
				await updater.CommitAsync(cancellationToken).ConfigureAwait(false);
				return Unit.Value;
			}
			finally
			{
				(updater as IDisposable)?.Dispose();
			}
		}
	}
}
