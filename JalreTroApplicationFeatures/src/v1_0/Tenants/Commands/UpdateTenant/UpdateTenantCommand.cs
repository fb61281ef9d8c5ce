/*
 * Updates one tenant from the edit screen's payload. The Id must parse as a Guid that names a
 * stored tenant; otherwise a BadRequest or NotFound envelope returns before anything changes.
 * Inside a TransactionScope the tracked tenant takes the posted name and Enabled flag. The posted
 * connection list is then matched by ID against the tenant's stored configurations, and one
 * SaveChangesAsync writes the edits, inserts and deletions together.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using JalreTro.Domain.Entities;
using System.Transactions;

namespace JalreTro.Application.Features.v1_0.Tenants.Commands.UpdateTenant
{
    /// <summary>
    /// Saves the company's name, state and ERP connections as the edit screen sends them back:
    /// listed connections are updated or added, connections left out are removed.
    /// </summary>
    public class UpdateTenantCommand : IRequest<Envelope<string>>
    {
        public string Id { get; set; }
        public string SubdomainName { get; set; }
        public bool Enabled { get; set; }
        public string? ConcurrencyStamp { get; set; }
        public List<GalsaroConfigForPost> GalsaroConfigs { get; set; } = new List<GalsaroConfigForPost>();

        public class UpdateTenantCommandHandler : IRequestHandler<UpdateTenantCommand, Envelope<string>>
        {
            private readonly IApplicationDbContext _dbContext;

            public UpdateTenantCommandHandler(IApplicationDbContext dbContext)
            {
                _dbContext = dbContext;
            }

            public async Task<Envelope<string>> Handle(UpdateTenantCommand request, CancellationToken cancellationToken)
            {
                // Null, empty and non-Guid text such as "abc" all end here.
                if (string.IsNullOrEmpty(request.Id) || !Guid.TryParse(request.Id, out Guid tenantId))
                    return Envelope<string>.Result.BadRequest(Resource.ValidationError_InvalidCompanyId, false);

                // The tenant is tracked, so the assignments inside the scope are saved without an
                // explicit Update call.
                Tenant tenant = await _dbContext.Tenants.Where(t => t.Id == tenantId).FirstOrDefaultAsync(cancellationToken);
                if (tenant == null)
                    return Envelope<string>.Result.NotFound(Resource.ValidationError_TheCompanyNotFound, false);

                using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    tenant.SubdomainName = request.SubdomainName;
                    tenant.Enabled = request.Enabled;

                    // Loaded once and tracked; this list, which holds only this tenant's rows,
                    // serves both the matching and the removal step.
                    var existingConfigs = await _dbContext.AcGalsaroConfigurations.Where(c => c.TenantID == tenantId).ToListAsync(cancellationToken);

                    foreach (var galsaroConfig in request.GalsaroConfigs)
                    {
                        // Each posted password is encrypted again on every save, so the client
                        // must send plaintext; a null or empty value passes through unchanged and
                        // replaces what was stored.
                        var pwd = string.IsNullOrEmpty(galsaroConfig.GalsaroPwd) ? galsaroConfig.GalsaroPwd : EncryptionService.EncryptData(galsaroConfig.GalsaroPwd, DataSecurityMethod.TripleDES_EldeNix);
                        // An ID that is not among this tenant's stored rows, including Guid.Empty,
                        // is treated as a new connection.
                        var config = existingConfigs.FirstOrDefault(c => c.ID == galsaroConfig.ID);
                        if (config == null)
                        {
                            // IsUpdatedLatestVersion is set only for new rows; the update branch
                            // below leaves the stored value.
                            await _dbContext.AcGalsaroConfigurations.AddAsync(new AcGalsaroConfigurations
                            {
                                ID = galsaroConfig.ID == Guid.Empty ? Guid.NewGuid() : galsaroConfig.ID,
                                TenantID = tenantId,
                                GalsaroDesc = galsaroConfig.GalsaroDesc,
                                GalsaroServer = galsaroConfig.DBServerFullName,
                                GalsaroConStr = galsaroConfig.GalsaroConStr,
                                GalsaroUsername = galsaroConfig.GalsaroUsername,
                                GalsaroPwd = pwd,
                                DatabaseName = galsaroConfig.DatabaseName,
                                IsUpdatedLatestVersion = true
                            }, cancellationToken);
                            continue;
                        }

                        config.GalsaroDesc = galsaroConfig.GalsaroDesc;
                        config.GalsaroServer = galsaroConfig.DBServerFullName;
                        config.GalsaroConStr = galsaroConfig.GalsaroConStr;
                        config.GalsaroUsername = galsaroConfig.GalsaroUsername;
                        config.GalsaroPwd = pwd;
                        config.DatabaseName = galsaroConfig.DatabaseName;
                    }

                    // Example: stored A, B, C and posted B, D gives B updated, D added, A and C
                    // removed; D is not in existingConfigs, so it is never removed here. An empty
                    // posted list removes every stored configuration of the tenant.
                    _dbContext.AcGalsaroConfigurations.RemoveRange(existingConfigs.Where(c => !request.GalsaroConfigs.Any(g => g.ID == c.ID)));

                    await _dbContext.SaveChangesAsync(cancellationToken);
                    // Reached only after the save succeeds; otherwise disposal rolls everything
                    // back.
                    scope.Complete();
                }

                return Envelope<string>.Result.Ok(Resource.Tenant_TenantUpdateSuccess);
            }
        }
    }
}
