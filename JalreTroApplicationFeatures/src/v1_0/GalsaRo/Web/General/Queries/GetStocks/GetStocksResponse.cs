/*
 * Result shape for the stock query. stockList holds one entry per stock on the page, and
 * stockUOMList holds the unit-of-measure rows belonging to those stocks.
 */
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetStocks
{
    public class GetStocksResponse
    {
        public List<StockItem> stockList { get; set; }
        public List<StockItemUOM> stockUOMList { get; set; }
    }
}
