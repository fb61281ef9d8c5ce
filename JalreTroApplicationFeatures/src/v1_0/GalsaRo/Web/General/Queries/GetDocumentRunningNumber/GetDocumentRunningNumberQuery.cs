/*
 * Request message for a document running number. It is a MediatR query carrying the tenant,
 * configuration, user, company, document type and document date, and its answer is an Envelope
 * that wraps GetDocumentRunningNumberResponse.
 */
using MediatR;
using System.Text.Json.Serialization;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetDocumentRunningNumber
{
    public class GetDocumentRunningNumberQuery : IRequest<Envelope<GetDocumentRunningNumberResponse>>
    {
        #region Request Parameters
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }
        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }
        [JsonPropertyName("userID")]
        public string UserID { get; set; }
        [JsonPropertyName("companyID")]
        public string CompanyID { get; set; }
        [JsonPropertyName("documentType")]
        public string DocumentType { get; set; }
        /// <summary>
        /// DocumentDate is a DateTime, so the JSON value has to parse as a date. The other five
        /// parameters bind as plain strings.
        /// </summary>
        [JsonPropertyName("documentDate")]
        public DateTime DocumentDate { get; set; }
        #endregion
    }
}
