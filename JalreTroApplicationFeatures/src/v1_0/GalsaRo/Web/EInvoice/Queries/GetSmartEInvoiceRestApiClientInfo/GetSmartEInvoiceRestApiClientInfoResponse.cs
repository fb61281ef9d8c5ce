/*
 * Wraps the filled EInvoiceRestApiClientManager that the client-info query handler returns inside
 * its Envelope.
 */
using JalreTro.Application.Common.Helpers.GalsaRo.Web;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.EInvoice.Queries.GetSmartEInvoiceRestApiClientInfo;

public class GetSmartEInvoiceRestApiClientInfoResponse
{
    public EInvoiceRestApiClientManager clientManager { get; set; }
}
