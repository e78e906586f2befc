using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Authentication;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.FileProviders;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Resolvers;
using Seldevel.Controller;
using Seldevel.Settings;
using Seldevel.Settings.Server;
using SelfHostedWebAPI.Identity;
using SelfHostedWebAPI.Services;
using SelfHostedWebMigrations;
using SharedWebAPI.Controllers;
using SharedWebAPI.Database;
using SharedWebAPI.Hubs;
using SharedWebAPI.Security;
using SharedWebAPI.Services;
using SharedWebAPI.WebModels;

namespace SelfHostedWebAPI
{
    /// <summary>
    /// The self-hosted web interface: an ASP.NET Core server on 127.0.0.1 at the settings' port
    /// with Identity (the web database in the app-settings folder), the live-share scheme, the
    /// account API, the SignalR hub, and the ping server's events pushed to its clients.
    /// </summary>
    [System.Reflection.Obfuscation(ApplyToMembers = true)]
    public static class SelfHostedWebServer
    {
        /// <summary>Where the SignalR hub is mapped.</summary>
        public const string HubPath = "/hubs/shared";

        private static readonly object _lock = new object();
        private static WebApplication _app;
        private static PingServerEventSubscriber _subscriber;
        private static WebServerSettings _runningSettings;

        public static bool IsRunning { get; private set; }

        /// <summary>Set while the licence has run out; the server then answers only sign-in calls.</summary>
        public static bool TrialIsExpired { get; set; }

        /// <summary>The port the server listens on (0 until started).</summary>
        public static int Port { get; private set; }

        /// <summary>The services of the running server (null when stopped).</summary>
        public static IServiceProvider Services => _app?.Services;

        public static void Start(ServerConnection connection, SettingStorage settings, CanvasCreationDelegate createCanvas,
            string resourcePath, string appSettingsFolder, Action<Exception> onError, bool helperRunningOrSidekick)
        {
            try
            {
                StartAsync(connection, settings, createCanvas, resourcePath, appSettingsFolder, helperRunningOrSidekick).GetAwaiter().GetResult();
            }
            catch (Exception ex)
            {
                Stop();
                if (onError == null)
                    throw;
                onError(ex);
            }
        }

        private static async Task StartAsync(ServerConnection connection, SettingStorage settings, CanvasCreationDelegate createCanvas,
            string resourcePath, string appSettingsFolder, bool helperRunningOrSidekick)
        {
            WebServerSettings webSettings = settings.GetServerSettings().WebServerSettings;
            lock (_lock)
            {
                if (IsRunning)
                    return;
                IsRunning = true;
            }

            string dataFolder = string.IsNullOrEmpty(appSettingsFolder) ? AppContext.BaseDirectory : appSettingsFolder;
            Directory.CreateDirectory(dataFolder);
            string webRoot = string.IsNullOrEmpty(resourcePath) ? null : Path.Combine(resourcePath, "wwwroot");

            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ApplicationName = typeof(SelfHostedWebServer).Assembly.GetName().Name,
                ContentRootPath = dataFolder,
            });
            builder.Logging.ClearProviders();
            builder.WebHost.UseKestrel(k => k.Listen(IPAddress.Loopback, webSettings.Port));

            IServiceCollection services = builder.Services;
            services.AddSingleton(connection);
            services.AddSingleton(settings);
            if (createCanvas != null)
                services.AddSingleton(createCanvas);
            services.AddDbContext<WebInterfaceContext>(o => o.UseSqlite(WebDatabase.ConnectionString(dataFolder)));
            services.AddIdentity<ApplicationUser, IdentityRole>(o =>
                {
                    // The password is the one set in the program's settings; it is taken as it is.
                    o.Password.RequireDigit = false;
                    o.Password.RequireLowercase = false;
                    o.Password.RequireUppercase = false;
                    o.Password.RequireNonAlphanumeric = false;
                    o.Password.RequiredLength = 1;
                    o.Password.RequiredUniqueChars = 1;
                })
                .AddEntityFrameworkStores<WebInterfaceContext>()
                .AddDefaultTokenProviders();
            services.ConfigureApplicationCookie(o =>
            {
                o.Cookie.Name = "SelfHostedWeb";
                o.Events.OnRedirectToLogin = c => { c.Response.StatusCode = StatusCodes.Status401Unauthorized; return Task.CompletedTask; };
                o.Events.OnRedirectToAccessDenied = c => { c.Response.StatusCode = StatusCodes.Status403Forbidden; return Task.CompletedTask; };
            });
            services.AddAuthentication()
                .AddScheme<AuthenticationSchemeOptions, SelfHostedLiveShareAuthenticationHandler>(WebClaims.LiveShareScheme, null);
            services.AddAuthorization(o =>
            {
                o.DefaultPolicy = new AuthorizationPolicyBuilder(IdentityConstants.ApplicationScheme, WebClaims.LiveShareScheme)
                    .RequireAuthenticatedUser()
                    .Build();
            });
            services.AddHttpContextAccessor();

            services.AddSingleton(sp => new SelfHostedPingServerService(connection, settings));
            services.AddSingleton<SelfHostedEventBroadcastingService>();
            services.AddSingleton<ServiceResolver>();
            services.AddScoped<CurrentUserService>();
            services.AddScoped<IAccountService, AccountService>();
            services.AddScoped<ISignalRRegistrationService, SignalRRegistrationService>();
            services.AddScoped<SelfHostedDataService>();
            services.AddScoped<IWebDataService>(sp => sp.GetRequiredService<SelfHostedDataService>());

            services.AddSignalR(o => o.EnableDetailedErrors = true)
                .AddJsonProtocol(o => o.PayloadSerializerOptions.Converters.Add(new RowUpdateRequestConverter()));
            services.AddControllers()
                .AddApplicationPart(typeof(AccountController).Assembly)
                .AddJsonOptions(o => o.JsonSerializerOptions.Converters.Add(new RowUpdateRequestConverter()));

            WebApplication app = builder.Build();

            app.Use(async (context, next) =>
            {
                // While the licence has run out only signing in and out is served.
                if (TrialIsExpired && !context.Request.Path.StartsWithSegments("/api/account"))
                {
                    context.Response.StatusCode = StatusCodes.Status402PaymentRequired;
                    return;
                }
                await next();
            });
            if (webRoot != null && Directory.Exists(webRoot))
            {
                var files = new PhysicalFileProvider(webRoot);
                app.UseDefaultFiles(new DefaultFilesOptions { FileProvider = files });
                app.UseStaticFiles(new StaticFileOptions { FileProvider = files });
            }
            app.UseAuthentication();
            app.UseAuthorization();
            app.MapControllers();
            app.MapHub<SharedSignalRHub>(HubPath);

            await WebDatabaseInitializer.InitializeAsync(app.Services, webSettings.Password);
            await app.StartAsync();

            var subscriber = new PingServerEventSubscriber(connection.PingServer, app.Services.GetRequiredService<SelfHostedEventBroadcastingService>());
            await subscriber.StartAsync();

            lock (_lock)
            {
                _app = app;
                _subscriber = subscriber;
                _runningSettings = new WebServerSettings { ServerEnabled = webSettings.ServerEnabled, Port = webSettings.Port, Password = webSettings.Password };
                Port = webSettings.Port;
            }
        }

        public static void Stop()
        {
            WebApplication app;
            PingServerEventSubscriber subscriber;
            lock (_lock)
            {
                app = _app;
                subscriber = _subscriber;
                _app = null;
                _subscriber = null;
                _runningSettings = null;
                Port = 0;
                IsRunning = false;
            }
            subscriber?.Dispose();
            if (app != null)
            {
                app.StopAsync().GetAwaiter().GetResult();
                ((IAsyncDisposable)app).DisposeAsync().AsTask().GetAwaiter().GetResult();
            }
        }

        /// <summary>True when the running server listens on another port than the settings name.</summary>
        public static bool RestartIsNeeded(WebServerSettings settings)
        {
            WebServerSettings running = _runningSettings;
            return running != null && settings != null && running.Port != settings.Port;
        }

        /// <summary>Takes changes that need no restart: a new password for the sign-in account.</summary>
        public static void UpdateSettings(WebServerSettings settings)
        {
            WebApplication app = _app;
            if (app == null || settings == null)
                return;
            if (_runningSettings != null && _runningSettings.Password != settings.Password)
            {
                WebDatabaseInitializer.InitializeAsync(app.Services, settings.Password).GetAwaiter().GetResult();
                _runningSettings.Password = settings.Password;
            }
            _runningSettings.ServerEnabled = settings.ServerEnabled;
        }
    }
}
