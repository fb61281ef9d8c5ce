/*
 * Request for the local balance of a single statement document. The handler matches CustomerID,
 * DocumentType and DocumentNo exactly against AcCusStatementM rows.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetLocalBalance
{
    public class GetLocalBalanceQuery : IRequest<Envelope<GetLocalBalanceResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }

        [JsonPropertyName("customerID")]
        public string CustomerID { get; set; }

        /// <summary>
        /// Together with DocumentType and CustomerID, this identifies the row whose balance is
        /// read.
        /// </summary>
        [JsonPropertyName("documentNo")]
        public string DocumentNo { get; set; }

        [JsonPropertyName("documentType")]
        public string DocumentType { get; set; }

    }

}
