/*
 * Returns one page of customer invoices from the tenant's own database, together with the total
 * match count and the total final amount. The handler resolves the tenant configuration, applies a
 * default sort, and rewrites the DocumentNumber filter onto the real key column. It then builds a
 * WHERE clause from the generic filter conditions plus optional date and amount ranges. Next it
 * appends a checked ORDER BY with OFFSET/FETCH paging and runs one Dapper query, reading the
 * totals from the first returned row. DocFilter, its PageSort and FilterConditions must all be
 * non-null, since they are dereferenced without checks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using System.Text.Json.Serialization;

using Dapper;
using Microsoft.Data.SqlClient;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using JalreTro.AppResources;

using System.ComponentModel.DataAnnotations;
using System.ComponentModel.DataAnnotations.Schema;


namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Invoice.Queries.GetInvoices
{
    public class GetInvoicesQuery : IRequest<Envelope<GetInvoicesResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }
        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }
        [JsonPropertyName("documentListingFilter")]
        public DocumentItemFilter DocFilter { get; set; }
    }

    public class GetInvoicesQueryHandler : IRequestHandler<GetInvoicesQuery, Envelope<GetInvoicesResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetInvoicesQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetInvoicesResponse>> Handle(GetInvoicesQuery request, CancellationToken cancellationToken)
        {
            var whereSQL = "";
            var response = new GetInvoicesResponse(); 
            response.totalCounts = new TotalCounts();
            response.invoicesInfo = new List<JalreTro.Application.Common.Helpers.GalsaRo.Web.CustomerInvoiceHeader>(); 

            var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);
            if (galsaroConfig == null) return Envelope<GetInvoicesResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
            // With no sort column supplied, the listing defaults to the newest invoices first,
            // CreateDate DESC.
            if (request.DocFilter.PageSort.SortByColumn.IsNullOrEmpty())
            {
                request.DocFilter.PageSort.SortByColumn = "CreateDate";
                request.DocFilter.PageSort.SortDirection = "DESC";
            }
            if(request.DocFilter.PageSort.FilterConditions.Count > 0)
            {
                // DocumentNumber is only a SELECT alias for AcCusInvoiceMID, and a WHERE clause
                // cannot refer to it. So the first DocumentNumber condition is replaced by a
                // Contains match on the underlying column, keeping its value. Only that first one
                // is removed.
                if (request.DocFilter.PageSort.FilterConditions.Where(f => f.Property == "DocumentNumber").Any())
                {
                    var docNo = request.DocFilter.PageSort.FilterConditions.Where(f => f.Property == "DocumentNumber").Select(f => f.Value).FirstOrDefault();
                    request.DocFilter.PageSort.FilterConditions.Remove(request.DocFilter.PageSort.FilterConditions.Where(f => f.Property == "DocumentNumber").FirstOrDefault());
                    request.DocFilter.PageSort.FilterConditions.Add(new FilterCondition
                    {
                        Property = "AcCusInvoiceMID",
                        Operator = "Contains",
                        Value = docNo
                    });
                }
                // The clause is built only when conditions exist. Otherwise whereSQL stays empty
                // and the filters below open their own WHERE.
                whereSQL = SQLHelper.BuildSqlWhereClause(request.DocFilter.PageSort.FilterConditions);
            }
            // Each range filter opens the clause with WHERE if nothing precedes it, and otherwise
            // joins with AND. For example, supplying only DateTo and TotalPriceMax gives " WHERE
            // DocumentDate <= @DateTo  AND DocumentFinalAmount <= @TotalPriceMax ".
            if (request.DocFilter.DocumentDateFrom != null)
            {
                if (whereSQL.IsNullOrEmpty())
                {
                    whereSQL = " WHERE DocumentDate >= @DateFrom ";
                }
                else
                {
                    whereSQL += " AND DocumentDate >= @DateFrom ";
                }
            }
            if (request.DocFilter.DocumentDateTo != null)
            {
                whereSQL += (whereSQL.IsNullOrEmpty() ? " WHERE" : " AND") + " DocumentDate <= @DateTo ";
            }
            if (request.DocFilter.TotalPriceMin != null)
            {
                whereSQL += (whereSQL.IsNullOrEmpty() ? " WHERE" : " AND") + " DocumentFinalAmount >= @TotalPriceMin ";
            }
            if (request.DocFilter.TotalPriceMax != null)
            {
                whereSQL += (whereSQL.IsNullOrEmpty() ? " WHERE" : " AND") + " DocumentFinalAmount <= @TotalPriceMax ";
            }
            // The sort column is concatenated into the SQL text, so only plain identifiers are
            // accepted. Anything else, such as "Name DESC", falls back to CreateDate.
            var sortColumn = Regex.IsMatch(request.DocFilter.PageSort.SortByColumn, @"^[A-Za-z_][A-Za-z0-9_]*$") ? request.DocFilter.PageSort.SortByColumn : "CreateDate";
            // The direction is DESC only when the trimmed value equals "desc" in any letter case;
            // null or any other value gives ASC.
            var sortDirection = string.Equals(request.DocFilter.PageSort.SortDirection?.Trim(), "DESC", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC";
            // The offset is computed in SQL from the zero-based page. Page 3 of size 20 passes
            // PageNo 2, which skips 40 rows and fetches 20. PageNo must be at least 1, because SQL
            // Server rejects a negative offset.
            var orderAndOffSetSQL = " ORDER BY " + sortColumn + " " + sortDirection  +
                " OFFSET @PageNo*@NoOfRecords ROWS FETCH NEXT @NoOfRecords ROWS ONLY";
    
            // The window functions are evaluated over the whole filtered set before OFFSET/FETCH
            // trims it. Every returned row therefore carries the full match count, as
            // TotalDocAmount, and the sum of DocumentFinalAmount across all pages.
            var invoicesSQL = "SELECT COUNT(*) OVER() AS TotalDocAmount, AcCusInvoiceMID AS 'DocumentNumber' ,SUM(DocumentFinalAmount) OVER() AS TotalFinalDocAmount, * FROM Acvw_AcCusInvoiceM " + whereSQL + orderAndOffSetSQL + ";";

            using (var conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                var param = new {DateFrom = request.DocFilter.DocumentDateFrom, DateTo = request.DocFilter.DocumentDateTo, TotalPriceMin = request.DocFilter.TotalPriceMin, TotalPriceMax = request.DocFilter.TotalPriceMax, PageNo = request.DocFilter.PageSort.PageNo - 1, NoOfRecords = request.DocFilter.PageSort.PageSize };
                var queryResult = await conn.QueryAsync<JalreTro.Application.Common.Helpers.GalsaRo.Web.CustomerInvoiceHeader>(invoicesSQL, param);
                if (queryResult != null)
                {
                    response.invoicesInfo = queryResult.ToList();
                    // The totals are read from the first row of the page. A page past the last
                    // match returns no rows, so both totals report 0 even when matches exist.
                    response.totalCounts.TotalRecords = queryResult.FirstOrDefault()?.TotalDocAmount ?? 0;
                    response.totalCounts.TotalFinalDocAmount = queryResult.FirstOrDefault()?.TotalFinalDocAmount ?? 0; 
                }
            }
            
            return Envelope<GetInvoicesResponse>.Result.Ok(response);
        }
    }

    public class GetInvoicesResponse
    {
        public List<JalreTro.Application.Common.Helpers.GalsaRo.Web.CustomerInvoiceHeader> invoicesInfo { get; set; }
        public TotalCounts totalCounts { get; set; }
    }
}
