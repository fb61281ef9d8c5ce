/*
 * Defines the response of the user-defined group stock query and the stock row that Dapper fills
 * from DYM_GetStockUDGroupDList.
 */
using FluentValidation;
using MediatR;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo;

public class GetGalsaRoUDGroupDListResponse
{
    public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }

    /// <summary>
    /// Starts as an empty list and is replaced by the rows read on success.
    /// </summary>
    public List<GalsaRoUDGroupStock> UDGroupStockList { get; set; } = [];
    public DateTime SyncedDate { get; set; }
    /// <summary>
    /// Defaults to 1, which is what the not-set-up path returns, since only the successful path
    /// copies the request's value.
    /// </summary>
    public int GroupNumber { get; set; } = 1;
}

/// <summary>
/// One stock row; properties are filled from result columns of the same name, so renaming a
/// property breaks its mapping.
/// </summary>
public class GalsaRoUDGroupStock
{
    public string AcStockID { get; set; }
    public string AcStockUOMID { get; set; }
    public string StockBarcode { get; set; }
    /// <summary>
    /// Each quantity keeps a decimal backing field that starts at 0, so a column the procedure does
    /// not return reads as 0.
    /// </summary>
    public decimal QuantityMinimumLevel {
        get
        {
            return _quantityMinimumLevel;
        }
        set
        {
            _quantityMinimumLevel = value;
        }
    }
    private decimal _quantityMinimumLevel = 0;
    public decimal QuantityReorderLevel {
        get
        {
            return _quantityReorderLevel;
        }
        set
        {
            _quantityReorderLevel = value;
        }
    }
    private decimal _quantityReorderLevel = 0m;
    /// <summary>
    /// Filled only from a result column named QuantityReoderDefaultValue, matched without regard to
    /// case.
    /// </summary>
    public decimal QuantityReoderDefaultValue {
        get
        {
            return _quantityReoderDefaultValue;
        }
        set
        {
            _quantityReoderDefaultValue = value;
        }
    }
    private decimal _quantityReoderDefaultValue = 0;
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
    public decimal SalesQuantity {
        get
        {
            return _salesQuantity;
        }
        set
        {
            _salesQuantity = value;
        }
    }
    private decimal _salesQuantity = 0;
    public decimal IncomingQuantity {
        get
        {
            return _incomingQuantity;
        }
        set
        {
            _incomingQuantity = value;
        }
    }
    private decimal _incomingQuantity = 0;
}
