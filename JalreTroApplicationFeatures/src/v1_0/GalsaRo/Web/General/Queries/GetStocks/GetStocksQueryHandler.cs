/*
 * Returns one page of active stock items, plus their units of measure, from a tenant's own
 * database. The handler resolves the tenant configuration through the application context and
 * builds one WHERE clause from the item filter. It then runs two Dapper queries on the decoded
 * connection string. The first lists one row per stock ID and description for the requested page,
 * and the second reruns the same filter and page as a subquery to fetch every UOM row of those
 * stocks.
 */
using System.Text.RegularExpressions;
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetStocks
{
    public class GetStocksQueryHandler : IRequestHandler<GetStocksQuery, Envelope<GetStocksResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetStocksQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetStocksResponse>> Handle(GetStocksQuery request, CancellationToken cancellationToken)
        {
            // Starts with the active-stock condition, so each filter added below joins with AND.
            // Filter values are passed as Dapper parameters rather than spliced into the SQL text.
            string whereSQL = "WHERE StockIsActive = 'Y' ";
            GetStocksResponse response = new GetStocksResponse();
            response.stockList = new List<StockItem>();
            // Matches the configuration by the upper-cased string forms of TenantID and ID.
            // Finding no match returns BadRequest before any tenant SQL is built.
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

            if (galsaroConfig == null)
            {
                return Envelope<GetStocksResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
            }

            if (request.ItemFilter != null)
            {
                if (request.ItemFilter.StringToFilter.IsNullOrEmpty() == false)
                {
                    // FilterBarcode chooses where the search text is looked for: the barcode
                    // alone, or the combined "ID - description" text.
                    if (request.ItemFilter.FilterBarcode)
                    {
                        if (whereSQL.IsNullOrEmpty())
                        {
                            whereSQL = " WHERE StockBarcode LIKE '%' + @StringToFilter + '%' ";
                        }
                        else
                        {
                            whereSQL = whereSQL + " AND StockBarcode LIKE '%' + @StringToFilter + '%' ";
                        }
                    }
                    else
                    {
                        if (whereSQL.IsNullOrEmpty())
                        {
                            // CONCAT builds text such as "S001 - Blue pen", so a search for "1 -
                            // Bl" can match across ID and description. The % on both sides makes
                            // it a substring match.
                            whereSQL = " WHERE CONCAT(AcStockID, ' - ', StockDescription1) LIKE '%' + @StringToFilter + '%' ";
                        }
                        else
                        {
                            whereSQL = whereSQL + " AND CONCAT(AcStockID, ' - ', StockDescription1) LIKE '%' + @StringToFilter + '%' ";
                        }
                    }
                }

                // Requires an exact AcLocationID match. Without a LocationID, rows from every
                // location are included and then merged by the GROUP BY.
                if (request.ItemFilter.LocationID.IsNullOrEmpty() == false)
                {
                    if (whereSQL.IsNullOrEmpty())
                    {
                        whereSQL = " WHERE AcLocationID = @LocationID ";
                    }
                    else
                    {
                        whereSQL += " AND AcLocationID = @LocationID ";
                    }
                }
            }
            // SortByColumn is written straight into the SQL text, so it is used only when it
            // consists solely of letters, digits and underscores. Null, empty or anything else,
            // for example "Name DESC", falls back to AcStockID.
            string sortByColumn = Regex.IsMatch(request.ItemFilter.PageSort.SortByColumn ?? string.Empty, "^[A-Za-z0-9_]+$") ? request.ItemFilter.PageSort.SortByColumn : "AcStockID";
            // Only "DESC", in any letter case and with surrounding spaces trimmed, gives
            // descending order. Null, empty or other text such as "down" gives ASC.
            string sortDirection = string.Equals(request.ItemFilter.PageSort.SortDirection?.Trim(), "DESC", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC";
            // PageNo is bound below with one subtracted, so pages count from 1. For example,
            // PageNo 3 with PageSize 20 skips 2*20 = 40 rows and fetches the next 20. SQL Server
            // requires the ORDER BY for OFFSET/FETCH.
            string orderAndOffSetSQL = " ORDER BY " + sortByColumn + " " + sortDirection + " OFFSET @PageNo*@NoOfRecords ROWS FETCH NEXT @NoOfRecords ROWS ONLY";
            // GROUP BY merges rows sharing a stock ID and description into one, so the page counts
            // distinct stocks rather than view rows.
            string stocksSQL = "SELECT AcStockID AS StockID, StockDescription1 AS StockDescription FROM Acvw_popAcStockCompany " + whereSQL + "GROUP BY AcStockID, StockDescription1 " + orderAndOffSetSQL + "; ";
            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                var queryResult = await conn.QueryAsync<StockItem>(stocksSQL, new { LocationID = request.ItemFilter.LocationID, StringToFilter = request.ItemFilter.StringToFilter, PageNo = (request.ItemFilter.PageSort.PageNo - 1), NoOfRecords = request.ItemFilter.PageSort.PageSize });
                if (queryResult != null)
                {
                    response.stockList = queryResult.ToList();
                }
            }

            // Reuses the same paged, grouped query as an IN subquery, so the UOM rows returned
            // belong to exactly the stocks in stockList. The outer whereSQL also keeps only UOM
            // rows that pass the filters themselves. Its leading condition lets the IN clause join
            // with AND.
            string stocksUOMSQL = "SELECT AcStockID AS StockID, AcStockUOMID AS StockUOMID, StockDescription1 AS StockDescription, StockUOMRate AS StockUOMRate, AcStockUOMDesc AS StockUOMDescription, StockPrice1 AS UnitPrice,StockBarcode AS StockBarcode,StockIsGSTInclusive AS ItemIsGSTInclusive FROM Acvw_popAcStockCompany " + whereSQL + " AND AcStockID in (SELECT AcStockID FROM Acvw_popAcStockCompany " + whereSQL + " GROUP BY AcStockID, StockDescription1 " + orderAndOffSetSQL + ");";
            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                // Same parameter values as the first query, so both statements read the same page.
                var queryResult = await conn.QueryAsync<StockItemUOM>(stocksUOMSQL, new { LocationID = request.ItemFilter.LocationID, StringToFilter = request.ItemFilter.StringToFilter, PageNo = (request.ItemFilter.PageSort.PageNo - 1), NoOfRecords = request.ItemFilter.PageSort.PageSize});
                if (queryResult != null)
                {
                    response.stockUOMList = queryResult.ToList();
                }
            }
            return Envelope<GetStocksResponse>.Result.Ok(response);
        }
    }
}
