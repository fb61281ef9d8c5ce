/*
 * Flat read model of one barcode scan rule, shared by the single and list handlers. The handlers
 * fill it through MapFromEntity, which copies the entity's values without transforming them.
 */
using JalreTro.Domain.Entities.WelroNia;


namespace JalreTro.Application.Features.v1._0.WelroNia.Setup;

public class GetSysBarcodeScanRuleResponse
{
    public string ConnectionID { get; set; }
    public string BarcodeRuleID { get; set; }
    /// <summary>
    /// Holds the entity's SkipString, the same text the list handler searches and uses for its
    /// default sort.
    /// </summary>
    public string Keyword { get; set; }
    public bool IsActive { get; set; }
    public bool IsSkipStart { get; set; }
    public bool IsSkipEnd { get; set; }
    public string ConcurrencyStamp { get; set; }

    /// <summary>
    /// Fields are copied one to one. SkipString is exposed as Keyword and
    /// AcWelroNiaBarcodeScanRuleID as BarcodeRuleID.
    /// </summary>
    public static GetSysBarcodeScanRuleResponse MapFromEntity(AcWelroNiaSysBarcodeScanRule sysBarcodeScanRule)
    {
        // The argument is dereferenced without a null check, so callers must filter out null
        // first.
        return new GetSysBarcodeScanRuleResponse
        {
            ConnectionID = sysBarcodeScanRule.AcWelroNiaConnectionID,
            BarcodeRuleID = sysBarcodeScanRule.AcWelroNiaBarcodeScanRuleID,
            Keyword = sysBarcodeScanRule.SkipString,
            IsActive = sysBarcodeScanRule.IsActive,
            IsSkipStart = sysBarcodeScanRule.IsSkipStart,
            IsSkipEnd = sysBarcodeScanRule.IsSkipEnd,
            ConcurrencyStamp = sysBarcodeScanRule.ConcurrencyStamp,
        };
    }
}
