using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

/// <summary>
/// A stock take upload as the handler stores it: the header with the connection and terminal of
/// the upload, and its lines under the header's ID.
/// </summary>
public class ResultStockTakeRequest
{
    public string AcWelroNiaStockTakeMID { get; set; } = null!;
    public string? AcDYMCompanyID { get; set; }
    public string AcWelroNiaConnectionID { get; set; } = null!;
    public string AcWelroNiaTerminalID { get; set; } = null!;
    public string AcDYMLocationID { get; set; } = null!;
    public DateTime DocumentDate { get; set; }
    public int Status { get; set; }
    public string? Remark { get; set; }
    public int TotalItem { get; set; }
    public decimal TotalQuantity { get; set; }
    public string PostMID { get; set; } = string.Empty;
    public string? CreatedBy { get; set; }
    public DateTime CreatedOn { get; set; }
    public List<ResultStockTakeD> CreateStockTakeD { get; set; } = new();
}

public class ResultStockTakeD
{
    public string AcWelroNiaStockTakeDID { get; set; } = null!;
    public string AcWelroNiaStockTakeMID { get; set; } = null!;
    public string AcDYMStockID { get; set; } = null!;
    public string AcDYMUOMID { get; set; } = null!;
    public int ItemNo { get; set; }
    public string? StockBarcode { get; set; }
    public decimal Quantity { get; set; }
    public string? Remark { get; set; }
    public string? Description { get; set; }
    public string? CreatedBy { get; set; }
    public DateTime CreatedOn { get; set; }
    public DateTime ActualCreatedOn { get; set; }
}

public static class StockDocumentExtensions
{
    /// <summary>
    /// The upload's stock take (its first and only one) with the upload's connection and terminal.
    /// </summary>
    public static ResultStockTakeRequest MapToResultStockTakeRequest(CreateStockTakeListCommand data)
    {
        var stockTake = data.StockTakeList[0];
        return new ResultStockTakeRequest
        {
            AcWelroNiaStockTakeMID = stockTake.DocumentMID,
            AcDYMCompanyID = stockTake.AcDYMCompanyID,
            AcWelroNiaConnectionID = data.ConnectionID,
            AcWelroNiaTerminalID = data.TerminalID,
            AcDYMLocationID = stockTake.LocationID,
            DocumentDate = stockTake.DocumentDate,
            Status = stockTake.Status,
            Remark = stockTake.Remark,
            TotalItem = stockTake.TotalItem,
            TotalQuantity = stockTake.TotalQuantity,
            PostMID = stockTake.PostMID,
            CreatedBy = stockTake.CreatedBy,
            CreatedOn = stockTake.CreatedOn,
            CreateStockTakeD = stockTake.StockTakeDList.Select(d => new ResultStockTakeD
            {
                AcWelroNiaStockTakeDID = d.DocumentDID,
                AcWelroNiaStockTakeMID = stockTake.DocumentMID,
                AcDYMStockID = d.StockID,
                AcDYMUOMID = d.UnitID,
                ItemNo = d.ItemNo,
                StockBarcode = d.StockBarcode,
                Quantity = d.Quantity,
                Remark = d.Remark,
                Description = d.Description,
                CreatedBy = d.CreatedBy,
                CreatedOn = d.CreatedOn,
                ActualCreatedOn = d.ActualCreatedOn
            }).ToList()
        };
    }

    /// <summary>
    /// Null when the connection's setup is complete and, where the upload names a company, it is
    /// the connection's company; otherwise the failure to return.
    /// </summary>
    public static async Task<SyncResponseWelroNia?> ValidateWelroNiaSetup(string? companyID, string connectionID, IWelroNiaService welroNiaService, CancellationToken cancellationToken)
    {
        var setup = await welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = connectionID });
        if (!setup.IsWelroNiaSetup)
            return new SyncResponseWelroNia { IsSuccess = false, CheckWelroNiaSetup = setup, ErrorMessage = setup.Message };
        if (!string.IsNullOrEmpty(companyID) && companyID != setup.CurrentConnection.AcDYMCompanyID)
            return new SyncResponseWelroNia { IsSuccess = false, CheckWelroNiaSetup = setup, ErrorMessage = string.Format(Resource.Item_ANotSameB, companyID, setup.CurrentConnection.AcDYMCompanyID) };
        return null;
    }

    /// <summary>
    /// Null when the upload holds exactly one stock take with lines; the handler stores one stock
    /// take per upload. Otherwise the failure to return.
    /// </summary>
    public static SyncResponseWelroNia? ValidateList(CreateStockTakeListCommand data)
    {
        if (data.StockTakeList == null || data.StockTakeList.Count == 0 || data.StockTakeList[0].StockTakeDList.Count == 0)
            return new SyncResponseWelroNia { IsSuccess = false, ErrorMessage = string.Format(Resource.Item_IsRequired, Resource.WelroNia_StockTake) };
        if (data.StockTakeList.Count > 1)
            return new SyncResponseWelroNia { IsSuccess = false, ErrorMessage = string.Format(Resource.Item_ANotSameB, $"{Resource.WelroNia_StockTake} ({data.StockTakeList.Count})", "1") };
        return null;
    }
}
