/*
 * Flattens a tenant entity and its already-built Galsaro configuration list into the edit DTO
 * returned by the tenant-for-edit query.
 */
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using System.Collections.Generic;

namespace JalreTro.Application.Features.v1_0.Tenants.Queries.GetTenantForEdit;

public class GetTenantForEditResponse : AuditableDto
{
    public string ID { get; set; }
    public string SubdomainName { get; set; }
    public bool Enabled { get; set; }
    public string ConcurrencyStamp { get; set; }
    /// <summary>
    /// Defaults to an empty list, but MapFromEntity replaces it with the caller's list as given, so
    /// passing null leaves it null.
    /// </summary>
    public List<Common.Helpers.GalsaroConfigForGet> GalsaroConfigs { get; set; } = new List<Common.Helpers.GalsaroConfigForGet>();
    public static GetTenantForEditResponse MapFromEntity(Tenant tenant, List<Common.Helpers.GalsaroConfigForGet> GalsaroConfigs)
    {
        return new GetTenantForEditResponse
        {
            ID = tenant.Id.ToString(),
            SubdomainName = tenant.SubdomainName,
            Enabled = tenant.Enabled,
            GalsaroConfigs = GalsaroConfigs,
            ConcurrencyStamp = tenant.ConcurrencyStamp
        };
    }
}
