/*
 * Turns an exception that reaches the ASP.NET Core exception handler into a JSON ApiErrorResponse.
 * The exception's type picks the status: FluentValidation failures give 400,
 * UnauthorizedAccessException 401, ForbiddenAccessException 403, KeyNotFoundException 404, EF Core
 * concurrency conflicts 409, and anything else 500. Only 500s are logged, and only they carry the
 * stack trace.
 */
using System.Net;
using FluentValidation;
using Microsoft.AspNetCore.Diagnostics;
using Microsoft.EntityFrameworkCore;
using JalreTro.WebAPI.Exceptions;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Middleware;

/// <summary>
/// Writes every unhandled exception as an ApiErrorResponse, with the status code its type stands for.
/// </summary>
public class BpExceptionHandler(ILogger<BpExceptionHandler> logger) : IExceptionHandler
{
    public async ValueTask<bool> TryHandleAsync(HttpContext httpContext, Exception exception, CancellationToken cancellationToken)
    {
        // The switch arms match by type, including subclasses. For example, an exception derived
        // from KeyNotFoundException also gives 404.
        var status = exception switch
        {
            ValidationException => HttpStatusCode.BadRequest,
            UnauthorizedAccessException => HttpStatusCode.Unauthorized,
            ForbiddenAccessException => HttpStatusCode.Forbidden,
            KeyNotFoundException => HttpStatusCode.NotFound,
            DbUpdateConcurrencyException => HttpStatusCode.Conflict,
            _ => HttpStatusCode.InternalServerError
        };
        if (status == HttpStatusCode.InternalServerError)
            logger.LogError(exception, "Unhandled exception for {Path}", httpContext.Request.Path);

        httpContext.Response.StatusCode = (int)status;
        // The status code is set before the body is written, because it can no longer change once
        // the response has started.
        await httpContext.Response.WriteAsJsonAsync(new ApiErrorResponse
        {
            Title = status.ToString(),
            Status = status,
            Type = $"https://httpstatuses.com/{(int)status}",
            Instance = httpContext.Request.Path,
            ErrorMessage = exception.Message,
            InnerException = exception.InnerException?.Message,
            StackTrace = status == HttpStatusCode.InternalServerError ? exception.StackTrace : null,
            ValidationErrors = exception is ValidationException validationException
                ? validationException.Errors.Select(e => new ValidationError { Name = e.PropertyName, Reason = e.ErrorMessage }).ToList()
                : []
        }, cancellationToken);
        // Returning true marks the exception as handled, so no later IExceptionHandler runs for
        // it.
        return true;
    }
}
