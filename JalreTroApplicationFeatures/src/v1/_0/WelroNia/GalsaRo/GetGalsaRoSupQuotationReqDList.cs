/*
 * Defines the response of the quotation-request line query and the row type that Dapper fills from
 * the procedure's result set.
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
/// Returned by the quotation-request line query. CheckWelroNiaSetup is always set. SupPRDList stays
/// empty when the tenant is not set up or the read fails.
/// </summary>
public class GetGalsaRoSupQuotationReqDListResponse
{
    public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }

    /// <summary>
    /// Initialised to an empty list, so the property is not null even when nothing assigns it.
    /// </summary>
    public List<GalsaRoSupQRD> SupPRDList { get; set; } = [];
    /// <summary>
    /// Only the successful read assigns this, so the not-set-up path returns DateTime.MinValue.
    /// </summary>
    public DateTime SyncedDate { get; set; }
}

/// <summary>
/// One quotation-request line; property names must match the procedure's column names, ignoring
/// case, for Dapper to fill them.
/// </summary>
public class GalsaRoSupQRD
{
    public string AcSupQuotationReqMID { get; set; }
    public string AcSupQuotationReqDID { get; set; }

    public string AcLocationID { get; set; }

    public DateTime DocumentDate { get; set; }
    public string AcStockID { get; set; }
    public string AcStockUOMID { get; set; }

    public string StockBarcode { get; set; }
    public int ItemNo { get; set; } = 0;
    /// <summary>
    /// The quantity properties keep backing fields initialised to 0, so a column missing from the
    /// result leaves the value at 0.
    /// </summary>
    public decimal ItemQuantity {
        get
        {
            return _itemQuantity;
        }
        set
        {
            _itemQuantity = value;
        }
    }
    private decimal _itemQuantity = 0;
    public decimal BalanceQuantity {
        get
        {
            return _balanceQuantity;
        }
        set
        {
            _balanceQuantity = value;
        }
    }
    private decimal _balanceQuantity = 0;
    public decimal TotalMatchQuantity {
        get
        {
            return _totalMatchQuantity;
        }
        set
        {
            _totalMatchQuantity = value;
        }
    }
    private decimal _totalMatchQuantity = 0;

    /// <summary>
    /// Stock Description 1
    /// </summary>
    public string StockDescription1 { get; set; }
}
