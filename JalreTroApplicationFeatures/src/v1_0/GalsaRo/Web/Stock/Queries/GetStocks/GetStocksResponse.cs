/*
 * Stock reply: IsDetail decides which list is filled, and stockRecordCount holds the total from
 * COUNT(*) OVER().
 */
using JalreTro.Application.Common.Helpers.GalsaRo.Web.AcStockObjects;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Stock.Queries.GetStocks;

public class GetStocksResponse
{
    public List<AcStock> stockList { get; set; }
    public List<StockHeader> stockListingHeaders { get; set; }
    public int stockRecordCount { get; set; }
}
