/*
 * Defines the paged tenant-list response and the per-tenant row it carries.
 */
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using System;

namespace JalreTro.Application.Features.v1_0.Tenants.Queries.GetTenants;

public class GetTenantsResponse
{
    public PagedList<TenantItem> Tenants { get; set; }
}

public class TenantItem : AuditableDto
{
    public string Id { get; set; }
    public string SubdomainName { get; set; }
    public bool Enabled { get; set; }
    public bool IsSEPRegistered { get; set; }
    public bool IsGalsaroOutdatedVersionExist { get; set; }
    public string? Subdomain { get; set; }
    public DateTime? ValidFrom { get; set; }
    public DateTime? ValidUntil { get; set; }
    
    /// <summary>
    /// Sets only the id, name, enabled and SEP-registration fields plus the supplied outdated flag;
    /// Subdomain, ValidFrom and ValidUntil stay null, and no AuditableDto members are set here.
    /// </summary>
    public static TenantItem MapFromEntity(Tenant tenant, bool isGalsaroOutdatedVersionExist)
    {
        return new TenantItem()
        {
            Id = tenant.Id.ToString(),
            SubdomainName = tenant.SubdomainName,
            Enabled = tenant.Enabled,
            IsSEPRegistered = tenant.IsSEPRegistered,
            IsGalsaroOutdatedVersionExist = isGalsaroOutdatedVersionExist
        };
    }
}
