using FluentValidation;
using MediatR;
using JalreTro.Application.Common.Models;
using System.Net;

namespace JalreTro.Application.Common.Behaviours;

/// <summary>
/// Runs every FluentValidation validator of the request before its handler. For handlers that
/// return an Envelope, failures come back as its field errors with status 422, the same shape
/// handlers use for their own validation errors. Any other response type gets a
/// ValidationException instead.
/// </summary>
public class ValidationBehavior<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
    where TRequest : notnull
{
    private readonly IEnumerable<IValidator<TRequest>> _validators;

    public ValidationBehavior(IEnumerable<IValidator<TRequest>> validators)
    {
        _validators = validators;
    }

    public async Task<TResponse> Handle(TRequest request, RequestHandlerDelegate<TResponse> next, CancellationToken cancellationToken)
    {
        if (!_validators.Any())
            return await next();

        var context = new ValidationContext<TRequest>(request);
        var results = await Task.WhenAll(_validators.Select(v => v.ValidateAsync(context, cancellationToken)));
        var failures = results.SelectMany(r => r.Errors).Where(f => f is not null).ToList();

        if (failures.Count == 0)
            return await next();

        // One entry per property; several messages for the same property are joined.
        var errors = failures
            .GroupBy(f => f.PropertyName)
            .ToDictionary(g => g.Key, g => string.Join(" ", g.Select(f => f.ErrorMessage).Distinct()));

        if (typeof(TResponse).IsGenericType && typeof(TResponse).GetGenericTypeDefinition() == typeof(Envelope<>))
        {
            var resultType = typeof(Envelope<>).GetNestedType("Result")!.MakeGenericType(typeof(TResponse).GetGenericArguments());
            var addErrors = resultType.GetMethod(nameof(Envelope<object>.Result.AddErrors))!;

            return (TResponse)addErrors.Invoke(null, new object?[] { errors, HttpStatusCode.UnprocessableEntity, null, false })!;
        }

        throw new ValidationException(failures);
    }
}
