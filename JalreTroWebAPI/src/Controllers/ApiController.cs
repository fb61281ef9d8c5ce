using MediatR;
using Microsoft.AspNetCore.Mvc;
using JalreTro.Application.Common.Models;
using JalreTro.WebAPI.Models;

namespace JalreTro.WebAPI.Controllers;

/// <summary>
/// Base of the API controllers: sends requests through MediatR and turns the handler's Envelope
/// into an ApiSuccessResponse, or an ApiErrorResponse with the envelope's status code.
/// </summary>
[ApiController]
public abstract class ApiController : ControllerBase
{
    private ISender? _sender;

    protected ISender Sender => _sender ??= HttpContext.RequestServices.GetRequiredService<ISender>();

    protected IActionResult TryGetResult<T>(Envelope<T> response)
    {
        if (!response.IsError)
            return Ok(new ApiSuccessResponse<T>(response, Request.Path));

        return StatusCode((int)response.HttpStatusCode, new ApiErrorResponse
        {
            Title = response.HttpStatusCode.ToString(),
            Status = response.HttpStatusCode,
            Type = $"https://httpstatuses.com/{(int)response.HttpStatusCode}",
            Instance = Request.Path,
            ErrorMessage = response.ErrorMessage ?? response.Message,
            ValidationErrors = response.ValidationErrors.Select(e => new ValidationError { Name = e.Key, Reason = e.Value }).ToList()
        });
    }
}
