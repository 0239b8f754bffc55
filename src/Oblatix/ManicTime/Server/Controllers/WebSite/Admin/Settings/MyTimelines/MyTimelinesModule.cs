/*
 * Registers the service with Autofac, so each lifetime scope shares one instance.
 */
using Autofac;

namespace Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.MyTimelines;

public class MyTimelinesModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<MyTimelinesControllerService>().InstancePerLifetimeScope();
    }
}
