/*
 * MediatR request naming the tenant and configuration whose database should hold the B2B portal
 * user. The JSON names are camelCase, and the handler matches both values ignoring letter case.
 */
using MediatR;
using Microsoft.EntityFrameworkCore.ValueGeneration.Internal;
using Microsoft.Win32;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Helpers;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Commands.GetGalsaRoB2BUser;
public class GetGalsaRoB2BUserCommand : IRequest<Envelope<GetGalsaRoB2BUserResponse>>
{
    [JsonPropertyName("erpTenantID")]
    public string ERPTenantID { get; set; }

    [JsonPropertyName("galsaroConfigurationsID")]
    public string GalsaroConfigurationsID { get; set; }
}
