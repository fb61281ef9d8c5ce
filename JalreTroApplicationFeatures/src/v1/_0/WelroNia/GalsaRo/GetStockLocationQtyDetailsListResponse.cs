/*
 * Response for the per-location quantity list, holding the setup result, UTC sync time, the rows
 * and a found flag.
 */
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    public class GetStockLocationQtyDetailsListResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; } 
        public DateTime SyncedDate { get; set; }
        /// <summary>
        /// Defaults to an empty list so callers never get null, even on the not-set-up path.
        /// </summary>
        public List<GalsaRoStockLocationQtyD> StockLocationQtyList { get; set; } = new List<GalsaRoStockLocationQtyD>(); 

        public bool IsStockFound { get; set; } = false;
    }

    /// <summary>
    /// One procedure row per location. The quantities and price keep 0 when the procedure returns
    /// no column with a matching name.
    /// </summary>
    public class GalsaRoStockLocationQtyD  
    { 
        public string AcStockID { get; set; }
        public string AcStockUOMID { get; set; }
        public string AcLocationID { get; set; }
        public string AcLocationDesc { get; set; }
        public decimal BalanceQuantity { get; set; } = 0;
        public decimal SalesQuantity { get; set; } = 0;
        public decimal IncomingQuantity { get; set; } = 0;
        public decimal StockPosPrice { get; set; } = 0;
    }
}
