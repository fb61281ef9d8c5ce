/*
 * A MediatR request asking whether location control applies to a user for a given object and
 * company. The handler answers with an Envelope wrapping GetIsEnabledLocationControlResponse,
 * after checking both object-level and company-level settings and the user's access-all-locations
 * flag.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.User.Queries.GetIsEnabledLocationControl
{
    public class GetIsEnabledLocationControlQuery : IRequest<Envelope<GetIsEnabledLocationControlResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }

        [JsonPropertyName("userID")]
        public string UserID { get; set; }

        [JsonPropertyName("companyID")]
        public string CompanyID { get; set; }

        [JsonPropertyName("objectID")]
        public string ObjectID { get; set; }

    }
}
