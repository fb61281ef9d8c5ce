/*
 * Request holding the connection and header identifiers of one stock adjustment to delete,
 * answered with an envelope.
 */
using JalreTro.Application.Common.Models;
using MediatR;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class DeleteStockAdjustmentCommand : IRequest<Envelope<CommonResponseWelroNia>>
    {
        public string ConnectionID { get; set; }
        public string StockAdjustmentMID { get; set; }
    }
}
