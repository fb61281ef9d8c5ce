/*
 * Result shape for the location query. It reuses the AcLocation type from the Locations feature
 * namespace, so both features share one record shape.
 */
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Locations.Queries.GetLocations;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetLocations
{
    public class GetLocationsResponse
    {
        public List<AcLocation> Locations { get; set; }
    }
}
