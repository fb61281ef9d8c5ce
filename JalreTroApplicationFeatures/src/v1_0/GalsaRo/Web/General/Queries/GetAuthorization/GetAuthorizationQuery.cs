using MediatR;
using JalreTro.Application.Common.Models;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetAuthorization
{
    /// <summary>
    /// Query for Getting Authorization
    /// </summary>
    public class GetAuthorizationQuery : IRequest<Envelope<GetAuthorizationResponse>>
    {
        /// <summary>
        /// ERP Tenant ID
        /// </summary>
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }
        /// <summary>
        /// GalsaRo Configurations ID
        /// </summary>
        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }

        /// <summary>
        /// User ID
        /// </summary>
        [JsonPropertyName("userID")]
        public string UserID { get; set; }

        /// <summary>
        /// Authorization
        /// </summary>
        [JsonPropertyName("authorization")]
        public string Authorization { get; set; }
    }
}
