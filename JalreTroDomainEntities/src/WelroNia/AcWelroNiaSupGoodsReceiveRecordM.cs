/*
 * Header record for a goods receive record, with supplier, term, currency and rate, location,
 * company, vehicle number, document totals, status and posting data. Rows link back through
 * AcWelroNiaSupGoodsReceiveRecordMID. It holds only plain properties, and two paging counts are
 * kept out of the database.
 */
using System.ComponentModel.DataAnnotations.Schema;
using JalreTro.Domain.Common.Contracts;

namespace JalreTro.Domain.Entities.WelroNia;

/// <summary>
/// Header of a goods receive record. Its rows carry this AcWelroNiaSupGoodsReceiveRecordMID.
/// </summary>
public class AcWelroNiaSupGoodsReceiveRecordM : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaSupGoodsReceiveRecordMID { get; set; } = null!;
    public DateTime DocumentDate { get; set; }
    public int Status { get; set; } //0 - Posted , 1 - Draft , 2 - Void
    public int TotalItem { get; set; } = 0;
    public string? VehicleNumber { get; set; }
    public string AcWelroNiaConnectionID { get; set; } = null!;
    public string AcWelroNiaTerminalID { get; set; } = null!;
    public string AcDYMSupplierID { get; set; } = null!;
    public string AcDYMTermID { get; set; } = null!;
    public string AcDYMCurrencyID { get; set; } = null!;
    /// <summary>
    /// The rate and both final amounts are independent decimal fields; DocumentLocalFinalAmount is
    /// not computed here from DocumentFinalAmount and AcDYMCurrencyRate.
    /// </summary>
    private decimal _acDYMCurrencyRate = 0;
    public decimal AcDYMCurrencyRate { get => _acDYMCurrencyRate; set => _acDYMCurrencyRate = value; }
    public string AcDYMLocationID { get; set; } = null!;
    public string AcDYMCompanyID { get; set; } = null!;
    private decimal _documentFinalAmount = 0;
    public decimal DocumentFinalAmount { get => _documentFinalAmount; set => _documentFinalAmount = value; }
    private decimal _documentLocalFinalAmount = 0;
    public decimal DocumentLocalFinalAmount { get => _documentLocalFinalAmount; set => _documentLocalFinalAmount = value; }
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
    /// <summary>
    /// A new header keeps this default department ID unless a caller assigns another.
    /// </summary>
    public string AcDYMStockDepartmentID { get; set; } = "NA_LEVEL2"; //[No apply - Level 2]

    //Extension
    [NotMapped]
    public int TotalItems { get; set; } = 0;
    /// <summary>
    /// TotalItems and TotalPages are NotMapped, so Entity Framework neither saves nor loads them;
    /// they are separate from the stored TotalItem.
    /// </summary>
    [NotMapped]
    public int TotalPages { get; set; } = 0;
}
