/*
 * One stock adjustment line: item, an optional unit, quantity and position, with the adjustment
 * type's ID, description, kind and integer factor held on the line itself.
 */
using JalreTro.Domain.Common.Contracts;

namespace JalreTro.Domain.Entities.WelroNia;

/// <summary>
/// Stock adjustment detail line, linked to its header by AcWelroNiaStockAdjustmentMID.
/// </summary>
public class AcWelroNiaStockAdjustmentD : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaStockAdjustmentDID { get; set; }
    public string AcWelroNiaStockAdjustmentMID { get; set; }
    public string AcDYMStockID { get; set; }
    public string? AcDYMUOMID { get; set; }
    public int ItemNo { get; set; } = 0;
    private decimal quantity = 0;
    public decimal Quantity { get => quantity; set => quantity = value; }
    public string? Remark { get; set; }
    public string? AcDYMAdjustmentTypeID { get; set; }
    public string? AcDYMAdjustmentTypeDesc { get; set; }
    public string? AcDYMAdjustmentType { get; set; }
    /// <summary>
    /// The factor has no initializer, so it is 0 on a new line until set, just as Quantity is.
    /// </summary>
    public int AcDYMAdjustmentTypeFactor { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime CreatedOn { get; set; }
    public string? ModifiedBy { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public string? DeletedBy { get; set; }
    public DateTime? DeletedOn { get; set; }
    public DateTime? PostDate { get; set; }
    public string? ConcurrencyStamp { get; set; }
    /// <summary>
    /// A nullable time kept apart from CreatedOn.
    /// </summary>
    public DateTime? ActualCreatedOn { get; set; }
}
