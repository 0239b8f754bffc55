/*
 * Registers the license status provider, the license settings updater and the client settings
 * service with Autofac, each as one shared instance per container.
 */
using Autofac;
using Oblatix.ManicTime.Server;

public class SettingsServicesModule : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		builder.RegisterType<LicenseStatusProvider>().SingleInstance();
		builder.RegisterType<LicenseSettingsUpdater>().SingleInstance();
		builder.RegisterType<ClientSettingsService>().SingleInstance();
	}
}
