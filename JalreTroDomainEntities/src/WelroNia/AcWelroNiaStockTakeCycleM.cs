using JalreTro.Domain.Common.Contracts;
using System.ComponentModel.DataAnnotations.Schema;

namespace JalreTro.Domain.Entities.WelroNia;

/// <summary>
/// Header within a stock-take cycle, linked to it by AcWelroNiaStockTakeCycleID; its lines carry
/// AcWelroNiaStockTakeCycleMID.
/// </summary>
public class AcWelroNiaStockTakeCycleM : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaStockTakeCycleMID { get; set; }
    public string AcWelroNiaStockTakeCycleID { get; set; }
    public DateTime DocumentDate { get; set; }
    public int Status { get; set; }
    public int TotalItem { get; set; } = 0;
    public string AcWelroNiaConnectionID { get; set; }
    public string AcWelroNiaTerminalID { get; set; }
    public string AcDYMLocationID { get; set; }
    public string? AcDYMCompanyID { get; set; }
    public string? Remark { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime CreatedOn { get; set; }
    public string? ModifiedBy { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public string? DeletedBy { get; set; }
    public DateTime? DeletedOn { get; set; }
    public DateTime? PostDate { get; set; }
    public string? ConcurrencyStamp { get; set; }
    /// <summary>
    /// Bay and Shelf default to the literal "NA", never null, so an unset location must be detected
    /// by comparing with "NA".
    /// </summary>
    public string Bay { get; set; } = "NA";
    public string Shelf { get; set; } = "NA";

    /// <summary>
    /// The lines written with this header in one upload; not a stored column.
    /// </summary>
    [NotMapped]
    public List<AcWelroNiaStockTakeCycleD> AcWelroNiaStockTakeCycleD { get; set; }
}
