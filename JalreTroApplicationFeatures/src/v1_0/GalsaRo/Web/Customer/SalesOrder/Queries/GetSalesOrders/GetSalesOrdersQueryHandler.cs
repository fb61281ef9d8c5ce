/*
 * Returns one page of a tenant's sales order headers, filtered and sorted, together with the count
 * and summed final amount of all matching orders. Handle looks up the tenant configuration and
 * builds a WHERE clause from the generic filter conditions. It then adds the fixed outstanding,
 * date and amount filters, appends a checked ORDER BY with OFFSET/FETCH paging, and runs the
 * result through Dapper against Acvw_AcCusSalesOrderM. Any exception becomes a BadRequest carrying
 * its message.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using JalreTro.Application.Common.Models;
using Dapper;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.SalesOrder.Queries.GetSalesOrders;

public class GetSalesOrdersQueryHandler : IRequestHandler<GetSalesOrdersQuery, Envelope<GetSalesOrdersResponse>>
{
    private readonly IApplicationDbContext _dbContext;

    public GetSalesOrdersQueryHandler(IApplicationDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<Envelope<GetSalesOrdersResponse>> Handle(GetSalesOrdersQuery request, CancellationToken cancellationToken)
    {
        try
        {
            var whereSQL = "";

            GetSalesOrdersResponse response = new GetSalesOrdersResponse();
            response.totalCounts = new TotalCounts();
            response.salesOrdersInfo = new List<CustomerSalesOrderHeader>();

            var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);


            // With no sort column the list is ordered newest first by CreateDate; these defaults
            // are written back into the request object.
            if (request.DocFilter.PageSort.SortByColumn.IsNullOrEmpty())
            {
                request.DocFilter.PageSort.SortByColumn = "CreateDate";
                request.DocFilter.PageSort.SortDirection = "DESC";
            }

            // AcCusSalesOrderMID is selected AS DocumentNumber, and SQL cannot use a select alias
            // in WHERE, so a DocumentNumber filter is swapped for a Contains filter on the real
            // column with the same value. Only the first such condition is replaced.
            if (request.DocFilter.PageSort.FilterConditions.Count > 0)
            {
                // Check if any of the filter conditions is on "DocumentNumber"
                if (request.DocFilter.PageSort.FilterConditions.Where(f => f.Property == "DocumentNumber").Any())
                {
                    // Extract the value of the filter where Property is "DocumentNumber"
                    var value = request.DocFilter.PageSort.FilterConditions.Where(f => f.Property == "DocumentNumber")
                                               .Select(f => f.Value).FirstOrDefault();

                    // Replace the filter with the new one using "AcCusSalesOrderMID"
                    request.DocFilter.PageSort.FilterConditions.Remove(request.DocFilter.PageSort.FilterConditions
                        .Where(f => f.Property == "DocumentNumber")
                        .FirstOrDefault());

                    request.DocFilter.PageSort.FilterConditions.Add(new FilterCondition
                    {
                        Property = "AcCusSalesOrderMID",
                        Operator = "Contains",
                        Value = value
                    });
                }
                // After this, each fixed filter below adds " AND" to a non-empty clause, or "
                // WHERE" when the clause is still empty.
                whereSQL = SQLHelper.BuildSqlWhereClause(request.DocFilter.PageSort.FilterConditions);
            }

            // Any value other than "A", null included, adds an IsOutstanding equality test, and a
            // null filter is bound as an empty string.
            if (request.DocFilter.IsOutstandingFilter != "A")
            {
                if (whereSQL.IsNullOrEmpty())
                {
                    whereSQL = " WHERE IsOutstanding = @IsOutstanding ";
                }
                else
                {
                    whereSQL = whereSQL + " AND IsOutstanding = @IsOutstanding ";
                }

            }
            // Date and amount bounds are inclusive and each one is added only when set; with both
            // dates set, the clause reads "DocumentDate >= @DocumentDateFrom AND DocumentDate <=
            // @DocumentDateTo".
            if (request.DocFilter.DocumentDateFrom != null)
            {
                whereSQL += (whereSQL.IsNullOrEmpty() ? " WHERE" : " AND") + " DocumentDate >= @DocumentDateFrom ";
            }
            if (request.DocFilter.DocumentDateTo != null)
            {
                whereSQL += (whereSQL.IsNullOrEmpty() ? " WHERE" : " AND") + " DocumentDate <= @DocumentDateTo ";
            }
            if (request.DocFilter.TotalPriceMin != null)
            {
                whereSQL += (whereSQL.IsNullOrEmpty() ? " WHERE" : " AND") + " DocumentFinalAmount >= @TotalPriceMin ";
            }
            if (request.DocFilter.TotalPriceMax != null)
            {
                whereSQL += (whereSQL.IsNullOrEmpty() ? " WHERE" : " AND") + " DocumentFinalAmount <= @TotalPriceMax ";
            }

            // The sort column is concatenated into the SQL, so only letters, digits and
            // underscores are accepted; a name with a space, such as "Create Date", falls back to
            // CreateDate.
            var sortByColumn = Regex.IsMatch(request.DocFilter.PageSort.SortByColumn, "^[A-Za-z0-9_]+$") ? request.DocFilter.PageSort.SortByColumn : "CreateDate";
            // Direction becomes ASC or DESC regardless of case; any other value leaves it empty,
            // which SQL Server treats as ascending.
            var sortDirection = string.Equals(request.DocFilter.PageSort.SortDirection, "ASC", StringComparison.OrdinalIgnoreCase) ? "ASC"
                : string.Equals(request.DocFilter.PageSort.SortDirection, "DESC", StringComparison.OrdinalIgnoreCase) ? "DESC" : "";

            // PageNo is bound as the page minus one, so page 3 at 20 records skips 40 rows and
            // returns rows 41 to 60.
            string orderAndOffSetSQL = " ORDER BY " + sortByColumn + " " + sortDirection +
                                        " OFFSET @PageNo*@NoOfRecords ROWS FETCH NEXT @NoOfRecords ROWS ONLY";

            // COUNT(*) OVER() and SUM(...) OVER() are evaluated before OFFSET/FETCH, so every
            // returned row carries the total count and total final amount of all matches. The
            // count lands in TotalDocAmount.
            string salesOrdersSQL = "SELECT COUNT(*) OVER() AS TotalDocAmount, AcCusSalesOrderMID AS 'DocumentNumber' ,SUM(DocumentFinalAmount) OVER() AS TotalFinalDocAmount, * FROM Acvw_AcCusSalesOrderM " + whereSQL +
                                    orderAndOffSetSQL + ";";

            using (var conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                var queryResult = await conn.QueryAsync<CustomerSalesOrderHeader>(salesOrdersSQL, new
                {
                    DocumentDateFrom = request.DocFilter.DocumentDateFrom,
                    DocumentDateTo = request.DocFilter.DocumentDateTo,
                    TotalPriceMin = request.DocFilter.TotalPriceMin,
                    TotalPriceMax = request.DocFilter.TotalPriceMax,
                    PageNo = request.DocFilter.PageSort.PageNo - 1,
                    NoOfRecords = request.DocFilter.PageSort.PageSize,
                    IsOutstanding = request.DocFilter.IsOutstandingFilter ?? ""
                });

                if (queryResult != null)
                {
                    response.salesOrdersInfo = queryResult.ToList();
                    // Totals are read from the first row, so an empty page gives 0 for both; for
                    // example, page 5 at 20 per page of 45 matches.
                    response.totalCounts.TotalRecords = queryResult.FirstOrDefault()?.TotalDocAmount ?? 0;
                    response.totalCounts.TotalFinalDocAmount = queryResult.FirstOrDefault()?.TotalFinalDocAmount ?? 0;
                }
            }

            return Envelope<GetSalesOrdersResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            return Envelope<GetSalesOrdersResponse>.Result.BadRequest(ex.Message, false);
        }

    }


}
