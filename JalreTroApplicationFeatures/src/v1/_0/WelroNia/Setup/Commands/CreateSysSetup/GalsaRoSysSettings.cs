/*
 * Holds seven boolean switches, for stock-department and location control and for approval of five
 * document kinds; each defaults to false, so a new instance has every feature off.
 */
namespace JalreTro.Application.Features.v1._0.WelroNia.Setup.Commands.CreateSysSetup;

public class GalsaRoSysSettings
{
    public bool IsEnableStockControlByStockDepartment { get; set; } = false;
    public bool IsEnableLocationControl { get; set; } = false;
    public bool IsDeliveryOrderApproval { get; set; } = false;
    public bool IsGoodsReceiveNoteApproval { get; set; } = false;
    public bool IsGoodsReturnNoteApproval { get; set; } = false;
    public bool IsPurchaseOrderApproval { get; set; } = false;
    public bool IsStockAdjustmentApproval { get; set; } = false;

    public GalsaRoSysSettings()
    {
    }
}
