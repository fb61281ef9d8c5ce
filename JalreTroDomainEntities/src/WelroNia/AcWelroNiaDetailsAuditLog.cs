using JalreTro.Domain.Common.Contracts;

namespace JalreTro.Domain.Entities.WelroNia;

/// <summary>
/// Audit entry holding OldQuantity and NewQuantity for the line named by AcWelroNiaDID, with
/// DetailsType and AuditLogType as plain strings. Both quantities default to 0.
/// </summary>
public class AcWelroNiaDetailsAuditLog : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaDetailsAuditLogID { get; set; }
    public string AcWelroNiaDID { get; set; }
    public string DetailsType { get; set; }
    public string AuditLogType { get; set; }
    private decimal oldQuantity = 0;
    public decimal OldQuantity { get => oldQuantity; set => oldQuantity = value; }
    private decimal newQuantity = 0;
    public decimal NewQuantity { get => newQuantity; set => newQuantity = value; }
    public string? Remark { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime CreatedOn { get; set; }
    public string? ModifiedBy { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public string? DeletedBy { get; set; }
    public DateTime? DeletedOn { get; set; }
    public string? ConcurrencyStamp { get; set; }
    /// <summary>
    /// Paging totals only, NotMapped and 0 unless a query sets them.
    /// </summary>
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public int TotalItems { get; set; } = 0;
    [System.ComponentModel.DataAnnotations.Schema.NotMapped]
    public int TotalPages { get; set; } = 0;
}
