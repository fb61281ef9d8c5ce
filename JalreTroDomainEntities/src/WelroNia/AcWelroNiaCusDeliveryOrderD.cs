/*
 * One line of a customer delivery order: item, unit, barcode, position and quantity, plus fields
 * recording whether and how the line was matched to another document.
 */
using JalreTro.Domain.Common.Contracts;

namespace JalreTro.Domain.Entities.WelroNia;

/// <summary>
/// Detail line of a customer delivery order; AcWelroNiaCusDeliveryOrderMID holds its header's ID.
/// </summary>
public class AcWelroNiaCusDeliveryOrderD : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaCusDeliveryOrderDID { get; set; }
    public string AcWelroNiaCusDeliveryOrderMID { get; set; }
    public string AcDYMStockID { get; set; }
    public string AcDYMUOMID { get; set; }
    public string? StockBarcode { get; set; }
    /// <summary>
    /// ItemNo and MatchItemNo start at 0, so an unnumbered or unmatched line reads 0 rather than
    /// null.
    /// </summary>
    public int ItemNo { get; set; } = 0;
    private decimal quantity = 0;
    public decimal Quantity { get => quantity; set => quantity = value; }
    public string? Remark { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime CreatedOn { get; set; }
    public string? ModifiedBy { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public string? DeletedBy { get; set; }
    public DateTime? DeletedOn { get; set; }
    public DateTime? PostDate { get; set; }
    /// <summary>
    /// IsMatch starts false; MatchDocumentNo and MatchType stay null until assigned, and nothing
    /// here keeps them in step with IsMatch.
    /// </summary>
    public bool IsMatch { get; set; } = false;
    public string? MatchDocumentNo { get; set; }
    public string? MatchType { get; set; }
    public int MatchItemNo { get; set; } = 0;
    public string? ConcurrencyStamp { get; set; }
}
