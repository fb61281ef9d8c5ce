/*
 * Registers the infrastructure services: an EF Core context on the shared SQL Server database,
 * ASP.NET Identity backed by that context with custom user and role managers, and the application
 * services with their lifetimes. AddAuthentication then adds JWT bearer validation from
 * configuration. Both are extension methods meant to be called once during startup.
 */
using System.Text;
using Microsoft.AspNetCore.Authentication.JwtBearer;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.IdentityModel.Tokens;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure;
using JalreTro.Application.Common.Contracts.Infrastructure.Identity;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.MultiTenancy;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Contracts.Infrastructure.SMTP;
using JalreTro.Application.Common.Contracts.Infrastructure.Storage;
using JalreTro.Application.Common.Managers;
using JalreTro.Domain.Entities.Identity;
using JalreTro.Infrastructure.Contracts.Persistence;
using JalreTro.Infrastructure.Persistence;
using JalreTro.Infrastructure.Services;

namespace JalreTro.Infrastructure;

public static class DependencyInjection
{
    public static IServiceCollection AddInfrastructure(this IServiceCollection services, IConfiguration configuration, IWebHostEnvironment environment)
    {
        // Uses the same "MultiTenantSharedDbConnection" string that the sync handlers read for
        // their own stored-procedure connections.
        services.AddDbContext<ApplicationDbContext>(options =>
            options.UseSqlServer(configuration.GetConnectionString("MultiTenantSharedDbConnection")));
        // The interface resolves to the same scoped ApplicationDbContext instance. Code that
        // injects either one within a request shares one change tracker and one SaveChanges.
        services.AddScoped<IApplicationDbContext>(provider => provider.GetRequiredService<ApplicationDbContext>());

        // Identity stores users and roles through ApplicationDbContext. Registering
        // ApplicationUserManager lets handlers inject that type directly. The default token
        // providers supply reset and confirmation tokens.
        services.AddIdentity<ApplicationUser, ApplicationRole>()
                .AddUserManager<ApplicationUserManager>()
                .AddRoleManager<ApplicationRoleManager>()
                .AddSignInManager()
                .AddEntityFrameworkStores<ApplicationDbContext>()
                .AddDefaultTokenProviders();

        // Required by handlers that read the current user through IHttpContextAccessor.
        services.AddHttpContextAccessor();
        services.AddScoped<ITokenGeneratorService, TokenGeneratorService>();
        services.AddScoped<IPermissionService, PermissionService>();
        // As a singleton it lives for the whole app, so it must not take scoped services such as
        // the db context.
        services.AddSingleton<IAppOptionsService, AppOptionsService>();
        services.AddScoped<ITenantResolver, TenantResolver>();
        services.AddScoped<IApiLogger, ApiLogger>();
        // One storage instance is built at startup with the hosting environment and shared by all
        // requests.
        services.AddSingleton<IFileStorageService>(new LocalFileStorageService(environment));
        services.AddScoped<IStorageProvider, StorageProvider>();
        // A singleton, so any state it holds is shared by all requests.
        services.AddSingleton<ISmtpService, SmtpService>();
        services.AddScoped<IDatabaseInitializerService, DatabaseInitializerService>();

        return services;
    }

    /// <summary>
    /// JWT bearer authentication with the issuer, audience and signing key of section "JwtOptions".
    /// SignalR sends the token in the query string, so it is read from there for hub requests.
    /// </summary>
    public static IServiceCollection AddAuthentication(this IServiceCollection services, IConfiguration configuration)
    {
        var jwtOptions = configuration.GetSection("JwtOptions");

        // All three defaults point to JWT bearer, so an unauthenticated request to a protected
        // endpoint is challenged with a bearer 401 rather than a redirect.
        services.AddAuthentication(options =>
        {
            options.DefaultScheme = JwtBearerDefaults.AuthenticationScheme;
            options.DefaultAuthenticateScheme = JwtBearerDefaults.AuthenticationScheme;
            options.DefaultChallengeScheme = JwtBearerDefaults.AuthenticationScheme;
        })
        .AddJwtBearer(options =>
        {
            // ClockSkew is zero, so a token is rejected the moment its expiry passes, without the
            // library's default five-minute grace. If SecretKey is missing, GetBytes throws when
            // these options are built.
            options.TokenValidationParameters = new TokenValidationParameters
            {
                ValidateIssuer = true,
                ValidateAudience = true,
                ValidateLifetime = true,
                ValidateIssuerSigningKey = true,
                ValidIssuer = jwtOptions["Issuer"],
                ValidAudience = jwtOptions["Audience"],
                IssuerSigningKey = new SymmetricSecurityKey(Encoding.UTF8.GetBytes(jwtOptions["SecretKey"]!)),
                ClockSkew = TimeSpan.Zero
            };
            // Browsers cannot set headers on WebSocket connections, so hub clients pass the token
            // as the access_token query value.
            options.Events = new JwtBearerEvents
            {
                OnMessageReceived = context =>
                {
                    var accessToken = context.Request.Query["access_token"];
                    // StartsWithSegments matches whole segments and ignores case, so "/hubs/chat"
                    // qualifies and "/HubsX" does not. Other paths keep reading the Authorization
                    // header.
                    if (!string.IsNullOrEmpty(accessToken) && context.HttpContext.Request.Path.StartsWithSegments("/Hubs"))
                        context.Token = accessToken;
                    return Task.CompletedTask;
                }
            };
        });

        // Returns the collection so the call can be chained with other registrations.
        return services;
    }
}
