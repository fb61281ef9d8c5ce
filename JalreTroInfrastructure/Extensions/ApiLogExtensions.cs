/*
 * Middleware that logs API traffic. It buffers and copies the request body, lets the rest of the
 * pipeline run, and then adds one SysAPILogs row. The row holds the method, the path and query,
 * the headers without Authorization, the body, the status code and the client IP. The row is saved
 * through the request's own context.
 */
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Domain.Entities;

namespace JalreTro.Infrastructure.Extensions;

public static class ApiLogExtensions
{
    /// <summary>
    /// Stores each incoming API call (routes under /api) as a SysAPILogs row once it is answered.
    /// </summary>
    public static IApplicationBuilder UseAPILog(this IApplicationBuilder app) => app.Use(async (context, next) =>
    {
        if (!context.Request.Path.StartsWithSegments("/api"))
        {
            await next(context);
            return;
        }

        // Buffering makes the body seekable, so it can be read here and rewound for model binding;
        // without the rewind below, later readers would see an empty body.
        context.Request.EnableBuffering();
        var requestBody = await new StreamReader(context.Request.Body, leaveOpen: true).ReadToEndAsync();
        context.Request.Body.Position = 0;

        // The row is built after next returns, so the status code and response headers are final;
        // if next throws, no row is written.
        await next(context);

        var dbContext = context.RequestServices.GetRequiredService<IApplicationDbContext>();
        dbContext.SysAPILogs.Add(new SysAPILog
        {
            ID = Guid.NewGuid(),
            APIType = "Incoming",
            RequestMethod = context.Request.Method,
            RequestUri = $"{context.Request.Path}{context.Request.QueryString}",
            RequestHeaders = string.Join(Environment.NewLine, context.Request.Headers.Where(h => h.Key != "Authorization").Select(h => $"{h.Key}: {h.Value}")),
            RequestBody = requestBody,
            ResponseCode = context.Response.StatusCode,
            ResponseHeaders = string.Join(Environment.NewLine, context.Response.Headers.Select(h => $"{h.Key}: {h.Value}")),
            ClientIP = context.Connection.RemoteIpAddress?.ToString(),
            CreatedBy = "System",
            CreatedOn = DateTime.UtcNow,
            ConcurrencyStamp = Guid.NewGuid().ToString()
        });
        await dbContext.SaveChangesAsync();
    });
}
