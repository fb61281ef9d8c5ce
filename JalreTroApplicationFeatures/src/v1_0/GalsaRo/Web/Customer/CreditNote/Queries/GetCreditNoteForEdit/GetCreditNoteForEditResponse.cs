/*
 * Result shape of the edit query: the credit note header under CreditNoteMaster and its detail
 * lines in display order.
 */
using JalreTro.Application.Common.Helpers.GalsaRo.Web.Customer.CreditNote;
using System.Collections.Generic;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.CreditNote.Queries.GetCreditNoteForEdit
{
	public class GetCreditNoteForEditResponse
	{
		public CreditNoteHeader CreditNoteMaster { get; set; }
		public List<CreditNoteDetail> CreditNoteDetails { get; set; }
	}
}
