/*
 * Result of GetAllLocationQueryHandler: locations grouped per galsaro configuration, the
 * version-check outcome, and the locally stored compatible version.
 */
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.SEPSetup.Queries.GetAllLocation;

public class GetAllLocationResponse
{
	public List<CompaniesLocation> CompaniesLocationList { get; set; }
	public bool IsVersionCompatible { get; set; }
	public string GalsaroCompatibleVersion { get; set; }
}
