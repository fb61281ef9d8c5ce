/*
 * Declares a MediatR request with a connection ID and a stock transit master ID, answered with an
 * Envelope of SyncResponseWelroNia.
 */
using MediatR;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class SyncStockTransitListCommand : IRequest<Envelope<SyncResponseWelroNia>>
    {
        public string? ConnectionID { set; get; }

        public string? StockTransitMID { get; set; }
    }
}
