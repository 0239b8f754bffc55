/*
 * Sets up and runs the web host, with Autofac as its container. Startup runs in a fixed order.
 * First it resolves the data directory, loads the global settings and sets the SecretProtector key
 * that SecretHasher.Protect and Unprotect depend on. Then it registers data-protection key storage
 * through a small container of its own, configures cookie authentication and MVC, and registers
 * the application services in Autofac. Finally it builds the app and starts the middleware
 * pipeline.
 */
using System.Security.Cryptography;
using Autofac;
using Autofac.Extensions.DependencyInjection;
using Microsoft.AspNetCore.Authentication.Cookies;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using Oblatix.ManicTime.Server;
using Oblatix.ManicTime.Server.ActiveDirectory;
using Oblatix.ManicTime.Server.AppInsights;
using Oblatix.ManicTime.Server.Authentication.ManicTime;
using Oblatix.ManicTime.Server.Client;
using Oblatix.ManicTime.Server.Controllers.WebSite.Admin.Settings.MyTimelines;
using Oblatix.ManicTime.Server.ServerTagging;
using Oblatix.ManicTime.Shared.Timelines.Locking;
using Oblatix.ManicTime.Server.LeaveOfAbsence;
using Oblatix.ManicTime.Server.LeaveOfAbsence.AllowedLeaves;
using Oblatix.ManicTime.Server.Notifications;
using Oblatix.ManicTime.Server.Plugins.TagCombinationsStore;
using Oblatix.ManicTime.Server.PrimaryTeams;
using Oblatix.ManicTime.Server.Reporting.ReportQueries.GroupWork;
using Oblatix.ManicTime.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Oblatix.ManicTime.Shared.DocumentDb;
using Oblatix.ManicTime.Server.Reporting.ReportQueries.Work.TeamReports;
using Oblatix.ManicTime.Server.Screenshots;
using Oblatix.ManicTime.Server.Security;
using Oblatix.ManicTime.Server.Stubs;
using Oblatix.ManicTime.Server.Users;
using Oblatix.ManicTime.Shared.AppSettings;
using Oblatix.ManicTime.Shared.Mediator;
using Oblatix.ManicTime.Shared.Multitenancy;
using Oblatix.ManicTime.Shared.StartupServices;
using Oblatix.ManicTime.Shared.Teams;
using Oblatix.ManicTime.Shared.Timelines;
using Oblatix.ManicTime.Shared.Users;

var builder = WebApplication.CreateBuilder(args);

// Path.GetFullPath resolves a relative value against the current directory. Started in /srv/app
// with no DataDir set, the result is /srv/app/Data.
var dataDir = Path.GetFullPath(builder.Configuration["DataDir"] ?? "Data");
// GetValue<bool> returns false when Multitenancy:Enabled is missing.
var appSettings = new GlobalAppSettings(dataDir, builder.Configuration.GetValue<bool>("Multitenancy:Enabled"));
// This must run before anything encrypts or decrypts a secret, because until then SecretProtector
// has no key.
SetSecretProtectorKey(dataDir);

// The data-protection keys are stored through FileXmlRepository; its logger comes from the host once it runs.
WebApplication? app = null;
var keysContainer = new ContainerBuilder();
// The snapshot is taken once and shared as an instance, so this container sees the settings as
// they were at startup.
keysContainer.RegisterInstance(appSettings.GetSnapshot()).As<IGlobalAppSettingsSnapshot>();
// The lambda reads app only when the logger factory is resolved. A resolution before app is
// assigned further down would dereference null.
keysContainer.Register(_ => app!.Services.GetRequiredService<ILoggerFactory>());
keysContainer.RegisterType<FileXmlRepository>();
builder.Services.AddDataProtectionKeyManagement(keysContainer.Build());

builder.Services.AddApplicationInsightsTelemetry();
builder.Services.Configure<AppInsightsSamplingSettings>(builder.Configuration.GetSection("AppInsights:Sampling"));
builder.Services.AddHttpContextAccessor();
builder.Services.AddControllers(options => options.Filters.Add<ExceptionStatusFilter>())
	.AddNewtonsoftJson(options => options.SerializerSettings.ContractResolver = new CamelCasePropertyNamesContractResolver());
// The API answers 401 or 403 with no body instead of the cookie handler's default redirect to a
// login page.
builder.Services.AddAuthentication(CookieAuthenticationDefaults.AuthenticationScheme)
	.AddCookie(options =>
	{
		options.Events.OnRedirectToLogin = context =>
		{
			context.Response.StatusCode = StatusCodes.Status401Unauthorized;
			return Task.CompletedTask;
		};
		options.Events.OnRedirectToAccessDenied = context =>
		{
			context.Response.StatusCode = StatusCodes.Status403Forbidden;
			return Task.CompletedTask;
		};
	});
builder.Services.AddAuthorization();
builder.Services.AddHostedService<StartupServicesRunner>();

builder.Host.UseServiceProviderFactory(new AutofacServiceProviderFactory());
builder.Host.ConfigureContainer<ContainerBuilder>(container =>
{
	container.RegisterInstance(appSettings);
	// Each lifetime scope, such as an ASP.NET Core request, gets a fresh snapshot, so saved
	// setting changes reach later requests.
	container.Register(_ => appSettings.GetSnapshot()).As<IGlobalAppSettingsSnapshot>().InstancePerLifetimeScope();
	// Multitenancy is read once at startup. Changing it, here or in the WebCat provider choice
	// below, takes a restart.
	container.RegisterInstance(new MultitenancySettings(appSettings.GetSnapshot().MultitenancyEnabled())).As<IMultitenancySettings>();
	container.RegisterInstance(TimeProvider.System);
	container.RegisterType<ClientContextAccessor>().As<IClientContextAccessor>().SingleInstance();
	container.RegisterModule<SettingsServicesModule>();
	// Registering the type both as itself and as IUserService gives the same instance within a
	// scope, whichever way it is requested.
	container.RegisterType<UserService>().AsSelf().As<IUserService>().InstancePerLifetimeScope();
	container.RegisterType<TokenGenerator>().SingleInstance();
	container.RegisterType<UserContextScopeFactory>().As<IUserContextScopeFactory>().SingleInstance();
	container.RegisterType<JsonWindowsUserFinder>().As<IWindowsUserFinder>().SingleInstance();
	// Consumers of the TeamDatabase singleton and subscribers to IObservable<TeamSaved> share one
	// instance, so they observe that database's saves.
	container.RegisterType<TeamDatabase>().AsSelf().As<IObservable<TeamSaved>>().SingleInstance();
	container.RegisterType<AssignmentUpdaterFactory>().SingleInstance();
	container.RegisterType<TimelineService>().As<ITimelineService>().SingleInstance();
	container.RegisterModule<MyTimelinesModule>();
	container.RegisterType<DocumentDatabase>().SingleInstance();
	if (appSettings.GetSnapshot().MultitenancyEnabled())
		container.RegisterType<CloudWebCatApiKeyProvider>().As<IWebCatApiKeyProvider>().SingleInstance();
	else
		container.RegisterType<HashedWebCatApiKeyProvider>().As<IWebCatApiKeyProvider>().SingleInstance();
	container.RegisterTypes(typeof(TeamReportUsers), typeof(TeamWorkplaceReportReader), typeof(TeamProductivityAndCategoriesReportReader), typeof(AttendanceService)).SingleInstance();
	container.RegisterTypes(typeof(TimelineLockService), typeof(ServerTagTimelineService), typeof(TagImportService)).SingleInstance();
	container.RegisterTypes(typeof(LeaveService), typeof(LeaveTypeDatabase), typeof(AnnualLeaveDatabase), typeof(NotificationService),
		typeof(TagCombinationListDatabase), typeof(ScreenshotsDiagnosticsService)).SingleInstance();
	container.RegisterModule<ManicTimeAuthenticationModule>();
	container.RegisterActiveDirectory();
	container.RegisterPrimaryTeams();
	// Every closed IRequestHandler<,> implementation in this assembly is picked up, so a new
	// handler needs no registration of its own.
	container.RegisterAssemblyTypes(typeof(Program).Assembly).AsClosedTypesOf(typeof(IRequestHandler<,>)).InstancePerLifetimeScope();
	container.RegisterAssemblyTypes(typeof(Program).Assembly).AssignableTo<IStartupService>().AsSelf().As<IStartupService>().SingleInstance();
});

// After this assignment, the logger-factory registration in the keys container can be resolved.
app = builder.Build();
app.ConfigureAppInsights();
// Authentication must come before authorization, so that the user from the cookie is set when
// access is checked.
app.UseAuthentication();
app.UseAuthorization();
app.MapControllers();
app.Run();

// The key and IV that protect the data-protection keys, kept in DataDir/secret.json (made on the first start).
static void SetSecretProtectorKey(string dataDir)
{
	var path = Path.Combine(dataDir, "secret.json");
	// On first start the file holds a random 32-byte key and a 16-byte IV. Replacing or deleting
	// the file makes values protected with the old key unreadable.
	if (!File.Exists(path))
	{
		Directory.CreateDirectory(dataDir);
		File.WriteAllText(path, JsonConvert.SerializeObject(new SecretKey(RandomNumberGenerator.GetBytes(32), RandomNumberGenerator.GetBytes(16))));
	}
	var secret = JsonConvert.DeserializeObject<SecretKey>(File.ReadAllText(path))!;
	SecretProtector.SetKey(secret.Key);
	SecretProtector.SetIv(secret.Iv);
}

record SecretKey(byte[] Key, byte[] Iv);

public partial class Program;
