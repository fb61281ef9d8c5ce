/*
 * A MediatR request carrying only the ERPTenantID whose company profile is wanted.
 */
using MediatR;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1_0.Shared.Functions.GetCompanyProfile;

public class GetCompanyProfileQuery : IRequest<Envelope<GetCompanyProfileResponse>>
{
    public string ERPTenantID { get; set; }
}
