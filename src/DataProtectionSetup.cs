/*
 * On non-Windows hosts, this sets up data protection so the framework's XML encryptor is replaced
 * by a pass-through, and keys are persisted through the repository resolved from the Autofac
 * container. Windows keeps the defaults.
 */
using System;
using Autofac;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.XmlEncryption;
using Microsoft.Extensions.DependencyInjection;

internal static class DataProtectionSetup
{
	public static void AddDataProtectionKeyManagement(this IServiceCollection services, IContainer container)
	{
		// On non-Windows platforms, store the keys in the data dir
		if (OperatingSystem.IsWindows()) return;

		services.AddDataProtection()
			.AddKeyManagementOptions(options =>
			{
				options.XmlEncryptor = new NullXmlEncryptor();
				options.XmlRepository = container.Resolve<FileXmlRepository>();
			});
	}
}
