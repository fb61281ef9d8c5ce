/*
 * Registers the application layer with the dependency injection container: MediatR handlers found
 * in this assembly, two request pipeline behaviours, scoped application services, and a named
 * HttpClient whose outgoing requests pass through an API logging handler.
 */
using FluentValidation;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Logging;
using JalreTro.Application.Common.Behaviours;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Helpers;
using JalreTro.Application.Helpers.APILog;
using JalreTro.Application.Services;
using System.Reflection;

namespace JalreTro.Application;
public static class DependencyInjection
{
    public static IServiceCollection AddApplication(this IServiceCollection services)
    {
        services.AddMediatR(config =>
        {
            config.RegisterServicesFromAssembly(Assembly.GetExecutingAssembly());
            // TaskWhenAllPublisher starts every handler for a notification at once and awaits them
            // together, so those handlers run concurrently rather than one after another.
            config.NotificationPublisher = new MediatR.NotificationPublishers.TaskWhenAllPublisher();
        });

        // MediatR nests behaviours in registration order, so validation is the outer behaviour and
        // runs before the transaction behaviour is entered.
        services.AddTransient(typeof(IPipelineBehavior<,>), typeof(ValidationBehavior<,>));
        services.AddTransient(typeof(IPipelineBehavior<,>), typeof(TransactionBehaviour<,>));


        services.AddScoped<ApiService>();
        services.AddScoped<ExceptionLogService>();
        services.AddScoped<IAuditService, AuditService>();
        services.AddScoped<IAuthService, AuthService>();
        services.AddScoped<IAppSettingsService, AppSettingsService>();
        services.AddScoped<IWelroNiaService, WelroNiaService>();
        // Each handler sets its own connection string, so every consumer gets its own instance.
        services.AddTransient<DapperHelper>();
        services.AddSingleton<IApiLoggerFactory, ApiLoggerFactory>();
        services.AddTransient<APILogDelegatingHandler>();
        // AddHttpMessageHandler resolves APILogDelegatingHandler from the container each time a
        // handler pipeline is built, which is why that handler is registered as transient just
        // above.
        services.AddHttpClient("ClientName").AddHttpMessageHandler<APILogDelegatingHandler>();
        // Handlers that take an HttpClient directly get one from the logged client.
        services.AddTransient(sp => sp.GetRequiredService<IHttpClientFactory>().CreateClient("ClientName"));


        return services;
    }
}
