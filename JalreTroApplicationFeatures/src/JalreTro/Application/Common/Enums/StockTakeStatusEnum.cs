/*
 * Stock take statuses with fixed numeric codes; other codes have no name here.
 */
namespace JalreTro.Application.Common.Enums;

public enum StockTakeStatusEnum
{
    Processing = 3,
    Completed = 5
}
