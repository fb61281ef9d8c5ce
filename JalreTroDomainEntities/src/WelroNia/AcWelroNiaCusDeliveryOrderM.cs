/*
 * A customer delivery order header: dates, status, connection and terminal, customer, salesman,
 * term, currency and location references, posting fields and ship-to details. Its detail lines
 * hold this header's AcWelroNiaCusDeliveryOrderMID. TotalItems and TotalPages are excluded from
 * mapping, so they carry paging counts only in memory.
 */
using JalreTro.Domain.Common.Contracts;

namespace JalreTro.Domain.Entities.WelroNia;

/// <summary>
/// Customer delivery order header; its detail lines point back to it through
/// AcWelroNiaCusDeliveryOrderMID.
/// </summary>
public class AcWelroNiaCusDeliveryOrderM : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaCusDeliveryOrderMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public DateTime DeliveryDate { get; set; }
    public int Status { get; set; }
    /// <summary>
    /// TotalItem is stored and starts at 0; it is separate from the unmapped TotalItems below.
    /// </summary>
    public int TotalItem { get; set; } = 0;
    public bool IsPendingApproval { get; set; } = false;
    public string AcWelroNiaConnectionID { get; set; }
    public string AcWelroNiaTerminalID { get; set; }
    public string AcDYMCustomerID { get; set; }
    public string? AcDYMSalesmanID { get; set; }
    public string? AcDYMTermID { get; set; }
    public string? AcDYMCurrencyID { get; set; }
    /// <summary>
    /// The currency rate starts at 0, not 1, so a header whose rate is never set holds 0.
    /// </summary>
    private decimal acDYMCurrencyRate = 0;
    public decimal AcDYMCurrencyRate { get => acDYMCurrencyRate; set => acDYMCurrencyRate = value; }
    public string AcDYMLocationID { get; set; }
    public string? AcDYMCompanyID { get; set; }
    public string? Remark { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime CreatedOn { get; set; }
    public string? ModifiedBy { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public string? DeletedBy { get; set; }
    public DateTime? DeletedOn { get; set; }
    /// <summary>
    /// PostDate and PostMID are nullable, so an unposted header can leave both null.
    /// </summary>
    public DateTime? PostDate { get; set; }
    public string? PostMID { get; set; }
    public string? ConcurrencyStamp { get; set; }
    /// <summary>
    /// A string flag defaulting to "N", not a bool.
    /// </summary>
    public string IsConsignmentINStockOnly { get; set; } = "N";
    public string? ShipToRemark { get; set; }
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
    /// <summary>
    /// NotMapped keeps these two counts out of the stored columns; each new object starts them at
    /// 0.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public int TotalItems { get; set; } = 0;
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public int TotalPages { get; set; } = 0;
}
