/*
 * Response shape for a location list. Each entry is a flat string record of a location's ID,
 * owning company ID and description.
 */
using JalreTro.Domain.Entities;
using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Locations.Queries.GetLocations
{
    public class GetLocationsResponse
    {
        public List<AcLocation> Locations { get; set; }
    }

    /// <summary>
    /// One location row, with all three columns kept as strings.
    /// </summary>
    public class AcLocation
    {
        public string AcLocationID { get; set; }
        public string AcCompanyID { get; set; }
        public string AcLocationDesc { get; set; }
    }
}
