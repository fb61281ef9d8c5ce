/*
 * Carries one page of mapped barcode scan rules and the count of all filtered rows across every
 * page.
 */
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup;

public class GetSysBarcodeScanRuleListResponse
{
    public PagedList<GetSysBarcodeScanRuleResponse> SysBarcodeScanRuleList { get; set; }
    public int TotalSysBarcodeScanRule { get; set; } = 0;
}
