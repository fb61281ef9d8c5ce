/*
 * Header record for a stock transit, naming a source location, a destination location and a
 * transit location, plus connection, terminal, company, status and posting data. Rows link back
 * through AcWelroNiaStockTransitMID.
 */
using JalreTro.Domain.Common.Contracts;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalreTro.Domain.Entities.WelroNia;

/// <summary>
/// Header of a stock transit. Its rows carry this AcWelroNiaStockTransitMID.
/// </summary>
public class AcWelroNiaStockTransitM : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaStockTransitMID { get; set; } = null!;
    public DateTime DocumentDate { get; set; }
    public int Status { get; set; } //0 - Posted , 1 - Draft , 2 - Void
    public string AcWelroNiaConnectionID { get; set; } = null!;
    public string AcWelroNiaTerminalID { get; set; } = null!;
    public string AcDYMLocationID { get; set; } = null!;
    public string AcDYMLocationToID { get; set; } = null!;
    public string AcDYMLocationTransitID { get; set; } = null!;
    public string AcDYMCompanyID { get; set; } = null!;
    /// <summary>
    /// TotalItem is stored on the header, and nothing in this class recounts it from the rows.
    /// </summary>
    public int TotalItem { get; set; } = 0;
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

    //Extension
    [NotMapped]
    public int TotalItems { get; set; } = 0;
    /// <summary>
    /// TotalItems and TotalPages both carry NotMapped, so Entity Framework leaves them out of the
    /// table; TotalItems differs from the stored TotalItem by one letter.
    /// </summary>
    [NotMapped]
    public int TotalPages { get; set; } = 0;
}
