/*
 * Request for one stock item's POS details. The handler sends ConnectionID to the setup check and
 * Barcode and LocationID to the procedure.
 */
using MediatR;
using JalreTro.Application.Common.Models;

 
namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    public class GetGalsaRoStockPOSDetailsQuery : IRequest<Envelope<GetGalsaRoStockPOSDetailsResponse>>
    { 
        public string ConnectionID { get; set; }
        public string LocationID { get; set; }
        public string Barcode { get; set; }
    }
}
