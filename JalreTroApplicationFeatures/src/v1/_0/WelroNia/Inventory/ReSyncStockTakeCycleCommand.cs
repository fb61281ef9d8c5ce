/*
 * Request for re-syncing a stock-take cycle, identified by connection ID and cycle ID.
 */
using MediatR;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

public class ReSyncStockTakeCycleCommand : IRequest<Envelope<CommonResponseWelroNia>>
{
    public string? ConnectionID { get; set; }
    public string? StockTakeCycleID { get; set; }
}
