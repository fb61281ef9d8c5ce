/*
 * Turns each flat comparison row, which pairs ERP and GalsaRo values for one purchase order line,
 * into a response with one header and one detail. CompareResponsePurchaseOrder.MapFromEntity first
 * builds the detail through CompareResponseDetailsPurchaseOrder.MapFromEntity. It then copies the
 * header fields and takes the totals from that same row. Flags are strings where "Y" means yes. A
 * validator requires a connection ID, a start date and an end date on the comparison command, with
 * messages built from resource strings.
 */
using FluentValidation;
using JalreTro.AppResources;
using JalreTro.Application.Common.Models;
using MediatR;
using Dapper;
using FluentFTP;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using System.Text.Json;
using System.Security.Cryptography;
using System.Net.Http.Headers;
namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;
/// <summary>
/// Result of comparing one purchase order between the ERP and GalsaRo sides, with that order's line
/// details and totals from each side.
/// </summary>
public class CompareResponsePurchaseOrder
{
    public string DocumentMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public bool IsPendingApproval { get; set; } = false;
    /// <summary>
    /// Comes from the caller's argument, not from the row. IsAllMatch below compares department IDs
    /// whatever this flag holds.
    /// </summary>
    public bool IsEnableStockDepartmentControl { get; set; } = false;
    public string StockDepartmentIDERP { get; set; }
    public string StockDepartmentIDGalsaRo { get; set; }
    public string ConnectionID { get; set; }
    public string SupplierIDERP { get; set; }
    public string SupplierIDGalsaRo { get; set; }
    public bool IsAllMatch { get; set; } = false;
    /// <summary>
    /// Nullable but starts as an empty list. MapFromEntity always replaces it with a one-element
    /// list.
    /// </summary>
    public List<CompareResponseDetailsPurchaseOrder>? DetailsList { get; set; } = new List<CompareResponseDetailsPurchaseOrder>();
    /// <summary>
    /// The four totals describe a single row, so TotalItemERP is 1 and TotalItemGalsaRo is 0 or 1.
    /// </summary>
    public int TotalItemERP { get; set; } = 0;
    public int TotalItemGalsaRo { get; set; } = 0;
    public decimal TotalQtyERP { get; set; } = 0;
    public decimal TotalQtyGalsaRo { get; set; } = 0;
    /// <summary>
    /// "Open" only survives if the object is built without MapFromEntity, which overwrites it with
    /// the row's ApprovalStatus.
    /// </summary>
    public string ApprovedStatus { get; set; } = "Open";
    public static CompareResponsePurchaseOrder MapFromEntity(ExecCompareResponsePurchaseOrder details, string ConnectionID, bool isEnableStockDepartmentControl = false)
    {
        // The list holds exactly one detail, so each response covers one line. For example, a row
        // with ERP_Quantity 5 and GalsaRo_Quantity 3 gives TotalQtyERP 5 and TotalQtyGalsaRo 3.
        // The GalsaRo quantity is copied even when the line is flagged missing in GalsaRo.
        var DetailsList = new List<CompareResponseDetailsPurchaseOrder>()
            {
                CompareResponseDetailsPurchaseOrder. MapFromEntity(details)
            };
        // IsAllMatch is true only when the line has no "Y" in its quantity, missing or
        // match-document flags and both the supplier and department IDs are equal as strings. Two
        // null IDs count as equal. For a line missing in GalsaRo, TotalItemERP is 1 and
        // TotalItemGalsaRo is 0.
        return new CompareResponsePurchaseOrder
        {

            DocumentMID = details.DocumentMID,
            DocumentDate = details.DocumentDate,
            IsPendingApproval = details.IsPendingApproval,
            IsEnableStockDepartmentControl = isEnableStockDepartmentControl,
            ConnectionID = ConnectionID,
            StockDepartmentIDGalsaRo = details.GalsaRo_StockDepartmentID,
            StockDepartmentIDERP = details.ERP_StockDepartmentID,
            SupplierIDGalsaRo = details.GalsaRo_SupplierID,
            SupplierIDERP = details.ERP_SupplierID,
            IsAllMatch = !DetailsList.Where(x => (x.IsQuantityMismatch == "Y" || x.IsMissingInGalsaRo == "Y" || x.IsMatchDocMismatch == "Y")).Any() &&
            details.ERP_SupplierID== details.GalsaRo_SupplierID &&
            details.ERP_StockDepartmentID== details.GalsaRo_StockDepartmentID,
            DetailsList = DetailsList,
            TotalItemGalsaRo = details.IsMissingInGalsaRo == "Y" ? 0 : 1,
            TotalItemERP = 1,
            TotalQtyGalsaRo = details.GalsaRo_Quantity,
            TotalQtyERP = details.ERP_Quantity,
            ApprovedStatus = details.ApprovalStatus
        };
    }
}

/// <summary>
/// View of one compared line. Its three flags default to "Y" and its match fields to "-", so a
/// detail that never receives row values reads as missing and mismatched.
/// </summary>
public class CompareResponseDetailsPurchaseOrder
{
    public string DocumentDID { get; set; }
    public string DocumentMID { get; set; }
    public int ItemNo { get; set; }
    public string StockID { get; set; }
    public string StockUOMID { get; set; }
    public decimal QuantityERP { get; set; } = 0;
    public decimal QuantityGalsaRo { get; set; } = 0;
    /// <summary>
    /// Checks elsewhere compare these flags with "Y" exactly. Any other value, including "N", null
    /// or lower-case "y", counts as no mismatch.
    /// </summary>
    public string IsMissingInGalsaRo { get; set; } = "Y";
    public string IsQuantityMismatch { get; set; } = "Y";
    public decimal QuantityDifference { get; set; } = 0;
    public string MatchDocNoERP { get; set; } = "-";
    public string MatchDocNoGalsaRo { get; set; } = "-";
    public string MatchTypeERP { get; set; } = "-";
    public string MatchTypeGalsaRo { get; set; } = "-";
    public decimal UnitPriceERP { get; set; } = 0;
    public decimal UnitPriceGalsaRo { get; set; } = 0;
    public int MatchItemNoERP { get; set; } = 0;
    public int MatchItemNoGalsaRo { get; set; } = 0;
    public string IsMatchDocMismatch { get; set; } = "Y";
    /// <summary>
    /// StockID and StockUOMID are taken from the ERP side only. The GalsaRo stock and UOM values
    /// are not carried into the detail.
    /// </summary>
    public static CompareResponseDetailsPurchaseOrder MapFromEntity(ExecCompareResponsePurchaseOrder details)
    {
        // Row values replace the defaults above, so a null flag or match value from the row
        // overwrites "Y" or "-" with null.
        return new CompareResponseDetailsPurchaseOrder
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

/// <summary>
/// Flat row for one document line, pairing each ERP_ value with its GalsaRo_ counterpart. The
/// header fields sit on every line row.
/// </summary>
public class ExecCompareResponsePurchaseOrder
{
    public string DocumentDID { get; set; }
    public string DocumentMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public bool IsPendingApproval { get; set; } = false;
    public string ERP_StockDepartmentID { get; set; }
    public string GalsaRo_StockDepartmentID { get; set; }
    public string ERP_SupplierID { get; set; }
    public string GalsaRo_SupplierID { get; set; }
    public int ItemNo { get; set; } = 0;
    public string ERP_StockID { get; set; }
    public string GalsaRo_StockID { get; set; }
    public string ERP_UOM { get; set; }
    public string GalsaRo_UOM { get; set; }
    public decimal ERP_Quantity { get; set; } = 0;
    public decimal GalsaRo_Quantity { get; set; } = 0;
    /// <summary>
    /// If the source leaves these unset, the row reads as missing in GalsaRo and
    /// quantity-mismatched.
    /// </summary>
    public string IsMissingInGalsaRo { get; set; } = "Y";
    public string IsQuantityMismatch { get; set; } = "Y";
    /// <summary>
    /// Copied through as given, not recomputed from ERP_Quantity and GalsaRo_Quantity.
    /// </summary>
    public decimal QuantityDifference { get; set; } = 0;
    public string ERP_MatchDocNo { get; set; } = "-";
    public string GalsaRo_MatchDocNo { get; set; } = "-";
    public string ERP_MatchType { get; set; } = "-";
    public string GalsaRo_MatchType { get; set; } = "-";
    /// <summary>
    /// No initializer, so these default to 0, like the matching response fields.
    /// </summary>
    public int ERP_MatchItemNo { get; set; }
    public int GalsaRo_MatchItemNo { get; set; }
    public string IsMatchDocMismatch { get; set; } = "Y";
    public string ApprovalStatus { get; set; } = "Opne";
}

/// <summary>
/// NotEmpty fails on null, empty or whitespace strings and on a type's default value. For a date
/// this means an unset DateTime is rejected.
/// </summary>
public class CompareSupPurchaseOrderListCommandValidator : AbstractValidator<CompareSupPurchaseOrderListCommand>
{
    public CompareSupPurchaseOrderListCommandValidator()
    {
        // The lambda defers formatting until a rule fails, so resource lookup uses the culture in
        // effect at validation time. The configuration label is first formatted with " ID", then
        // inserted into the required-item template.
        RuleFor(v => v.ConnectionID)
            .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));
        RuleFor(v => v.StartDate)
            .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_StartDate)));
        RuleFor(v => v.EndDate)
            .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_EndDate)));

    }
}
