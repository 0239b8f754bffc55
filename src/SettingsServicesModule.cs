using Autofac;

public class SettingsServicesModule : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		builder.RegisterType<LicenseStatusProvider>().SingleInstance();
		builder.RegisterType<LicenseSettingsUpdater>().SingleInstance();
	}
}
