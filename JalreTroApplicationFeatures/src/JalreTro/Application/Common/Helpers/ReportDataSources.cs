/*
 * Defines a fixed set of string constants that other code can use as data source keys instead of
 * repeating literal strings. Each constant's value is identical to its identifier, and the class
 * holds no state or logic.
 */
namespace JalreTro.Application.Common.Helpers
{
    public class ReportDataSources
    {
        /// <summary>
        /// These are const fields, so their values are copied into every calling assembly at
        /// compile time. Changing a value means those callers must be recompiled to see it.
        /// </summary>
        public const string AdvanceCostData = "AdvanceCostData";
        public const string ArticleMasterData = "ArticleMasterData";
        public const string ArticleSummaryData = "ArticleSummaryData";
        public const string CreditNoteAdjustmentData = "CreditNoteAdjustmentData";
        public const string DetailData = "DetailData";
        public const string DocumentAsData = "DocumentAsData";
        public const string FlattenByStaffData = "FlattenByStaffData";
        public const string GLData = "GLData";
        public const string GSTData = "GSTData";
        public const string GSTSummaryData = "GSTSummaryData";
        public const string MasterData = "MasterData";
        /// <summary>
        /// The value keeps its underscore, so any exact string match treats it as a key separate
        /// from MasterData.
        /// </summary>
        public const string MasterData_2 = "MasterData_2";
        public const string MasterDataOnly = "MasterDataOnly";
        public const string MatchData = "MatchData";
        public const string MatchDocumentData = "MatchDocumentData";
        public const string MeterData = "MeterData";
        public const string MovementData = "MovementData";
        public const string PaymentData = "PaymentData";
        public const string POSData = "POSData";
        public const string RateData = "RateData";
        /// <summary>
        /// The value repeats the identifier character for character, as with every other constant
        /// in this class.
        /// </summary>
        public const string StockBillOfMateriaData = "StockBillOfMateriaData";
        public const string StockCompatibleData = "StockCompatibleData";
        public const string StockImageData = "StockImageData";
        public const string StockMultiBarcodeData = "StockMultiBarcodeData";
        public const string StockSupplierData = "StockSupplierData";
    }
}
