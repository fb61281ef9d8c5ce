/*
 * Returns stock rows from a tenant database picked per request. The matching configuration row
 * supplies a Base64-encoded connection string, which is decoded and set on the shared DapperHelper
 * before any query. The request's PageSort is normalised in place, and filter conditions become a
 * WHERE clause through SQLHelper. IsDetail then selects either a sorted, paged header listing or a
 * detailed listing matched on stock ID. Totals come from a COUNT(*) OVER() column on the first
 * returned row.
 */
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Dapper;
using JalreTro.Application.Helpers;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using JalreTro.Application.Common.Helpers.GalsaRo.Web.AcStockObjects;
using Microsoft.IdentityModel.Tokens;
using System.Text.RegularExpressions;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Stock.Queries.GetStocks;

public class GetStocksCommandHandler : IRequestHandler<GetStocksCommand, Envelope<GetStocksResponse>>
{
    private readonly IApplicationDbContext _dbContext;
    private readonly DapperHelper _dapperHelper;

    public GetStocksCommandHandler(IApplicationDbContext dbContext, DapperHelper dapperHelper)
    {
        _dbContext = dbContext;
        _dapperHelper = dapperHelper;
    }

    public async Task<Envelope<GetStocksResponse>> Handle(GetStocksCommand request, CancellationToken cancellationToken)
    {
        string whereSQL = string.Empty;

        var response = new GetStocksResponse
        {
            stockList = new List<AcStock>(),
            stockRecordCount = 0
        };

        // Query AcGalsaroConfigurations
        var galsaroConfig = await _dbContext.AcGalsaroConfigurations
            .Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper()
                && dc.ID.ToString().ToUpper() == request.galsaroConfigurationsID.ToUpper())
            .FirstOrDefaultAsync(cancellationToken);

        if (galsaroConfig == null)
        {
            return Envelope<GetStocksResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
        }

        var galsaroConStr = EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr);

        _dapperHelper.SetConnectionString(galsaroConStr);

        // An empty sort column resets both column and direction to AcStockID DESC, discarding any
        // direction the caller sent.
        if (request.StockFilter.PageSort.SortByColumn.IsNullOrEmpty())
        {
            request.StockFilter.PageSort.SortByColumn = "AcStockID";
            request.StockFilter.PageSort.SortDirection = "DESC";
        }

        // FilterConditions must not be null. The header query places whereSQL straight after the
        // view name, so SQLHelper's output has to carry its own WHERE keyword.
        if (request.StockFilter.PageSort.FilterConditions.Count > 0)
        {
            whereSQL = SQLHelper.BuildSqlWhereClause(request.StockFilter.PageSort.FilterConditions);
        }

        if(!request.IsDetail)
        {
            // The column name is concatenated into the SQL, not bound, so only letters, digits and
            // underscores pass. 'StockPrice1' is kept, while 'Name DESC' falls back to AcStockID.
            if (!Regex.IsMatch(request.StockFilter.PageSort.SortByColumn, "^[A-Za-z0-9_]+$"))
            {
                request.StockFilter.PageSort.SortByColumn = "AcStockID";
            }

            // ' desc ' becomes 'DESC'. Any other value, null included, becomes empty, leaving SQL
            // Server's default ascending order.
            string sortDirection = request.StockFilter.PageSort.SortDirection?.Trim().ToUpperInvariant();
            request.StockFilter.PageSort.SortDirection = sortDirection == "ASC" || sortDirection == "DESC" ? sortDirection : string.Empty;

            // PageNo is 1-based and shifted before binding. PageNo 3 with PageSize 20 binds 2 and
            // 20, which skips 40 rows and fetches rows 41 to 60. PageNo must be at least 1,
            // because SQL Server rejects a negative OFFSET.
            string orderAndOffSetSQL = " ORDER BY " + request.StockFilter.PageSort.SortByColumn + " " + request.StockFilter.PageSort.SortDirection + 
                                       " OFFSET @PageNo*@NoOfRecords ROWS FETCH NEXT @NoOfRecords ROWS ONLY";

            // The window count is taken before OFFSET/FETCH, so each row carries the total of all
            // filtered rows, not the page size.
            string sql = "SELECT COUNT(*) OVER() AS TotalStock, * FROM Acvw_AcStockCompany " + whereSQL + orderAndOffSetSQL;

            var queryResult = await _dapperHelper.QueryAsync<StockHeader>(
                                        sql,
                                        new { PageNo = request.StockFilter.PageSort.PageNo - 1, NoOfRecords = request.StockFilter.PageSort.PageSize });

            var stockListingHeaders = queryResult.ToList();

            if (queryResult != null) // Record found
            {
                response.stockListingHeaders = stockListingHeaders;
                // A page past the end returns no rows, so the count falls back to 0 even when
                // matching rows exist.
                response.stockRecordCount = queryResult.FirstOrDefault()?.TotalStock ?? 0;
            }
        }
        else
        {
            // Aliases such as Name, UOM, ItemPrice and Quantity match AcStock properties for
            // Dapper's name mapping. The IS NOT NULL test gives the AND clauses below a WHERE to
            // follow.
            string sql = "SELECT COUNT(*) OVER() AS TotalStock, AcStockID, StockBarcode, StockDescription1 Name, StockDescription2 Name2, " +
                        "AcStockUOMID UOM, StockReferenceCost ReferenceCost, StockPrice1 ItemPrice, AcCostingMethodDesc, " +
                        "StockCost, StockPriceMarkupOption, StockPriceMarkupByPercent, AcStockTypeID, AcStockBrandDesc, " +
                        "AcStockGroupID, AcStockCategoryDesc, AcStockColorDesc, AcStockSizeDesc, AcStockUDGroup1Desc, " +
                        "AcStockUDGroup2Desc, AcStockUDGroup3Desc, StockPrice1, StockPrice2, StockPrice3, StockPrice4, " +
                        "StockPrice5, StockPrice1ProfitMarginPercent, StockPrice2ProfitMarginPercent, " +
                        "StockPrice3ProfitMarginPercent, StockPrice4ProfitMarginPercent, StockPrice5ProfitMarginPercent, " +
                        "QuantityMinimumLevel, QuantityMaximumLevel, QuantityReorderLevel, QuantityReoderDefaultValue, " +
                        "QuantityNormalLevel, StockBalanceQuantity AS Quantity FROM Acvw_AcStockCompany " +
                        "WHERE AcStockCompanyID IS NOT NULL ";

            // PageSize 1 means an exact lookup of one stock ID. Any other size does a contains
            // match, so 'AB' finds 'XAB1'.
            if (request.StockFilter.PageSort.PageSize == 1) // Query Unique Record
            {
                sql = sql + "AND AcStockID = @StockID ";
            }
            else
            {
                // A null StockID is bound as an empty string, making the pattern '%%', which
                // matches every row with a non-null AcStockID.
                sql = sql + "AND AcStockID LIKE '%' + @StockID + '%' ";
            }

            sql = sql + "ORDER BY AcStockID ";

            // Exact lookups skip paging, so all rows carrying that ID come back.
            if (request.StockFilter.PageSort.PageSize != 1)
                sql = sql + "OFFSET @PageNo*@NoOfRecords ROWS " +
                    "FETCH NEXT @NoOfRecords ROWS ONLY";


            var queryResult = await _dapperHelper.QueryAsync<AcStock>(sql,
                                                                        new
                                                                        {
                                                                            PageNo = request.StockFilter.PageSort.PageNo - 1,
                                                                            NoOfRecords = request.StockFilter.PageSort.PageSize,
                                                                            itemPriceMin = request.StockFilter.ItemPriceMin,
                                                                            itemPriceMax = request.StockFilter.ItemPriceMax,
                                                                            referenceCostMin = request.StockFilter.ReferenceCostMin,
                                                                            referenceCostMax = request.StockFilter.ReferenceCostMax,
                                                                            balanceQuantityMin = request.StockFilter.BalanceQuantityMin,
                                                                            balanceQuantityMax = request.StockFilter.BalanceQuantityMax,
                                                                            StockID = request.StockFilter.StockID ?? string.Empty
                                                                        });

            var stockList = queryResult.ToList();

            if (queryResult != null) // Record found
            {
                response.stockList = stockList;

                // Exact lookups leave stockRecordCount at 0.
                if (request.StockFilter.PageSort.PageSize != 1)
                {
                    response.stockRecordCount = queryResult.FirstOrDefault()?.TotalStock ?? 0;
                }
            }

        }

        // Both branches end in Ok. The header branch leaves stockList empty, and the detail branch
        // leaves stockListingHeaders null.
        return Envelope<GetStocksResponse>.Result.Ok(response);
    }

    private static bool CheckValidationErrors(Dictionary<string, string> validationErrors)
    {
        return validationErrors != null && validationErrors.Any();
    }
}
