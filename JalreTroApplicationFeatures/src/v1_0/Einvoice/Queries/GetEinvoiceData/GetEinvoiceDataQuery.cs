using MediatR;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.Einvoice.Queries.GetEinvoiceData
{
    /// <summary>
    /// Identifies a document by GalsaRo configuration and document number.
    /// </summary>
    public class GetEinvoiceDataQuery : IRequest<Envelope<GetEinvoiceDataResponse>>
    {
        public Guid AcGalsaroConfigurationID { get; set; }
        public string DocumentNumber { get; set; }
    }
}
