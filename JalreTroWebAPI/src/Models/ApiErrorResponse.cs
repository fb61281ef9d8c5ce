/*
 * Data shape for an API error body: title, HTTP status, type, instance, message, inner exception,
 * stack trace and a list of field-level validation errors.
 */
using System.Net;

namespace JalreTro.WebAPI.Models;

public class ApiErrorResponse
{
    public string Title { get; set; }

    public HttpStatusCode Status { get; set; }

    public string Type { get; set; }

    public string Instance { get; set; }

    public string ErrorMessage { get; set; }

    public string InnerException { get; set; }

    public string StackTrace { get; set; }

    public List<ValidationError> ValidationErrors { get; set; }
}
