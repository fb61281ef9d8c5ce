using JalreTro.Domain.Common.Contracts;

namespace JalreTro.Domain.Entities.WelroNia;

/// <summary>
/// Connection record whose AcWelroNiaConnectionID the stock items and document headers carry.
/// Enabled defaults to false, so a new connection starts disabled.
/// </summary>
public class AcWelroNiaConnections : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaConnectionID { get; set; }
    public string AcDYMCompanyID { get; set; }
    public string GalsaroName { get; set; }
    public string AcGalsaroConfigurationID { get; set; }
    public bool Enabled { get; set; } = false;
    /// <summary>
    /// Stock takes and cycles dated within this range are posted; a null end leaves that side open.
    /// </summary>
    public DateTime? StockTakePostDateFrom { get; set; }
    public DateTime? StockTakePostDateTo { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime CreatedOn { get; set; }
    public string? ModifiedBy { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public string? ConcurrencyStamp { get; set; }
    public string? DeletedBy { get; set; }
    public DateTime? DeletedOn { get; set; }
}
