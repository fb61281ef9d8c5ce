/*
 * A MediatR request to sync a connection's stock adjustments, answered with an enveloped list of
 * per-document results.
 */
using MediatR;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

public class SyncStockAdjustmentListCommand : IRequest<Envelope<SyncResponseWelroNia>>
{
  public string ConnectionID { get; set; }
  public string StockAdjustmentMID { get; set; }
}
