/*
 * Records one outgoing HTTP exchange as a single SysAPILogs row and saves it at once, so each
 * logged call costs its own database round trip.
 */
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Domain.Entities;

namespace JalreTro.Infrastructure.Services;

/// <summary>
/// Stores each outgoing call made through the logged HttpClient as a SysAPILogs row.
/// </summary>
public class ApiLogger(IApplicationDbContext dbContext) : IApiLogger
{
    public async Task LogOutgoingRequest(HttpRequestMessage request, HttpResponseMessage response)
    {
        // Each header becomes one "Name: v1,v2" line, and the lines are joined by newlines. Only
        // headers on the message itself are included, not content headers such as Content-Type. A
        // request without content stores a null body.
        dbContext.SysAPILogs.Add(new SysAPILog
        {
            ID = Guid.NewGuid(),
            APIType = "Outgoing",
            RequestMethod = request.Method.Method,
            RequestUri = request.RequestUri?.ToString(),
            RequestHeaders = string.Join(Environment.NewLine, request.Headers.Select(h => $"{h.Key}: {string.Join(",", h.Value)}")),
            RequestBody = request.Content == null ? null : await request.Content.ReadAsStringAsync(),
            ResponseCode = (int)response.StatusCode,
            ResponseHeaders = string.Join(Environment.NewLine, response.Headers.Select(h => $"{h.Key}: {string.Join(",", h.Value)}")),
            ResponseBody = await response.Content.ReadAsStringAsync(),
            CreatedBy = "System",
            CreatedOn = DateTime.UtcNow,
            ConcurrencyStamp = Guid.NewGuid().ToString()
        });
        await dbContext.SaveChangesAsync();
    }
}
