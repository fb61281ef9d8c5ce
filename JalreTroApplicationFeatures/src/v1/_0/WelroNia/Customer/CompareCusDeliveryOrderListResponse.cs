/*
 * Defines the result of the delivery order comparison and the row shape it is built from. Dapper
 * fills ExecCompareResponseDeliveryOrder from the stored procedure, one row per detail line.
 * CompareResponseDetailsDeliveryOrder.MapFromEntity copies a row into a detail, and
 * CompareResponseDeliveryOrder.MapFromEntity builds a document header from a document's first row,
 * seeding its totals and match flag. Flags are "Y"/"N" strings rather than booleans, and the
 * handler tests them against those exact values.
 */
namespace JalreTro.Application.Features.v1._0.WelroNia.Customer
{
    /// <summary>
    /// CompareList is empty, not null, when the setup check fails, and otherwise holds one entry
    /// per document.
    /// </summary>
    public class CompareCusDeliveryOrderListResponse
    {
        public JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup.CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }

        public List<CompareResponseDeliveryOrder> CompareList { get; set; }
    }

    /// <summary>
    /// One document, keyed by DocumentMID, with the ERP and GalsaRo header IDs side by side.
    /// </summary>
    public class CompareResponseDeliveryOrder
    {
        public string DocumentMID { get; set; } = null!;

        public DateTime DocumentDate { get; set; }

        public string ConnectionID { get; set; } = null!;

        public string StockDepartmentIDERP { get; set; } = null!;

        public string StockDepartmentIDGalsaRo { get; set; } = null!;

        public string CustomerIDERP { get; set; } = null!;

        public string CustomerIDGalsaRo { get; set; } = null!;

        public string SalesmanIDERP { get; set; } = null!;

        public string SalesmanIDGalsaRo { get; set; } = null!;

        /// <summary>
        /// Taken from the document's first row, and later rows do not change it.
        /// </summary>
        public bool IsPendingApproval { get; set; } = false;

        public bool IsAllMatch { get; set; } = false;

        public List<CompareResponseDetailsDeliveryOrder> DetailsList { get; set; } = new();

        /// <summary>
        /// The item counts and quantity totals start from the first row, and the handler increases
        /// them for each later row of the same document.
        /// </summary>
        public int TotalItemERP { get; set; } = 0;

        public int TotalItemGalsaRo { get; set; } = 0;

        public decimal TotalQtyERP { get; set; } = 0m;

        public decimal TotalQtyGalsaRo { get; set; } = 0m;

        /// <summary>
        /// Builds a header from one row, with that row as its only detail. For example, a row with
        /// IsMissingInGalsaRo "Y", ERP quantity 5 and GalsaRo quantity 0 gives TotalItemERP 1,
        /// TotalItemGalsaRo 0, TotalQtyERP 5, TotalQtyGalsaRo 0 and IsAllMatch false.
        /// </summary>
        public static CompareResponseDeliveryOrder MapFromEntity(ExecCompareResponseDeliveryOrder details, string ConnectionID)
        {
            var DetailsList = new List<CompareResponseDetailsDeliveryOrder> { CompareResponseDetailsDeliveryOrder.MapFromEntity(details) };

            return new CompareResponseDeliveryOrder
            {
                DocumentMID = details.DocumentMID,
                DocumentDate = details.DocumentDate,
                ConnectionID = ConnectionID,
                IsPendingApproval = details.IsPendingApproval,
                IsAllMatch = !DetailsList.Where(x => x.IsQuantityMismatch == "Y" || x.IsMissingInGalsaRo == "Y" || x.IsMatchDocMismatch == "Y").Any() &&
                                details.ERP_StockDepartmentID == details.GalsaRo_StockDepartmentID && details.ERP_CustomerID == details.GalsaRo_CustomerID &&
                                details.ERP_SalesmanID == details.GalsaRo_SalesmanID,
                StockDepartmentIDGalsaRo = details.GalsaRo_StockDepartmentID,
                StockDepartmentIDERP = details.ERP_StockDepartmentID,
                CustomerIDGalsaRo = details.GalsaRo_CustomerID,
                CustomerIDERP = details.ERP_CustomerID,
                SalesmanIDGalsaRo = details.GalsaRo_SalesmanID,
                SalesmanIDERP = details.ERP_SalesmanID,

                DetailsList = DetailsList,
                TotalItemGalsaRo = details.IsMissingInGalsaRo == "Y" ? 0 : 1,
                TotalItemERP = 1,
                TotalQtyGalsaRo = details.GalsaRo_Quantity,
                TotalQtyERP = details.ERP_Quantity,
            };
        }
    }

    /// <summary>
    /// One detail line of a document, copied field for field from a procedure row.
    /// </summary>
    public class CompareResponseDetailsDeliveryOrder
    {
        public string DocumentDID { get; set; } = null!;

        public string DocumentMID { get; set; } = null!;

        public int ItemNo { get; set; }

        /// <summary>
        /// StockID and StockUOMID come from the ERP side, and the row's GalsaRo stock and UOM
        /// values are not copied.
        /// </summary>
        public string StockID { get; set; } = null!;

        public string StockUOMID { get; set; } = null!;

        public decimal QuantityERP { get; set; } = 0m;

        public decimal QuantityGalsaRo { get; set; } = 0m;

        /// <summary>
        /// Copied from the procedure's result, not computed from the two quantities.
        /// </summary>
        public decimal QuantityDifference { get; set; } = 0m;

        /// <summary>
        /// The "Y" and "-" initializers hold only when an instance is created without
        /// MapFromEntity, which overwrites each of these fields.
        /// </summary>
        public string IsMissingInGalsaRo { get; set; } = "Y";

        public string IsQuantityMismatch { get; set; } = "Y";

        public int MatchItemNoERP { get; set; }

        public int MatchItemNoGalsaRo { get; set; }

        public string MatchDocNoERP { get; set; } = "-";

        public string MatchDocNoGalsaRo { get; set; } = "-";

        public string MatchTypeERP { get; set; } = "-";

        public string MatchTypeGalsaRo { get; set; } = "-";

        public string IsMatchDocMismatch { get; set; } = "Y";

        public static CompareResponseDetailsDeliveryOrder MapFromEntity(ExecCompareResponseDeliveryOrder details)
        {
            return new CompareResponseDetailsDeliveryOrder
            {
                DocumentMID = details.DocumentMID,
                DocumentDID = details.DocumentDID,
                ItemNo = details.ItemNo,
                StockID = details.ERP_StockID,
                StockUOMID = details.ERP_UOM,
                QuantityERP = details.ERP_Quantity,
                QuantityGalsaRo = details.GalsaRo_Quantity,
                QuantityDifference = details.QuantityDifference,
                IsMissingInGalsaRo = details.IsMissingInGalsaRo,
                IsQuantityMismatch = details.IsQuantityMismatch,
                MatchDocNoERP = details.ERP_MatchDocNo,
                MatchDocNoGalsaRo = details.GalsaRo_MatchDocNo,
                MatchTypeERP = details.ERP_MatchType,
                MatchTypeGalsaRo = details.GalsaRo_MatchType,
                MatchItemNoGalsaRo = details.GalsaRo_MatchItemNo,
                MatchItemNoERP = details.ERP_MatchItemNo,
                IsMatchDocMismatch = details.IsMatchDocMismatch,
            };
        }
    }

    // Source data
    public class ExecCompareResponseDeliveryOrder
    {
        /// <summary>
        /// Dapper sets these properties from result columns with matching names, and a property
        /// with no matching column keeps its initializer, so a missing flag column reads as "Y".
        /// </summary>
        public string DocumentDID { get; set; } = null!;

        public string DocumentMID { get; set; } = null!;

        public DateTime DocumentDate { get; set; }

        public bool IsPendingApproval { get; set; } = false;

        public string ERP_StockDepartmentID { get; set; } = null!;

        public string GalsaRo_StockDepartmentID { get; set; } = null!;

        public string ERP_CustomerID { get; set; } = null!;

        public string GalsaRo_CustomerID { get; set; } = null!;

        public string ERP_SalesmanID { get; set; } = null!;

        public string GalsaRo_SalesmanID { get; set; } = null!;

        public int ItemNo { get; set; } = 0;

        public string ERP_StockID { get; set; } = null!;

        public string GalsaRo_StockID { get; set; } = null!;

        public string ERP_UOM { get; set; } = null!;

        public string GalsaRo_UOM { get; set; } = null!;

        /// <summary>
        /// ERP_Quantity and GalsaRo_Quantity are summed per document into TotalQtyERP and
        /// TotalQtyGalsaRo.
        /// </summary>
        public decimal ERP_Quantity { get; set; } = 0m;

        public decimal GalsaRo_Quantity { get; set; } = 0m;

        public decimal QuantityDifference { get; set; } = 0m;

        public string IsMissingInGalsaRo { get; set; } = "Y";

        public string IsQuantityMismatch { get; set; } = "Y";

        public int ERP_MatchItemNo { get; set; }

        public int GalsaRo_MatchItemNo { get; set; }

        public string ERP_MatchDocNo { get; set; } = "-";

        public string GalsaRo_MatchDocNo { get; set; } = "-";

        public string ERP_MatchType { get; set; } = "-";

        public string GalsaRo_MatchType { get; set; } = "-";

        public string IsMatchDocMismatch { get; set; } = "Y";
    }
}
