/*
 * Shapes the stock adjustment type reply: setup result, UTC sync stamp, and the rows read by the
 * procedure.
 */
using System;
using System.Collections.Generic;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Domain.Entities;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    public class GetGalsaRoStockAdjustmentTypeListResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        public DateTime SyncedDate { get; set; }
        public List<GalsaRoStockAdjustmentType> StockAdjustmentTypeList { get; set; } = new List<GalsaRoStockAdjustmentType>();
    }

    public class GalsaRoStockAdjustmentType
    {
        public string AcStockAdjustmentTypeID { get; set; } = null!;
        public string AcStockAdjustmentTypeDesc { get; set; } = null!;
        public string PlusMinus { get; set; }
        /// <summary>
        /// Defaults to 0 when not assigned; the handler copies it from each mapped row.
        /// </summary>
        public int AdjustmentFactor { get; set; }
    }
}
