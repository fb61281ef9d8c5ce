/*
 * Header record for a supplier purchase order. It holds supplier, term, currency and rate,
 * delivery date, connection, terminal, location, company, a total price, ship-to details, status,
 * posting data and an approval-pending flag. Rows link back through AcWelroNiaSupPurchaseOrderMID.
 * It holds data only, and two paging counts are kept out of the database.
 */
using System.ComponentModel.DataAnnotations.Schema;
using JalreTro.Domain.Common.Contracts;

namespace JalreTro.Domain.Entities.WelroNia;

/// <summary>
/// Header of a supplier purchase order. Its rows carry this AcWelroNiaSupPurchaseOrderMID.
/// </summary>
public class AcWelroNiaSupPurchaseOrderM : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaSupPurchaseOrderMID { get; set; } = null!;
    public DateTime DocumentDate { get; set; }
    public int Status { get; set; } //0 - Posted , 1 - Draft , 2 - Void
    public int TotalItem { get; set; } = 0;
    /// <summary>
    /// This flag is stored as a nullable string defaulting to "N" rather than as a bool, so readers
    /// must compare text and handle null.
    /// </summary>
    public string? IsConsignmentINStockOnly { get; set; } = "N";
    /// <summary>
    /// DeliveryDate is a non-nullable DateTime, so an unset value reads as DateTime.MinValue rather
    /// than null.
    /// </summary>
    public DateTime DeliveryDate { get; set; }
    public string AcDYMSupplierID { get; set; } = null!;
    public string AcDYMTermID { get; set; } = null!;
    public string AcDYMCurrencyID { get; set; } = null!;
    private decimal _acDYMCurrencyRate = 0;
    public decimal AcDYMCurrencyRate { get => _acDYMCurrencyRate; set => _acDYMCurrencyRate = value; }
    public string AcWelroNiaConnectionID { get; set; } = null!;
    public string AcWelroNiaTerminalID { get; set; } = null!;
    public string AcDYMLocationID { get; set; } = null!;
    public string AcDYMCompanyID { get; set; } = null!;
    public string Remark { get; set; } = null!;
    public string CreatedBy { get; set; } = null!;
    public DateTime CreatedOn { get; set; }
    public string? ModifiedBy { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public string? DeletedBy { get; set; }
    public DateTime? DeletedOn { get; set; }
    public DateTime? PostDate { get; set; }
    public string? PostMID { get; set; }
    /// <summary>
    /// TotalPrice is a stored value; nothing in this class sums it from the rows' UnitPrice and
    /// Quantity.
    /// </summary>
    private decimal _totalPrice = 0;
    public decimal TotalPrice { get => _totalPrice; set => _totalPrice = value; }
    public string ConcurrencyStamp { get; set; } = null!;

    /// <summary>
    /// The ship-to fields are nullable free text with no format check, so any of them may be
    /// absent.
    /// </summary>
    public string? ShipToShipVia { get; set; }
    public string? ShipToAddress1 { get; set; }
    public string? ShipToAddress2 { get; set; }
    public string? ShipToAddress3 { get; set; }
    public string? ShipToAddress4 { get; set; }
    public string? ShipToPhone1 { get; set; }
    public string? ShipToPhone2 { get; set; }
    public string? ShipToFax { get; set; }
    public string? ShipToContact1 { get; set; }
    public string? ShipToContact2 { get; set; }
    public string? ShipToAttention { get; set; }

    //Extension
    public bool IsPendingApproval { get; set; } = false;
    public string AcDYMStockDepartmentID { get; set; } = "NA_LEVEL2"; //[No apply - Level 2]
    [NotMapped]
    public int TotalItems { get; set; } = 0;
    /// <summary>
    /// TotalItems and TotalPages carry NotMapped and are not saved; TotalItem above is the stored
    /// count.
    /// </summary>
    [NotMapped]
    public int TotalPages { get; set; } = 0;
}
