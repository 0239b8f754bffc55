/*
 * Registers WindowsActiveDirectoryApi as the single shared IActiveDirectoryApi on Windows only;
 * elsewhere nothing is registered. The builder is returned for chaining.
 */
using System;
using Autofac;

namespace Oblatix.ManicTime.Server.ActiveDirectory;

public static class ActiveDirectoryConfigurationExtensions
{
	public static ContainerBuilder RegisterActiveDirectory(this ContainerBuilder builder)
	{
		if (OperatingSystem.IsWindows())
		{
			builder.RegisterType<WindowsActiveDirectoryApi>().As<IActiveDirectoryApi>().SingleInstance();
		}

		return builder;
	}
}
