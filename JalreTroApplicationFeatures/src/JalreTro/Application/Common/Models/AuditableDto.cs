/*
 * Holds who created a record and when, and who last changed it and when, if it was ever changed.
 */
namespace JalreTro.Application.Common.Models;

public class AuditableDto
{
    public string CreatedBy { get; set; }

    public DateTime CreatedOn { get; set; }

    public string? ModifiedBy { get; set; }

    public DateTime? ModifiedOn { get; set; }
}
