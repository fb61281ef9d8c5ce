/*
 * Registers the OpenAPI generator and the Swagger UI for a single document named v1. AddSwaggerApi
 * goes on the service collection and UseSwaggerApi in the request pipeline. The UI's endpoint path
 * embeds the same v1 document name that SwaggerDoc uses.
 */
using Microsoft.OpenApi.Models;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Extensions;

public static class SwaggerExtensions
{
    public static IServiceCollection AddSwaggerApi(this IServiceCollection services)
    {
        services.AddEndpointsApiExplorer();
        services.AddSwaggerGen(options =>
        {
            options.SwaggerDoc("v1", new OpenApiInfo { Title = "JalreTro Web API", Version = "v1" });
            // Schema ids use full type names, so same-named request types in different namespaces
            // don't clash. The '+' of a nested type becomes '.', so A.Outer+Inner becomes
            // A.Outer.Inner.
            options.CustomSchemaIds(type => type.FullName?.Replace('+', '.'));
            options.OperationFilter<SwaggerParameterAppender>();
            options.AddSecurityDefinition("Bearer", new OpenApiSecurityScheme
            {
                Name = "Authorization",
                In = ParameterLocation.Header,
                Type = SecuritySchemeType.Http,
                Scheme = "bearer",
                BearerFormat = "JWT"
            });
            // This requirement applies the Bearer scheme to every operation, so the UI sends the
            // entered token on all calls.
            options.AddSecurityRequirement(new OpenApiSecurityRequirement
            {
                [new OpenApiSecurityScheme { Reference = new OpenApiReference { Type = ReferenceType.SecurityScheme, Id = "Bearer" } }] = []
            });
        });
        return services;
    }

    public static IApplicationBuilder UseSwaggerApi(this IApplicationBuilder app)
    {
        app.UseSwagger();
        app.UseSwaggerUI(options => options.SwaggerEndpoint("/swagger/v1/swagger.json", "JalreTro Web API v1"));
        return app;
    }
}
