/*
 * Nullable tenant key; a row can carry no tenant at all.
 */
using System;

namespace JalreTro.Domain.Common.Contracts
{
    public interface IMayHaveTenant
    {
        Guid? TenantId { get; set; }
    }
}
