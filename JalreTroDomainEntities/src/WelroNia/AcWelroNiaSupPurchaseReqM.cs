/*
 * Header record for a purchase request, with requestor, delivery date, connection, terminal,
 * location, company, status, posting data and department. Rows link back through
 * AcWelroNiaSupPurchaseReqMID. Unlike the order header, it has no supplier, currency or price
 * fields.
 */
using System.ComponentModel.DataAnnotations.Schema;
using JalreTro.Domain.Common.Contracts;

namespace JalreTro.Domain.Entities.WelroNia;

/// <summary>
/// Header of a purchase request. Its rows carry this AcWelroNiaSupPurchaseReqMID.
/// </summary>
public class AcWelroNiaSupPurchaseReqM : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaSupPurchaseReqMID { get; set; } = null!;
    public DateTime DocumentDate { get; set; }
    public int Status { get; set; } //0 - Posted , 1 - Draft , 2 - Void
    public int TotalItem { get; set; } = 0;
    /// <summary>
    /// As a non-nullable DateTime, an unset DeliveryDate reads as DateTime.MinValue, not null.
    /// </summary>
    public DateTime DeliveryDate { get; set; }
    public string AcDYMSupPORequestorID { get; set; } = null!;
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
    public string ConcurrencyStamp { get; set; } = null!;
    public string AcDYMStockDepartmentID { get; set; } = "NA_LEVEL2"; //[No apply - Level 2]

    //Extension 
    [NotMapped]
    public int TotalItems { get; set; } = 0;
    /// <summary>
    /// TotalItems and TotalPages are NotMapped and kept apart from the stored TotalItem.
    /// </summary>
    [NotMapped]
    public int TotalPages { get; set; } = 0;
}
