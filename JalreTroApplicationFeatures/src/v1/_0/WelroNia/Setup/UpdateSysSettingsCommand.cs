/*
 * Carries the editable system settings for one database connection through MediatR to its handler,
 * which answers with an enveloped common response. The handler finds the row to change by
 * SysSettingID, checks ConnectionID against the stored connections, and copies the flags,
 * user-defined groups and closing times onto the stored row.
 */
using MediatR;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup;
public class UpdateSysSettingsCommand : IRequest<Envelope<CommonResponse>> {
    public string? SysSettingID {
        get; set;
    }
    /// <summary>
    /// Required: null! only silences the nullable warning, and the handler rejects the request when
    /// no connection has this ID.
    /// </summary>
    public string ConnectionID {
        get; set;
    } = null!;
    public string? StockTakeUDGroup {
        get; set;
    }
    public string? SupPOReqUDGroup {
        get; set;
    }
    public string? ConcurrencyStamp {
        get; set;
    }
    /// <summary>
    /// This is the only flag that defaults to true, so a request that omits it keeps stock take
    /// posting as hold.
    /// </summary>
    public bool IsStockTakePostAsHold {
        get; set;
    } = true;
    public bool IsCombineMultiStockBarcode {
        get; set;
    } = false;
    public bool IsEnforceGReceiveRToGReceiveN {
        get; set;
    } = false;
    public bool IsStockTakeProcessAsHold {
        get; set;
    } = false;
    public bool IsEnableStockTakeProcess {
        get; set;
    } = false;
    public bool IsStockTakeProcessMultiUOMOnly {
        get; set;
    } = false;
    /// <summary>
    /// Closing times are free-form strings that default to "11:00 AM"; each sits beside an IsEnable
    /// flag, and the handler stores both exactly as given without parsing the time.
    /// </summary>
    public string? StockTakeUDGClosingTime {
        get; set;
    } = "11:00 AM";
    public string? SupPOReqUDGClosingTime {
        get; set;
    } = "11:00 AM";
    public bool IsEnableStockTakeUDGClosingTime {
        get; set;
    } = false;
    public bool IsEnableSupPOReqUDGClosingTime {
        get; set;
    } = false;
    public string? StockTransferClosingTime {
        get; set;
    } = "11:00 AM";
    public bool IsEnableStockTransferClosingTime {
        get; set;
    } = false;
    public string? StockTransitClosingTime {
        get; set;
    } = "11:00 AM";
    public bool IsEnableStockTransitClosingTime {
        get; set;
    } = false;
    public string? StockAdjustmentClosingTime {
        get; set;
    } = "11:00 AM";
    public bool IsEnableStockAdjustmentClosingTime {
        get; set;
    } = false;

    public bool IsStockTakeCycleProcessAsHold {
        get; set;
    } = false;
    public bool IsEnableStockTakeCycleProcess {
        get; set;
    } = false;
    public bool IsStockTakeCycleProcessMultiUOMOnly {
        get; set;
    } = false;
}
