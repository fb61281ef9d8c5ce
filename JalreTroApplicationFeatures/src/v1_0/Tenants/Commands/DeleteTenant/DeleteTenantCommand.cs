/*
 * Deletes one tenant together with the data tied to it. Handle checks that Id parses as a Guid and
 * loads the tenant. Inside a transaction scope it then marks for removal the tenant, its
 * configurations, users and roles. Through the configuration IDs it also marks the smart-updater,
 * connection, connection-settings and configuration-user rows that refer to them. One
 * SaveChangesAsync call writes every deletion before the scope is completed. Results come back as
 * an Envelope: BadRequest for a bad ID, NotFound for an unknown tenant, Ok on success.
 */
using MediatR;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;

namespace JalreTro.Application.Features.v1_0.Tenants.Commands.DeleteTenant
{
    public class DeleteTenantCommand : IRequest<Envelope<string>>
    {
        public string Id { get; set; }

        public class DeleteTenantCommandHandler : IRequestHandler<DeleteTenantCommand, Envelope<string>>
        {
            private readonly IApplicationDbContext _dbContext;
            private readonly IOptions<IdentityOptions> _identityOptions;

            public DeleteTenantCommandHandler(IApplicationDbContext dbContext, IOptions<IdentityOptions> identityOptions)
            {
                _dbContext = dbContext;
                _identityOptions = identityOptions;
            }

            public async Task<Envelope<string>> Handle(DeleteTenantCommand request, CancellationToken cancellationToken)
            {
                // Empty input and text that is not a Guid both end here; for example, "abc"
                // returns BadRequest before any database access.
                if (string.IsNullOrEmpty(request.Id) || !Guid.TryParse(request.Id, out Guid tenantId))
                {
                    return Envelope<string>.Result.BadRequest(Resource.ValidationError_InvalidCompanyId, false);
                }

                // Unlike the later lookups, this query keeps global query filters, so a tenant
                // they hide is reported as not found.
                var tenant = await _dbContext.Tenants
                    .Where(t => t.Id == tenantId)
                    .FirstOrDefaultAsync(cancellationToken);

                if (tenant == null)
                {
                    return Envelope<string>.Result.NotFound(Resource.ValidationError_TheCompanyNotFound, false);
                }

                // Async flow is enabled so the ambient transaction follows the awaits below. If
                // anything throws before Complete, disposing the scope rolls the work back.
                using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    // Remove only marks the tenant as deleted in the change tracker; nothing
                    // reaches the database until SaveChangesAsync.
                    _dbContext.Tenants.Remove(tenant);

                    // IgnoreQueryFilters makes rows hidden by global filters count too, so they
                    // are deleted with the tenant.
                    var configsToRemove = await _dbContext.AcGalsaroConfigurations
                               .IgnoreQueryFilters()
                               .Where(t => t.TenantID == tenant.Id)
                               .ToListAsync(cancellationToken);

                    var usersToRemove = await _dbContext.Users.IgnoreQueryFilters()
                               .Where(x => x.TenantId == tenant.Id)
                               .ToListAsync(cancellationToken);

                    var rolesToRemove = await _dbContext.Roles.IgnoreQueryFilters()
                               .Where(x => x.TenantId == tenant.Id)
                               .ToListAsync(cancellationToken);

                    // Keys are compared as upper-case strings because the dependent tables hold
                    // the configuration ID as text. A lower-case Guid string and an upper-case
                    // stored value then match.
                    var configsIDToRemove = configsToRemove.Select(c => c.ID.ToString().ToUpper()).ToList();

                    // With no configurations there is nothing for the dependent rows to point at,
                    // so those lookups are skipped.
                    if (configsIDToRemove.Count > 0)
                    {
                        // ToList runs before Where, so the whole table is loaded and the
                        // case-insensitive match is done in memory.
                        var smartUpdaterRecords = _dbContext.AcSmartUpdaterGalsaro.ToList()
                            .Where(x => configsIDToRemove.Contains(x.AcGalsaroConfigurationID.ToUpper()))
                            .ToList();

                        _dbContext.AcSmartUpdaterGalsaro.RemoveRange(smartUpdaterRecords);

                        var welroniaConnectionsToRemove = _dbContext.AcWelroNiaConnections.IgnoreQueryFilters().ToList()
                            .Where(x => configsIDToRemove.Contains(x.AcGalsaroConfigurationID.ToUpper()))
                            .ToList();

                        // The settings, barcode-rule and document-number tables are keyed by
                        // connection, so they are found through these connection IDs rather than
                        // the configuration IDs.
                        var welroniaConnectionsIDToRemove = welroniaConnectionsToRemove.Select(c => c.AcWelroNiaConnectionID.ToUpper()).ToList();

                        var welroniaUserSysDocNosToRemove = _dbContext.AcWelroNiaSysDocNo.IgnoreQueryFilters().ToList()
                            .Where(x => welroniaConnectionsIDToRemove.Contains(x.AcWelroNiaConnectionID.ToUpper()))
                            .ToList();

                        var welroniaUserSysBarcodeScanRulesToRemove = _dbContext.AcWelroNiaSysBarcodeScanRule.IgnoreQueryFilters().ToList()
                            .Where(x => welroniaConnectionsIDToRemove.Contains(x.AcWelroNiaConnectionID.ToUpper()))
                            .ToList();

                        var welroniaUserSysSettingsToRemove = _dbContext.AcWelroNiaSysSettings.IgnoreQueryFilters().ToList()
                            .Where(x => welroniaConnectionsIDToRemove.Contains(x.AcWelroNiaConnectionID.ToUpper()))
                            .ToList();

                        var welroniaGalsaroUserToRemove = _dbContext.AcGalsaroUsers.IgnoreQueryFilters().ToList()
                            .Where(x => configsIDToRemove.Contains(x.AcGalsaroConfigurationID.ToUpper()))
                            .ToList();

                        _dbContext.AcWelroNiaSysDocNo.RemoveRange(welroniaUserSysDocNosToRemove);
                        _dbContext.AcWelroNiaSysBarcodeScanRule.RemoveRange(welroniaUserSysBarcodeScanRulesToRemove);
                        _dbContext.AcWelroNiaSysSettings.RemoveRange(welroniaUserSysSettingsToRemove);
                        _dbContext.AcWelroNiaConnections.RemoveRange(welroniaConnectionsToRemove);
                        _dbContext.AcGalsaroUsers.RemoveRange(welroniaGalsaroUserToRemove);
                    }

                    // Configurations, users and roles are removed whether or not any dependent
                    // rows were found.
                    _dbContext.AcGalsaroConfigurations.RemoveRange(configsToRemove);
                    _dbContext.Users.RemoveRange(usersToRemove);
                    _dbContext.Roles.RemoveRange(rolesToRemove);

                    await _dbContext.SaveChangesAsync(cancellationToken);
                    // Complete is reached only after the save succeeds; the commit itself happens
                    // when the scope is disposed.
                    scope.Complete();
                }

                return Envelope<string>.Result.Ok(Resource.Tenant_TenantDeleteSuccess);
            }

            private void DisablePasswordComplexity()
            {
                _identityOptions.Value.Password.RequireDigit = false;
                _identityOptions.Value.Password.RequireLowercase = false;
                _identityOptions.Value.Password.RequireNonAlphanumeric = false;
                _identityOptions.Value.Password.RequireUppercase = false;
            }
        }
    }
}
