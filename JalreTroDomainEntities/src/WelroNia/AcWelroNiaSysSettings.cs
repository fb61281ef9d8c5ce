using JalreTro.Domain.Common.Contracts;

namespace JalreTro.Domain.Entities.WelroNia;

/// <summary>
/// Switches for one AcWelroNiaConnectionID. Every flag is false by default except
/// IsStockTakePostAsHold.
/// </summary>
public class AcWelroNiaSysSettings : IAuditable, IConcurrencyStamp
{
    public string AcWelroNiaSysSettingID { get; set; } = null!;
    public string AcWelroNiaConnectionID { get; set; } = null!;
    public bool IsCombineMultiStockBarcode { get; set; } = false; //When Active, WelroNia Stock Barcode will be the same as Location1 Stock Barcode. [Caution: Clean WelroNia Local Stock Table And Re-Download Stock]
    public bool IsEnableStockControlByStockDepartment { get; set; } = false; //When Active, All the Stock Department on Doc will be got info from Stock in WelroNia Local Stock Table and can use separate Client Stock Code for different Stock Department.
    public bool IsEnableLocationControl { get; set; } = false; //When Active, Location Stock Qty and Transferement also got involved. Otherwise, only Compny Stock QTY got involved.
    public bool IsEnforceGReceiveRToGReceiveN { get; set; } = false; //When Active, if Goods Receive Return is yet to post and use keyed in Supplier DO Number that found in Goods Receive Note that already post by using Allow To Match in Goods Receive Return, the system will not allow it to post and enforce the requester to delete the Goods Receive Return or Void the Goods Receive Note.  
    /// <summary>
    /// The five approval switches start off and are independent of each other.
    /// </summary>
    public bool IsDeliveryOrderApproval { get; set; } = false;
    public bool IsGoodsReceiveNoteApproval { get; set; } = false;
    public bool IsGoodsReturnNoteApproval { get; set; } = false;
    public bool IsPurchaseOrderApproval { get; set; } = false;
    public bool IsStockAdjustmentApproval { get; set; } = false;

    //suggest IsEnableStockTakePostAsHold = true || ortherwise can never do the split posting
    public bool IsEnableStockTakeUDGClosingTime { get; set; } = false; //When Active. Only Cycle is effective and Item Stock record can only scan once.
    /// <summary>
    /// The closing times and groups are strings. They start null despite null!, and no format is
    /// checked here.
    /// </summary>
    public string? StockTakeUDGClosingTime { get; set; } = null!;
    public string? StockTakeUDGroup { get; set; } = null!;
    /// <summary>
    /// This is the only switch that starts true.
    /// </summary>
    public bool IsStockTakePostAsHold { get; set; } = true;
    public bool IsStockTakeProcessAsHold { get; set; } = false; //When Active, Can Do Process multiple time until isPostAsHoldPreviousProcess == false 
    /// <summary>
    /// Process and cycle process each have their own enable, hold and multi-UOM switches.
    /// </summary>
    public bool IsEnableStockTakeProcess { get; set; } = false;
    public bool IsStockTakeProcessMultiUOMOnly { get; set; } = false; //When Active, Stock not in same UOM will not be count and put in StockTakeProcessMissingStockList
    /// <summary>
    /// Mirrors IsStockTakeProcessAsHold for cycle stock takes, but the two are set independently.
    /// </summary>
    public bool IsStockTakeCycleProcessAsHold { get; set; } = false; //When Active, Can Do Process multiple time until isPostAsHoldPreviousProcessCycle == false 
    public bool IsEnableStockTakeCycleProcess { get; set; } = false;
    public bool IsStockTakeCycleProcessMultiUOMOnly { get; set; } = false; //When Active, Stock not in same UOM will not be count and put in CycleStockTakeProcessMissingStockList

    /// <summary>
    /// Each closing-time string is paired with an IsEnable flag that starts false. The string is
    /// stored whether or not the flag is set.
    /// </summary>
    public bool IsEnableSupPOReqUDGClosingTime { get; set; } = false;
    public string? SupPOReqUDGClosingTime { get; set; } = null!;
    public string? SupPOReqUDGroup { get; set; } = null!;

    public bool IsEnableStockTransferClosingTime { get; set; } = false;
    public string? StockTransferClosingTime { get; set; } = null!;

    public bool IsEnableStockTransitClosingTime { get; set; } = false;
    public string? StockTransitClosingTime { get; set; } = null!;

    public bool IsEnableStockAdjustmentClosingTime { get; set; } = false;
    public string? StockAdjustmentClosingTime { get; set; } = null!;
    public string? StockAdjustmentLocationID { get; set; } //The location every uploaded stock adjustment is booked to.
    public int? StockAdjustmentRetryHours { get; set; }
    public int? StockAdjustmentRetryMinutes { get; set; }
    public int? StockAdjustmentRetryCount { get; set; }


    public string CreatedBy { get; set; } = null!;
    public DateTime CreatedOn { get; set; }
    public string? ModifiedBy { get; set; }
    public DateTime? ModifiedOn { get; set; }
    public string? DeletedBy { get; set; }
    public DateTime? DeletedOn { get; set; }
    public string ConcurrencyStamp { get; set; } = null!;
}
