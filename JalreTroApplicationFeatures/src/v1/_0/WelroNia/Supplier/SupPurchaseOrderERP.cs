/*
 * Flattens a supplier purchase-order header entity and its line entities into plain transfer
 * objects for the ERP side. The header mapper copies the header fields and passes each supplied
 * line through the line mapper, keeping the order given. It also looks up creator and modifier
 * names in a supplied user list and derives the item-count and sync flags. The caller chooses
 * which lines and users to pass. Nothing here filters lines by header ID, so the lines must
 * already belong to the header.
 */
using Microsoft.EntityFrameworkCore.ChangeTracking;
using JalreTro.AppResources;
using JalreTro.Application.Common;
using JalreTro.Domain.Entities.Identity;
using JalreTro.Domain.Entities.WelroNia;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;

/// <summary>
/// Header view. The property initializers only apply when an instance is built directly, since
/// MapFromEntity assigns every one of them from the entity or the caller.
/// </summary>
public class SupPurchaseOrderERP
{
    /// <summary>
    /// MapFromEntity copies this from the header entity's own pending-approval flag.
    /// </summary>
    public bool IsPendingApproval { get; set; } = false;
    public bool IsEnableStockDepartmentControl { get; set; } = false;
    /// <summary>
    /// Mapping overwrites this default with the entity's stock department ID, even when that is
    /// null.
    /// </summary>
    public string StockDepartmentID { get; set; } = "NA_LEVEL2";

    public string DocumentMID { get; set; }

    public DateTime DocumentDate { get; set; }

    public DateTime DeliveryDate { get; set; }

    public int Status { get; set; }

    public string ConnectionID { get; set; }

    public string TerminalID { get; set; }

    public string LocationID { get; set; }

    public string SupplierID { get; set; }

    public string TermID { get; set; }

    public string CurrencyID { get; set; }

    /// <summary>
    /// Zero by default, but mapping replaces it with the entity's currency rate, so a zero rate
    /// after mapping comes from the entity.
    /// </summary>
    public decimal CurrencyRate { get; set; } = 0;

    public string Remark { get; set; }

    public string CompanyID { get; set; }

    public DateTime? PostDate { get; set; }

    public string PostDocumentNo { get; set; }

    public int TotalItem { get; set; } = 0;

    public decimal TotalPrice { get; set; } = 0;

    /// <summary>
    /// Derived, not stored: MapFromEntity sets it, and it is not recomputed if TotalItem or the
    /// line list changes later.
    /// </summary>
    public bool IsTotalItemMatch { get; set; } = false;

    public bool IsSyncedToGalsaro { get; set; } = false;
    /// <summary>
    /// Carried over unchanged from the header entity; nothing here reads or changes it.
    /// </summary>
    public string ConcurrencyStamp { get; set; }

    /// <summary>
    /// Starts empty rather than null, so a directly built header can be enumerated without a null
    /// check.
    /// </summary>
    public List<SupPurchaseOrderDERP> SupPurchaseOrderDList { get; set; } = new();

    public string CreatedBy { get; set; } = "-";
    public string CreatedByName { get; set; } = "-";
    public DateTime CreatedOn { get; set; }

    public string ModifiedBy { get; set; } = "-";

    public string ModifiedByName { get; set; } = "-";

    public DateTime? ModifiedOn { get; set; }

    public string ShipToShipVia { get; set; }

    public string ShipToAddress1 { get; set; }

    public string ShipToAddress2 { get; set; }

    public string ShipToAddress3 { get; set; }

    public string ShipToAddress4 { get; set; }

    public string ShipToPhone1 { get; set; }

    public string ShipToPhone2 { get; set; }

    public string ShipToFax { get; set; }

    public string ShipToContact1 { get; set; }

    public string ShipToContact2 { get; set; }

    public string ShipToAttention { get; set; }

    /// <summary>
    /// The stock-department flag comes from the caller, not the entity, and defaults to false.
    /// CreatedBy is lowercased without a null check, so the header must have it set. ModifiedBy may
    /// be null, in which case the comparison matches no user and the name is "-".
    /// </summary>
    public static SupPurchaseOrderERP MapFromEntity(AcWelroNiaSupPurchaseOrderM documentM, List<AcWelroNiaSupPurchaseOrderD> list, List<ApplicationUser> userList, bool isEnableStockDepartmentControl=false)
    {
        // IsTotalItemMatch compares the header's TotalItem with the number of lines passed in, so
        // a header claiming 5 items with 4 lines gives false. IsSyncedToGalsaro needs both a
        // PostDate and a non-empty PostMID; a PostDate with an empty PostMID still reads as not
        // synced. User names match Id case-insensitively and fall back to "-" when no user
        // matches.
        return new SupPurchaseOrderERP
        {
            DocumentMID = documentM.AcWelroNiaSupPurchaseOrderMID,
            DocumentDate = documentM.DocumentDate,
            DeliveryDate = documentM.DeliveryDate,
            Status = documentM.Status,
            ConnectionID = documentM.AcWelroNiaConnectionID,
            CompanyID = documentM.AcDYMCompanyID,
            TerminalID = documentM.AcWelroNiaTerminalID,
            LocationID = documentM.AcDYMLocationID,
            IsPendingApproval = documentM.IsPendingApproval,
            IsEnableStockDepartmentControl = isEnableStockDepartmentControl,
            StockDepartmentID= documentM.AcDYMStockDepartmentID,
            SupplierID = documentM.AcDYMSupplierID,
            TermID = documentM.AcDYMTermID,
            CurrencyID = documentM.AcDYMCurrencyID,
            CurrencyRate = documentM.AcDYMCurrencyRate,
            Remark = documentM.Remark,
            PostDate = documentM.PostDate,
            PostDocumentNo = documentM.PostMID,
            TotalItem = documentM.TotalItem,
            TotalPrice = documentM.TotalPrice,
            IsTotalItemMatch = documentM.TotalItem == list.Count,
            IsSyncedToGalsaro = documentM.PostDate != null && !string.IsNullOrEmpty(documentM.PostMID) ? true : false,
            SupPurchaseOrderDList = list.Select(x => SupPurchaseOrderDERP.MapFromEntity(x)).ToList(),
            CreatedBy = documentM.CreatedBy,
            CreatedByName = userList.Where(x => x.Id.ToLower() == documentM.CreatedBy.ToLower()).Select(x => x.FullName).FirstOrDefault() ?? "-",
            CreatedOn = documentM.CreatedOn,
            ModifiedBy = documentM.ModifiedBy,
            ModifiedByName = userList.Where(x => x.Id.ToLower() == documentM?.ModifiedBy?.ToLower()).Select(x => x.FullName).FirstOrDefault() ?? "-",
            ModifiedOn = documentM.ModifiedOn,
            ShipToShipVia = documentM.ShipToShipVia,
            ShipToAddress1 = documentM.ShipToAddress1,
            ShipToAddress2 = documentM.ShipToAddress2,
            ShipToAddress3 = documentM.ShipToAddress3,
            ShipToAddress4 = documentM.ShipToAddress4,
            ShipToContact1 = documentM.ShipToContact1,
            ShipToContact2 = documentM.ShipToContact2,
            ShipToPhone1 = documentM.ShipToPhone1,
            ShipToPhone2 = documentM.ShipToPhone2,
            ShipToFax = documentM.ShipToFax,
            ShipToAttention = documentM.ShipToAttention,
            ConcurrencyStamp = documentM.ConcurrencyStamp,
        };
    }
}

/// <summary>
/// Line view, built one-to-one from a line entity. Unlike the header, it derives nothing and
/// resolves no names.
/// </summary>
public class SupPurchaseOrderDERP
{
    public string DocumentDID { get; set; }

    public string DocumentMID { get; set; }

    public string StockID { get; set; }

    public string UnitID { get; set; }

    public string StockBarcode { get; set; }

    public string LocationID { get; set; }

    /// <summary>
    /// IsTotalItemMatch on the header counts lines, not ItemNo values, so gaps or repeats in ItemNo
    /// do not change it.
    /// </summary>
    public int ItemNo { get; set; } = 0;

    public decimal Quantity { get; set; } = 0;

    public decimal UnitPrice { get; set; } = 0;

    public string Remark { get; set; }

    public DateTime? PostDate { get; set; }
    
    /// <summary>
    /// The match fields are copied as stored on the line entity; these defaults apply only to lines
    /// built directly.
    /// </summary>
    public bool IsMatch { get; set; } = false;
    public string MatchType { get; set; } = "";
    public string MatchDocumentNo { get; set; } = "";
    public int MatchItemNo { get; set; } = 0;

    public string ConcurrencyStamp { get; set; }

    /// <summary>
    /// Copies each field straight across, keeping the line's own location and post date separate
    /// from the header's.
    /// </summary>
    public static SupPurchaseOrderDERP MapFromEntity(AcWelroNiaSupPurchaseOrderD documentD)
    {
        return new SupPurchaseOrderDERP
        {
            DocumentMID = documentD.AcWelroNiaSupPurchaseOrderMID,
            DocumentDID = documentD.AcWelroNiaSupPurchaseOrderDID,
            StockID = documentD.AcDYMStockID,
            UnitID = documentD.AcDYMUOMID,
            UnitPrice = documentD.UnitPrice,
            StockBarcode = documentD.StockBarcode,
            Quantity = documentD.Quantity,
            LocationID = documentD.AcDYMLocationID,
            ItemNo = documentD.ItemNo,
            Remark = documentD.Remark,
            PostDate = documentD.PostDate,
            IsMatch = documentD.IsMatch,
            MatchType = documentD.MatchType,
            MatchDocumentNo = documentD.MatchDocumentNo,
            MatchItemNo = documentD.MatchItemNo,
            ConcurrencyStamp = documentD.ConcurrencyStamp,
        };
    }
}
