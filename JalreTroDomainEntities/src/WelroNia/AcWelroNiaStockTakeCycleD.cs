/*
 * One counted line within a cycle header: item, unit, barcode, position, Quantity and OldQuantity,
 * with two process flags.
 */
using JalreTro.Domain.Common.Contracts;

namespace JalreTro.Domain.Entities.WelroNia;

/// <summary>
/// Detail line of a cycle header, linked by AcWelroNiaStockTakeCycleMID.
/// </summary>
public class AcWelroNiaStockTakeCycleD : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaStockTakeCycleDID { get; set; }
    public string AcWelroNiaStockTakeCycleMID { get; set; }
    public string AcDYMStockID { get; set; }
    public string AcDYMUOMID { get; set; }
    public string? StockBarcode { get; set; }
    /// <summary>
    /// A new line starts with IsWaitingRequest true and IsDoneProcess false; nothing here keeps the
    /// two flags in step.
    /// </summary>
    public bool IsWaitingRequest { get; set; } = true;
    public bool IsDoneProcess { get; set; } = false;
    public int ItemNo { get; set; } = 0;
    private decimal quantity = 0;
    public decimal Quantity { get => quantity; set => quantity = value; }
    /// <summary>
    /// OldQuantity sits beside Quantity, both starting at 0, so a line can hold an earlier and a
    /// current count for the same item.
    /// </summary>
    private decimal oldQuantity = 0;
    public decimal OldQuantity { get => oldQuantity; set => oldQuantity = value; }
    public string? Remark { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime CreatedOn { get; set; }
    public string? ModifiedBy { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public string? DeletedBy { get; set; }
    public DateTime? DeletedOn { get; set; }
    public DateTime? PostDate { get; set; }
    public string? ConcurrencyStamp { get; set; }
}
