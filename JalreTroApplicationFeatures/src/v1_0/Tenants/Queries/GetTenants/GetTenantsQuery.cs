/*
 * Handles a MediatR request that lists tenants with optional search, sorting and paging, and flags
 * each tenant that has an outdated Galsaro configuration. Filtering and sorting run in the
 * database, and all matches are loaded without tracking. Each tenant then gets its own query for
 * the outdated flag before it is mapped. Paging is applied only afterwards, to the in-memory list.
 */
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
namespace JalreTro.Application.Features.v1_0.Tenants.Queries.GetTenants;

public class GetTenantsQuery : FilterableQuery, IRequest<Envelope<GetTenantsResponse>>
{

    public class GetTenantsQueryHandler : IRequestHandler<GetTenantsQuery, Envelope<GetTenantsResponse>>
    {
        private readonly IApplicationDbContext _dbContext;
        public GetTenantsQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetTenantsResponse>> Handle(GetTenantsQuery request, CancellationToken cancellationToken)
        {
            // A blank or whitespace SearchText matches every tenant; otherwise SubdomainName must
            // contain it.
            var query = _dbContext.Tenants.Where(t => t.SubdomainName.Contains(request.SearchText) || String.IsNullOrWhiteSpace(request.SearchText)).AsQueryable();

            // Without SortBy, results are ordered by SubdomainName; otherwise the raw SortBy
            // string goes to the SortBy extension.
            query = string.IsNullOrWhiteSpace(request.SortBy) ? query.OrderBy(r => r.SubdomainName) : query.SortBy(request.SortBy);

            var tenantItems = await query.AsNoTracking().ToListAsync();
            var mappedTenantItems = new List<TenantItem>();

            foreach (var tenant in tenantItems)
            {
                var tenantItem = TenantItem.MapFromEntity(tenant, await GetGalsaroERPUpdateStatus(tenant));
                mappedTenantItems.Add(tenantItem);
            }

            // All matching tenants, and their status queries, are processed before the page is
            // cut, so 50 matches at 10 rows per page still run 50 status queries.
            var pagedTenantItems = await mappedTenantItems.ToPagedListAsync(request.PageNumber, request.RowsPerPage);

            var response = new GetTenantsResponse
            {
                Tenants = pagedTenantItems
            };
            return Envelope<GetTenantsResponse>.Result.Ok(response);
        }

        private async Task<bool> GetGalsaroERPUpdateStatus(Tenant tenant)
        {
            // True when the tenant has at least one configuration whose IsUpdatedLatestVersion is
            // false; a tenant with no configurations yields false.
            return await _dbContext.AcGalsaroConfigurations.Where(x => x.TenantID == tenant.Id).AnyAsync(x => x.IsUpdatedLatestVersion == false);
        }
    }
}
