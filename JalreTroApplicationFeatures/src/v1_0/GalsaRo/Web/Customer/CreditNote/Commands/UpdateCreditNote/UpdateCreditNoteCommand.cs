/*
 * Defines the MediatR request for updating a credit note. The request carries the tenant and
 * configuration IDs plus the header and detail lines, and is answered with an Envelope of
 * UpdateCreditNoteResponse. Two plain shapes sit beside it: one pairs a header with its details,
 * and one holds an id with success and error messages.
 */
using MediatR;
using JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.CreditNote;
using JalreTro.Application.Common.Models;
using System.Collections.Generic;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.CreditNote.Commands.UpdateCreditNote
{
    public class UpdateCreditNoteCommand : IRequest<Envelope<UpdateCreditNoteResponse>>
    {
        /// <summary>
        /// The JSON names fix the camel-case keys that callers send for each property.
        /// </summary>
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }
        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }
		[JsonPropertyName("creditNoteHeader")]
		public CreditNoteHeader CreditNoteHeader { get; set; }
		[JsonPropertyName("creditNoteDetails")]
		public List<CreditNoteDetail> CreditNoteDetails { get; set; }


	}

	public class UpdateCreditNote
    {
        public CreditNoteHeader DocumentHeader { get; set; }
        public List<CreditNoteDetail> DocumentDetails { get; set; }    
    }

    public class ApiResult
    {
        public string Id { get; set; }
        public string SuccessMessage { get; set; }
        public string ErrorMessage { get; set; }
    }
}
