/*
 * Rejects a blank or already used subdomain name before any write, then adds one tenant row and
 * one configuration row per listed connection, all keyed to a Guid created here. A single
 * SaveChangesAsync inside a TransactionScope commits them together. The command's Map methods
 * build the entities; this handler only fills missing configuration IDs and encrypts non-empty
 * passwords before adding them. The new Guid comes back as text in the response.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using System.Transactions;

namespace JalreTro.Application.Features.v1_0.Tenants.Commands.CreateTenant
{
    /// <summary>
    /// Adds a company with its ERP connections in one save. Connection passwords are stored
    /// encrypted, as GetTenantForEdit decrypts them.
    /// </summary>
    public class CreateTenantCommandHandler : IRequestHandler<CreateTenantCommand, Envelope<CreateTenantResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public CreateTenantCommandHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<CreateTenantResponse>> Handle(CreateTenantCommand request, CancellationToken cancellationToken)
        {
            if (string.IsNullOrWhiteSpace(request.SubdomainName))
                return Envelope<CreateTenantResponse>.Result.BadRequest(Resource.ValidationError_CompanyNameRequired, false);

            if (await _dbContext.Tenants.AnyAsync(t => t.SubdomainName == request.SubdomainName, cancellationToken))
                return Envelope<CreateTenantResponse>.Result.BadRequest(Resource.ValidationError_InvalidCompanyName, false);

            // Created once up front so the tenant row and every configuration row carry the same
            // key.
            var tenantId = Guid.NewGuid();

            // Enabled lets the ambient transaction follow the awaits below; without it the scope
            // cannot span the async calls.
            using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                await _dbContext.Tenants.AddAsync(request.MapToTenantEntity(tenantId), cancellationToken);

                foreach (var galsaroConfig in request.GalsaroConfigs)
                {
                    var config = request.MapToAcGalsaroConfigurationEntity(galsaroConfig, tenantId);
                    if (config.ID == Guid.Empty)
                        config.ID = Guid.NewGuid();
                    // Null or empty passwords are stored as they arrive; any other value is
                    // encrypted before the row is added.
                    if (!string.IsNullOrEmpty(config.GalsaroPwd))
                        config.GalsaroPwd = EncryptionService.EncryptData(config.GalsaroPwd, DataSecurityMethod.TripleDES_EldeNix);

                    await _dbContext.AcGalsaroConfigurations.AddAsync(config, cancellationToken);
                }

                await _dbContext.SaveChangesAsync(cancellationToken);
                // Reached only after a successful save; if SaveChangesAsync throws, disposing the
                // scope rolls the whole insert back.
                scope.Complete();
            }

            return Envelope<CreateTenantResponse>.Result.Ok(new CreateTenantResponse
            {
                Id = tenantId.ToString(),
                SuccessMessage = Resource.Tenant_TenantAddSuccess
            });
        }
    }
}
