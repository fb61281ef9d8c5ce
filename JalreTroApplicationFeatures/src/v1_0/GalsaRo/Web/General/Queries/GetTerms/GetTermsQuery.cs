/*
 * Request naming the tenant and configuration whose terms are listed, each serialized under a
 * camel-cased JSON name.
 */
using System.Text.Json.Serialization;
using JalreTro.Application.Common.Models;
using MediatR;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetTerms
{
    public class GetTermsQuery : IRequest<Envelope<GetTermsResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }
    }
}
