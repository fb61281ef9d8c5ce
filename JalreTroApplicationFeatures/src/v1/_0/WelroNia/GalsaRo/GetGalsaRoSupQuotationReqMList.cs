/*
 * Defines the header-list response and the row type that Dapper fills from
 * DYM_GetSupQuotationReqMList.
 */
using FluentValidation;
using MediatR;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo;

/// <summary>
/// Returned by the quotation-request header query. SupQRMList stays empty when the tenant is not
/// set up.
/// </summary>
public class GetGalsaRoSupQuotationReqMListResponse
{
    public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }

    public List<GalsaRoSupQRM> SupQRMList { get; set; } = [];
    /// <summary>
    /// Stays DateTime.MinValue when the not-set-up path returns early.
    /// </summary>
    public DateTime SyncedDate { get; set; }
}

/// <summary>
/// One quotation-request header; each property is filled from the result column of the same name,
/// and any column the procedure omits leaves its property at the default.
/// </summary>
public class GalsaRoSupQRM
{
    public string AcSupQuotationReqMID { get; set; }
    public string RefDocumentNo { get; set; }

    public DateTime DocumentDate { get; set; }

    public string AcLocationID { get; set; }
    public string AcStockDepartmentID { get; set; }
    public string DocumentMID { get; set; }
    public string AcSupplierID { get; set; }
    public string AcSupplierName { get; set; }
}
