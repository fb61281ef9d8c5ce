/*
 * Turns a stored goods receive record header and its detail rows into display models.
 * SupGoodsReceiveRecordERP.MapFromEntity copies the header fields and maps every detail entity
 * through SupGoodsReceiveRecordDERP.MapFromEntity into SupGoodsReceiveRecordDList, keeping list
 * order. It also looks up creator and modifier names in a user list the caller supplies, and
 * derives two flags from header data. The defaults on the display properties apply only to
 * instances built without MapFromEntity, because MapFromEntity assigns each of them.
 */
namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;

/// <summary>
/// Header display model. DocumentFinalAmount and DocumentLocalFinalAmount are copied from the
/// header as they are, not summed from the detail rows.
/// </summary>
public class SupGoodsReceiveRecordERP
{
    public string DocumentMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public int Status { get; set; }
    public string ConnectionID { get; set; }
    public string TerminalID { get; set; }
    public string LocationID { get; set; }
    public string VehicleNumber { get; set; }
    public string SupplierID { get; set; }
    public string TermID { get; set; }
    public string CurrencyID { get; set; }
    public decimal CurrencyRate { get; set; }
    public string Remark { get; set; }
    public string CompanyID { get; set; }
    public DateTime? PostDate { get; set; }
    public string PostDocumentNo { get; set; }
    public string ConcurrencyStamp { get; set; }
    public DateTime CreatedOn { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public decimal DocumentFinalAmount { get; set; }
    public decimal DocumentLocalFinalAmount { get; set; }

    /// <summary>
    /// DID
    /// </summary>
    public List<SupGoodsReceiveRecordDERP> SupGoodsReceiveRecordDList { get; set; } = new();

    /// <summary>
    /// 展示用
    /// </summary>
    public string CreatedBy { get; set; } = "-";
    public string CreatedByName { get; set; } = "-";
    public string ModifiedBy { get; set; } = "-";
    public string ModifiedByName { get; set; } = "-";
    public int TotalItem { get; set; } = 0;
    /// <summary>
    /// MapFromEntity sets this to whether the header's TotalItem equals the number of detail rows
    /// passed in: TotalItem 3 with three rows gives true, and with two rows gives false.
    /// </summary>
    public bool IsTotalItemMatch { get; set; } = false;
    /// <summary>
    /// True only when the header has both a PostDate and a non-empty PostMID; a post date alone
    /// leaves it false.
    /// </summary>
    public bool IsSyncedToGalsaro { get; set; } = false;
    public bool IsEnableStockDepartmentControl { get; set; } = false;
    /// <summary>
    /// MapFromEntity overwrites this default with the header's department ID, whatever that value
    /// is, and sets IsEnableStockDepartmentControl from its optional argument, which defaults to
    /// false.
    /// </summary>
    public string StockDepartmentID { get; set; } = "NA_LEVEL2";

    public static SupGoodsReceiveRecordERP MapFromEntity(Domain.Entities.WelroNia.AcWelroNiaSupGoodsReceiveRecordM documentM, List<Domain.Entities.WelroNia.AcWelroNiaSupGoodsReceiveRecordD> list,
        List<Domain.Entities.Identity.ApplicationUser> userList
        , bool isEnableStockDepartmentControl = false)
    {
        // Creator and modifier names are found by comparing each user Id with the header value in
        // lower case and taking the first match's FullName, falling back to "-" when none matches;
        // a null ModifiedBy gives "-" without searching.
        return new SupGoodsReceiveRecordERP()
        {
            DocumentMID = documentM.AcWelroNiaSupGoodsReceiveRecordMID,
            DocumentDate = documentM.DocumentDate,
            IsEnableStockDepartmentControl = isEnableStockDepartmentControl,

            Status = documentM.Status,
            ConnectionID = documentM.AcWelroNiaConnectionID,
            CompanyID = documentM.AcDYMCompanyID,
            TerminalID = documentM.AcWelroNiaTerminalID,
            LocationID = documentM.AcDYMLocationID,
            StockDepartmentID = documentM.AcDYMStockDepartmentID,
            VehicleNumber = documentM.VehicleNumber,

            SupplierID = documentM.AcDYMSupplierID,
            TermID = documentM.AcDYMTermID,
            CurrencyID = documentM.AcDYMCurrencyID,
            CurrencyRate = documentM.AcDYMCurrencyRate,
            Remark = documentM.Remark,

            PostDate = documentM.PostDate,
            PostDocumentNo = documentM.PostMID,
            TotalItem = documentM.TotalItem,
            IsTotalItemMatch = documentM.TotalItem == list.Count,
            ConcurrencyStamp = documentM.ConcurrencyStamp,
            IsSyncedToGalsaro = documentM.PostDate != null && !string.IsNullOrEmpty(documentM.PostMID),

            SupGoodsReceiveRecordDList = list.Select(x => SupGoodsReceiveRecordDERP.MapFromEntity(x)).ToList(),

            CreatedBy = documentM.CreatedBy,
            CreatedByName = userList.Where(x => x.Id.ToLower() == documentM.CreatedBy.ToLower()).Select(x => x.FullName).FirstOrDefault() ?? "-",
            CreatedOn = documentM.CreatedOn,
            ModifiedBy = documentM.ModifiedBy,
            ModifiedByName = (documentM.ModifiedBy == null ? "-" : userList.Where(x => x.Id.ToLower() == documentM.ModifiedBy.ToLower()).Select(x => x.FullName).FirstOrDefault()) ?? "-",
            ModifiedOn = documentM.ModifiedOn,

            DocumentFinalAmount = documentM.DocumentFinalAmount,
            DocumentLocalFinalAmount = documentM.DocumentLocalFinalAmount,
        };
    }
}

/// <summary>
/// Display model for one detail row; its PostDate belongs to the row and is copied separately from
/// the header's.
/// </summary>
public class SupGoodsReceiveRecordDERP
{
    public string DocumentDID { get; set; }
    public int ItemNo { get; set; } = 0;
    public string DocumentMID { get; set; }
    public string SupplierDONumber { get; set; }
    public string PurchaseOrderMID { get; set; }
    public string SupplierInvoiceNumber { get; set; }
    public DateTime? SupplierInvoiceDate { get; set; }
    public string LocationID { get; set; }
    public decimal ItemTotalPriceWithGST { get; set; }
    public decimal ItemCurrencyRate { get; set; }
    public decimal ItemLocalTotalPriceWithGST { get; set; }
    public DateTime? PostDate { get; set; }
    public string ConcurrencyStamp { get; set; }

    /// <summary>
    /// 展示用
    /// </summary>
    public bool IsMatch { get; set; } = false;
    /// <summary>
    /// MapFromEntity replaces these defaults and IsMatch with the match fields stored on the detail
    /// entity.
    /// </summary>
    public string MatchType { get; set; } = "";
    public string MatchDocumentNo { get; set; } = "";

    /// <summary>
    /// Copies each detail entity field one for one, with no derived values; the header
    /// MapFromEntity calls it once per detail row.
    /// </summary>
    public static SupGoodsReceiveRecordDERP MapFromEntity(Domain.Entities.WelroNia.AcWelroNiaSupGoodsReceiveRecordD documentD)
    {
        return new SupGoodsReceiveRecordDERP()
        {
            DocumentMID = documentD.AcWelroNiaSupGoodsReceiveRecordMID,
            DocumentDID = documentD.AcWelroNiaSupGoodsReceiveRecordDID,
            PurchaseOrderMID = documentD.AcDYMPurchaseOrderMID,
            LocationID = documentD.AcDYMLocationID,
            SupplierDONumber = documentD.SupplierDONumber,
            SupplierInvoiceNumber = documentD.SupplierInvoiceNumber,
            SupplierInvoiceDate = documentD.SupplierInvoiceDate,
            ItemTotalPriceWithGST = documentD.ItemTotalPriceWithGST,
            ItemCurrencyRate = documentD.ItemCurrencyRate,
            ItemLocalTotalPriceWithGST = documentD.ItemLocalTotalPriceWithGST,
            ItemNo = documentD.ItemNo,
            PostDate = documentD.PostDate,
            ConcurrencyStamp = documentD.ConcurrencyStamp,

            IsMatch = documentD.IsMatch,
            MatchDocumentNo = documentD.MatchDocumentNo,
            MatchType = documentD.MatchType,
        };
    }
}
