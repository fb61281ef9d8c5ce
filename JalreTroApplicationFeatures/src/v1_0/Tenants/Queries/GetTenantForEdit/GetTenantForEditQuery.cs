/*
 * Handles a MediatR request that loads one tenant for editing, together with every Galsaro
 * configuration row linked to it. The string id is parsed as a Guid first, so a malformed id
 * returns a BadRequest envelope before any database work. A missing tenant returns NotFound.
 * Configuration rows are projected into GalsaroConfigForGet items, with stored passwords
 * decrypted, and then passed with the tenant to GetTenantForEditResponse.MapFromEntity, whose
 * result is wrapped in an Ok envelope.
 */
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using JalreTro.AppResources;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;
namespace JalreTro.Application.Features.v1_0.Tenants.Queries.GetTenantForEdit;

public class GetTenantForEditQuery : IRequest<Envelope<GetTenantForEditResponse>>
{
    public string Id { get; set; }

    public class GetTenantForEditQueryHandler : IRequestHandler<GetTenantForEditQuery, Envelope<GetTenantForEditResponse>>
    {
        private readonly IApplicationDbContext _dbContext;
        private readonly IOptions<IdentityOptions> _identityOptions;
        public GetTenantForEditQueryHandler(IApplicationDbContext dbContext,
            IOptions<IdentityOptions> identityOptions)
        {
            _dbContext = dbContext;
            _identityOptions = identityOptions;
        }


        public async Task<Envelope<GetTenantForEditResponse>> Handle(GetTenantForEditQuery request, CancellationToken cancellationToken)
        {
            // TryParse rejects null, empty and non-Guid strings alike, so "abc" yields BadRequest;
            // the parsed tenantId is then reused by both queries below.
            if (!Guid.TryParse(request.Id, out var tenantId)) return Envelope<GetTenantForEditResponse>.Result.BadRequest(Resource.ValidationError_InvalidCompanyId);

            Tenant tenant = await _dbContext.Tenants.Where(t => t.Id == tenantId).FirstOrDefaultAsync(cancellationToken);
            if (tenant is null) return Envelope<GetTenantForEditResponse>.Result.NotFound(Resource.ValidationError_UnableToLoadCompany);

            // The synchronous ToList materializes this query, so the cancellation token does not
            // reach it. A null stored password stays null instead of being passed to DecryptData,
            // and a tenant with no configurations gets an empty list.
            List<GalsaroConfigForGet> galsaroconfigs = _dbContext.AcGalsaroConfigurations.Where(t => t.TenantID == tenantId).Select(config => new GalsaroConfigForGet
            {
                ID = config.ID.ToString(),
                GalsaroDesc = config.GalsaroDesc,
                GalsaroServer = config.GalsaroServer,
                GalsaroUsername = config.GalsaroUsername,
                GalsaroPwd = config.GalsaroPwd != null ? EncryptionService.DecryptData(config.GalsaroPwd, DataSecurityMethod.TripleDES_EldeNix) : null,
                GalsaroConStr = config.GalsaroConStr,
                IsUpdatedLatestVersion = config.IsUpdatedLatestVersion,
                ConcurrencyStamp = config.ConcurrencyStamp
            }).ToList();
            var tenantForEditResponse = GetTenantForEditResponse.MapFromEntity(tenant, galsaroconfigs);
            return Envelope<GetTenantForEditResponse>.Result.Ok(tenantForEditResponse);
        }

        /// <summary>
        /// Turns off the digit, lowercase, non-alphanumeric and uppercase password requirements on
        /// the IdentityOptions value held by the injected options instance.
        /// </summary>
        private void DisablePasswordComplexity()
        {
            _identityOptions.Value.Password.RequireDigit = false;
            _identityOptions.Value.Password.RequireLowercase = false;
            _identityOptions.Value.Password.RequireNonAlphanumeric = false;
            _identityOptions.Value.Password.RequireUppercase = false;
        }
    }
}
