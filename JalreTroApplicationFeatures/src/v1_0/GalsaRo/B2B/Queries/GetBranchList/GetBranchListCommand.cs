/*
 * MediatR request for a tenant's branch list. It gives only the tenant ID, under a camelCase JSON
 * name, and the handler compares it ignoring letter case.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Helpers;
using JalreTro.Domain.Entities;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetBranchList;

public class GetBranchListCommand : IRequest<Envelope<GetBranchListResponse>>
{
    [JsonPropertyName("erpTenantID")]
    public string ERPTenantID { get; set; }
}
