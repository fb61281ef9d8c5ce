/*
 * Request naming the connection, the stock item and its unit of measure whose per-location
 * quantities are listed.
 */
using MediatR;
using JalreTro.Application.Common.Models;

 
namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    public class GetStockLocationQtyDetailsListQuery : IRequest<Envelope<GetStockLocationQtyDetailsListResponse>>
    { 
        public string ConnectionID { get; set; } 
        public string AcStockID { get; set; } 
        public string AcStockUOMID { get; set; }  
    }
}
