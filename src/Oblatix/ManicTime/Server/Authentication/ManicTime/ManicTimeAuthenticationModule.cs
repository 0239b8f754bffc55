using Autofac;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Security.ServerRoles;
using Oblatix.ManicTime.Shared.Users;

namespace Oblatix.ManicTime.Server.Authentication.ManicTime;

/// <summary>
/// Registers what ManicTime sign-in needs: the user store, password hashing and the signed-in user's rights.
/// </summary>
public class ManicTimeAuthenticationModule : Module
{
	protected override void Load(ContainerBuilder builder)
	{
		builder.RegisterType<UserDatabase>().As<IUserDatabase>().SingleInstance();
		builder.RegisterType<ServerRoleDatabase>().SingleInstance();
		builder.RegisterType<PasswordHasher>().SingleInstance();
		builder.RegisterType<HttpContextUserAccessor>().As<IUserAccessor>().As<IAuthorizationTokenAccessor>().InstancePerLifetimeScope();
	}
}
