using System.Globalization;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Localization;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace JalreTro.Infrastructure.Common.Extensions;

/// <summary>
/// The request culture comes from the Accept-Language header (documented on every Swagger
/// operation), among the cultures of "AppLocalizationOptions:SupportedCultures"; the first is the
/// default.
/// </summary>
public static class LocalizationExtensions
{
    public static IServiceCollection AddAppLocalization(this IServiceCollection services)
    {
        services.AddLocalization();
        services.AddOptions<RequestLocalizationOptions>().Configure<IConfiguration>((options, configuration) =>
        {
            var cultures = (configuration.GetSection("AppLocalizationOptions:SupportedCultures").Get<string[]>() ?? ["en"])
                           .Select(c => new CultureInfo(c)).ToList();
            options.DefaultRequestCulture = new RequestCulture(cultures[0]);
            options.SupportedCultures = cultures;
            options.SupportedUICultures = cultures;
        });
        return services;
    }

    public static IApplicationBuilder UseAppLocalization(this IApplicationBuilder app) => app.UseRequestLocalization();
}
