/*
 * Carries the tenant's company profiles as one encrypted JSON string.
 */
namespace JalreTro.Application.Features.v1_0.Shared.Functions.GetCompanyProfile;

public class GetCompanyProfileResponse
{
    public string companyData { get; set; }
}
