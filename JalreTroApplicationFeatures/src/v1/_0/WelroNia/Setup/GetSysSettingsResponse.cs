/*
 * Flat response model for one settings row: feature switches, approval flags, two group codes,
 * closing times stored as text, a barcode-rule list and the row's ConcurrencyStamp. MapFromEntity
 * builds it from an AcWelroNiaSysSettings entity plus a separate rule list. Every property is
 * assigned in that mapping, so the property initializers below only take effect when an instance
 * is built some other way, such as by direct construction or deserialization.
 * GetSysSettingsHandler uses it directly, and GetSysSetupResponse nests it as SysSettings.
 */
using JalreTro.AppResources;
using JalreTro.Domain.Entities.WelroNia;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup
{
    public class GetSysSettingsResponse
    {
        public string SysSettingID { get; set; }
        public string ConnectionID { get; set; }
        /// <summary>
        /// This flag defaults to true while most other flags default to false; a mapped instance
        /// takes the entity's value instead.
        /// </summary>
        public bool IsStockTakePostAsHold { get; set; } = true;
        public bool IsCombineMultiStockBarcode { get; set; } = false;
        public bool IsEnableStockControlByStockDepartment { get; set; } = false;
        public bool IsEnableLocationControl { get; set; } = false;
        public bool IsEnforceGReceiveRToGReceiveN { get; set; } = false;
        public bool IsStockTakeProcessAsHold { get; set; } = false;
        public bool IsEnableStockTakeProcess { get; set; } = false;
        public bool IsStockTakeProcessMultiUOMOnly { get; set; } = false;
        public bool IsStockTakeCycleProcessAsHold { get; set; } = false;
        public bool IsEnableStockTakeCycleProcess { get; set; } = false;
        public bool IsStockTakeCycleProcessMultiUOMOnly { get; set; } = false;
        public bool IsDeliveryOrderApproval { get; set; } = false;
        public bool IsGoodsReceiveNoteApproval { get; set; } = false;
        public bool IsGoodsReturnNoteApproval { get; set; } = false;
        public bool IsPurchaseOrderApproval { get; set; } = false;
        public bool IsStockAdjustmentApproval { get; set; } = false;
        /// <summary>
        /// The two group codes are plain strings copied from the entity; nothing here checks them
        /// against a list of known groups.
        /// </summary>
        public string StockTakeUDGroup { get; set; } = "UDG2";
        public string SupPOReqUDGroup { get; set; } = "UDG1";
        public string StockTakeUDGClosingTime { get; set; } = "11:00 AM"; // HH:mm AM/PM
        public string SupPOReqUDGClosingTime { get; set; } = "11:00 AM"; // HH:mm AM/PM
        /// <summary>
        /// Each closing time has its own enable flag, and both are copied side by side from the
        /// entity. Nothing here parses the time text or checks that it matches the expected format.
        /// </summary>
        public bool IsEnableStockTakeUDGClosingTime { get; set; } = true;
        public bool IsEnableSupPOReqUDGClosingTime { get; set; } = true;
        /// <summary>
        /// The transfer, transit and adjustment closing times share the same default text and
        /// enable-flag pattern as the group closing times above.
        /// </summary>
        public string StockTransferClosingTime { get; set; } = "11:00 AM";
        public bool IsEnableStockTransferClosingTime { get; set; } = true;
        public string StockTransitClosingTime { get; set; } = "11:00 AM";
        public bool IsEnableStockTransitClosingTime { get; set; } = true;
        public string StockAdjustmentClosingTime { get; set; } = "11:00 AM";
        public bool IsEnableStockAdjustmentClosingTime { get; set; } = true;
        /// <summary>
        /// GetSysSettingsHandler and GetSysSetupResponse.MapFromEntity both pass an empty rule
        /// list, so this is empty in their responses. GetSysSetupResponse returns a connection's
        /// rules in its own SysBarcodeScanRuleList instead.
        /// </summary>
        public List<GetSysBarcodeScanRuleResponse> BarcodeRuleList { get; set; } = new List<GetSysBarcodeScanRuleResponse>();
        /// <summary>
        /// Copied unchanged from the settings entity. It is separate from the connection's stamp in
        /// GetSysSetupResponse.
        /// </summary>
        public string ConcurrencyStamp { get; set; }

        /// <summary>
        /// Both arguments must be non-null. A null sysSettings throws on the first property read,
        /// and a null ruleList throws in Select. The shown handlers avoid this by returning early
        /// on a missing row, or by passing a fresh entity and empty lists. Values come from the
        /// entity, including the entity's own defaults when a fresh one is passed.
        /// </summary>
        public static GetSysSettingsResponse MapFromEntity(AcWelroNiaSysSettings sysSettings, List<AcWelroNiaSysBarcodeScanRule> ruleList)
        {
            return new GetSysSettingsResponse
            {
                SysSettingID = sysSettings.AcWelroNiaSysSettingID,
                ConnectionID = sysSettings.AcWelroNiaConnectionID,
                IsStockTakePostAsHold = sysSettings.IsStockTakePostAsHold,
                IsEnableStockTakeProcess = sysSettings.IsEnableStockTakeProcess,
                IsStockTakeProcessAsHold = sysSettings.IsStockTakeProcessAsHold,
                IsCombineMultiStockBarcode = sysSettings.IsCombineMultiStockBarcode,
                IsEnableStockControlByStockDepartment = sysSettings.IsEnableStockControlByStockDepartment,
                IsEnableLocationControl = sysSettings.IsEnableLocationControl,
                IsEnforceGReceiveRToGReceiveN = sysSettings.IsEnforceGReceiveRToGReceiveN,
                IsDeliveryOrderApproval = sysSettings.IsDeliveryOrderApproval,
                IsGoodsReceiveNoteApproval = sysSettings.IsGoodsReceiveNoteApproval,
                IsGoodsReturnNoteApproval = sysSettings.IsGoodsReturnNoteApproval,
                IsPurchaseOrderApproval = sysSettings.IsPurchaseOrderApproval,
                IsStockAdjustmentApproval = sysSettings.IsStockAdjustmentApproval,

                StockTakeUDGroup = sysSettings.StockTakeUDGroup,
                SupPOReqUDGroup = sysSettings.SupPOReqUDGroup,
                StockTakeUDGClosingTime = sysSettings.StockTakeUDGClosingTime,
                SupPOReqUDGClosingTime = sysSettings.SupPOReqUDGClosingTime,
                IsEnableStockTakeUDGClosingTime = sysSettings.IsEnableStockTakeUDGClosingTime,
                IsEnableSupPOReqUDGClosingTime = sysSettings.IsEnableSupPOReqUDGClosingTime,
                StockAdjustmentClosingTime = sysSettings.StockAdjustmentClosingTime,
                IsEnableStockAdjustmentClosingTime = sysSettings.IsEnableStockAdjustmentClosingTime,
                StockTransferClosingTime = sysSettings.StockTransferClosingTime,
                IsEnableStockTransferClosingTime = sysSettings.IsEnableStockTransferClosingTime,
                StockTransitClosingTime = sysSettings.StockTransitClosingTime,
                IsEnableStockTransitClosingTime = sysSettings.IsEnableStockTransitClosingTime,

                IsStockTakeProcessMultiUOMOnly = sysSettings.IsStockTakeProcessMultiUOMOnly,
                IsEnableStockTakeCycleProcess = sysSettings.IsEnableStockTakeCycleProcess,
                IsStockTakeCycleProcessAsHold = sysSettings.IsStockTakeCycleProcessAsHold,
                IsStockTakeCycleProcessMultiUOMOnly = sysSettings.IsStockTakeCycleProcessMultiUOMOnly,

                BarcodeRuleList = ruleList.Select(x => GetSysBarcodeScanRuleResponse.MapFromEntity(x)).ToList(),

                ConcurrencyStamp = sysSettings.ConcurrencyStamp
            };
        }
    }
}
