/*
 * One stock take line: item, unit, barcode, position, Quantity and OldQuantity, with status flags,
 * a one-letter DetailsType and an optional description.
 */
using JalreTro.Domain.Common.Contracts;

namespace JalreTro.Domain.Entities.WelroNia;

/// <summary>
/// Stock take detail line, linked to its header by AcWelroNiaStockTakeMID.
/// </summary>
public class AcWelroNiaStockTakeD : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaStockTakeDID { get; set; }
    public string AcWelroNiaStockTakeMID { get; set; }
    public string AcDYMStockID { get; set; }
    public string AcDYMUOMID { get; set; }
    public string? StockBarcode { get; set; }
    public int ItemNo { get; set; } = 0;
    private decimal quantity = 0;
    public decimal Quantity { get => quantity; set => quantity = value; }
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
    /// <summary>
    /// Nullable and kept apart from CreatedOn.
    /// </summary>
    public DateTime? ActualCreatedOn { get; set; }
    /// <summary>
    /// A new line starts with IsPending true, IsPendingReStockTake false and DetailsType "U"; these
    /// defaults hold whenever a line is built without them.
    /// </summary>
    public bool IsPending { get; set; } = true;
    public string DetailsType { get; set; } = "U";
    public string? Description { get; set; }
    public bool IsPendingReStockTake { get; set; } = false;
}
