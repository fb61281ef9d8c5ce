using MediatR;
using JalreTro.Application.Common.Models;
using System.Transactions;

namespace JalreTro.Application.Common.Behaviours;

/// <summary>
/// Runs each command of the administration features (account, identity, tenants, settings) in one
/// ambient transaction, so its database work is kept or discarded as a whole. Those handlers work
/// on the application database through EF Core and Identity only, so the transaction holds a
/// single connection. The WelroNia, GalsaRo, SEP and e-invoice handlers open their own
/// connections and transactions (TransactionScope, SqlTransaction) and run outside this one;
/// wrapping them would enlist several connections in one transaction. Queries run without one.
/// The transaction is completed only when the handler returns without throwing and, for an
/// Envelope response, without an error; otherwise it rolls back.
/// </summary>
public class TransactionBehaviour<TRequest, TResponse> : IPipelineBehavior<TRequest, TResponse>
    where TRequest : notnull
{
    private static readonly string[] TransactionalFeatures =
    {
        "JalreTro.Application.Features.v1_0.Account.",
        "JalreTro.Application.Features.v1_0.Identity.",
        "JalreTro.Application.Features.v1_0.Tenants.",
        "JalreTro.Application.Features.v1_0.AppSettings.",
    };

    public async Task<TResponse> Handle(TRequest request, RequestHandlerDelegate<TResponse> next, CancellationToken cancellationToken)
    {
        if (Transaction.Current is not null || !IsTransactionalCommand())
            return await next();

        using var scope = new TransactionScope(
            TransactionScopeOption.Required,
            new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted, Timeout = TransactionManager.DefaultTimeout },
            TransactionScopeAsyncFlowOption.Enabled);

        var response = await next();

        if (!IsErrorEnvelope(response))
            scope.Complete();

        return response;
    }

    private static bool IsTransactionalCommand()
    {
        var requestType = typeof(TRequest);
        var ns = requestType.Namespace + ".";

        return requestType.Name.EndsWith("Command", StringComparison.Ordinal)
            && TransactionalFeatures.Any(f => ns.StartsWith(f, StringComparison.Ordinal));
    }

    private static bool IsErrorEnvelope(TResponse response)
    {
        if (response is null)
            return false;

        var type = response.GetType();
        if (!type.IsGenericType || type.GetGenericTypeDefinition() != typeof(Envelope<>))
            return false;

        return (bool)type.GetProperty(nameof(Envelope<object>.IsError))!.GetValue(response)!;
    }
}
