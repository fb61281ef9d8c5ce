/*
 * Clears a tenant's SEP registration. It first requires at least one matching row in
 * AcGalsaroConfigurations, which it only reads. Inside a new one-minute transaction scope, it then
 * finds the tenant by the same ID, sets IsSEPRegistered to false with the audit fields, saves, and
 * completes the scope. A missing configuration or tenant yields a ServerError envelope, and
 * success yields Ok with a fixed message.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using Microsoft.EntityFrameworkCore;
using AppResources = JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.SEPSetup.Commands.SyncSEPDeleteTenant;

/// <summary>
/// The validator in the same namespace rejects an empty ERPTenantID.
/// </summary>
public class SyncSEPDeleteTenantCommand : IRequest<Envelope<SyncSEPDeleteTenantResponse>>
{
    public string? ERPTenantID { get; set; }
}

public class SyncSEPDeleteTenantCommandHandler : IRequestHandler<SyncSEPDeleteTenantCommand, Envelope<SyncSEPDeleteTenantResponse>>
{
    private readonly IApplicationDbContext _dbContext;
    public SyncSEPDeleteTenantCommandHandler(IApplicationDbContext dbContext)
    {
        _dbContext = dbContext;
    }
    public async Task<Envelope<SyncSEPDeleteTenantResponse>> Handle(SyncSEPDeleteTenantCommand request, CancellationToken cancellationToken)
    {
        // The stored ID is converted to a string for the match, so ERPTenantID must equal that
        // text form exactly.
        var tenants = await _dbContext.AcGalsaroConfigurations
            .Where(t => t.TenantID.ToString() == request.ERPTenantID)
            .ToListAsync(cancellationToken);

        if (tenants == null || tenants.Count == 0)
            return Envelope<SyncSEPDeleteTenantResponse>.Result.ServerError("Tenant configuration not found.");

        // ImplicitDistributedTransactions is a process-wide static, so setting it affects every
        // later transaction scope in the process, not just this one.
        if (OperatingSystem.IsWindows())
        TransactionManager.ImplicitDistributedTransactions = true;
        var response = new SyncSEPDeleteTenantResponse();

        // RequiresNew starts a fresh ambient transaction even when the caller already has one.
        // Enabled lets that transaction flow across the awaits inside the block.
        using (var tranScope = new TransactionScope(
            TransactionScopeOption.RequiresNew,
            new TransactionOptions
            {
                Timeout = TimeSpan.FromMinutes(Convert.ToInt32(1))
            },
            TransactionScopeAsyncFlowOption.Enabled))
        {
            var tenantEntity = await _dbContext.Tenants
                .FirstOrDefaultAsync(t => t.Id.ToString() == request.ERPTenantID, cancellationToken);

            // Leaving here without Complete rolls the scope back on dispose; nothing has been
            // saved yet at this point.
            if (tenantEntity == null)
                return Envelope<SyncSEPDeleteTenantResponse>.Result.ServerError("Tenant not found in main table.");

            tenantEntity.IsSEPRegistered = false;
            tenantEntity.ModifiedOn = DateTime.UtcNow;
            tenantEntity.ModifiedBy = "System";

            await _dbContext.SaveChangesAsync(cancellationToken);

            response.message = $"You can register again for the current deleted User in ERP.";
            // Complete must follow SaveChangesAsync, because disposing the scope without it rolls
            // back the tenant update.
            tranScope.Complete();
            return Envelope<SyncSEPDeleteTenantResponse>.Result.Ok(response);
        }
    }
}
