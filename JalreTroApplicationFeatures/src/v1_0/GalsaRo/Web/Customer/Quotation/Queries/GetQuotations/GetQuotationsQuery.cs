/*
 * Lists a tenant's customer quotations one page at a time. The handler looks up the tenant's
 * configuration record, decodes its stored connection string and builds a WHERE clause from the
 * request's filter conditions, name prefix, outstanding flag, date range and amount range. It then
 * runs one Dapper query against the quotation view with sorting and OFFSET/FETCH paging. Window
 * totals carried on each row are copied into TotalCounts. The handler changes the incoming filter
 * in place, setting a default sort and renaming the DocumentNumber condition, before it uses it.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using JalreTro.Application.Common.Models;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Quotation.Queries.GetQuotations
{
    public class GetQuotationsQuery : IRequest<Envelope<GetQuotationsResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public required string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public required string GalsaroConfigurationsID { get; set; }

        [JsonPropertyName("documentListingFilter")]
        public DocumentItemFilter DocFilter { get; set; } = null!;
    }

    public class GetQuotationsQueryHandler : IRequestHandler<GetQuotationsQuery, Envelope<GetQuotationsResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetQuotationsQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }
        /// <summary>
        /// Conditions are appended in a fixed order, and each step checks whether whereSQL is still
        /// empty to choose between WHERE and AND.
        /// </summary>
        public async Task<Envelope<GetQuotationsResponse>> Handle(GetQuotationsQuery request, CancellationToken cancellationToken)
        {
            string whereSQL = "";
            // The lists and totals are created first, so every return, including the early one,
            // has non-null collections and zero totals.
            var response = new GetQuotationsResponse();
            response.totalCounts = new TotalCounts();
            response.quotationsInfo = new List<CustomerQuotationHeader>();

            //get sqlconstr
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations
                                .Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() &&
                                dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper())
                                .FirstOrDefaultAsync(cancellationToken);
            // IDs are compared as upper-cased strings, so casing in the request does not matter.
            // An unknown tenant or configuration returns an empty successful result rather than an
            // error.
            if (galsaroConfig is null)
            {
                return Envelope<GetQuotationsResponse>.Result.Ok(response);
            }
            // Set default sorting if not provided. For reverse chronology, which is most natural in needs of this problem.
            if (request.DocFilter.PageSort.SortByColumn.IsNullOrEmpty())
            {
                // When no sort column is given, the newest quotations come first. A supplied
                // column keeps whatever direction was sent.
                request.DocFilter.PageSort.SortByColumn = "CreateDate";
                request.DocFilter.PageSort.SortDirection = "DESC";
            }

            // Filtering
            if (request.DocFilter.PageSort.FilterConditions.Count > 0)
            {
                // Clients filter on DocumentNumber, but the view's column is AcCusQuotationMID.
                // Only the first such condition is replaced with a Contains condition using the
                // same value.
                if (request.DocFilter.PageSort.FilterConditions.Where(f => f.Property == "DocumentNumber").Any())
                {
                    // Get The Quotation Number
                    // DocumentNumber property must be replaced with AcCusQuotationMID
                    var SONumber = request.DocFilter.PageSort.FilterConditions.Where(f => f.Property == "DocumentNumber").Select(f => f.Value).FirstOrDefault();
                    request.DocFilter.PageSort.FilterConditions.Remove(
                    request.DocFilter.PageSort.FilterConditions.Where(f => f.Property == "DocumentNumber").FirstOrDefault()!);
                    request.DocFilter.PageSort.FilterConditions.Add(new FilterCondition
                    {
                        Property = "AcCusQuotationMID",
                        Operator = "Contains",
                        Value = SONumber
                    });
                }
                // Later steps append with AND whenever this helper returns non-empty text.
                whereSQL = SQLHelper.BuildSqlWhereClause(request.DocFilter.PageSort.FilterConditions);
            }
            // Search based on AcCustomerName.
            if (!request.DocFilter.AlphabetFilter.IsNullOrEmpty())
            {
                if (whereSQL.IsNullOrEmpty())
                {
                    // This is a prefix match: % is concatenated in SQL, so "Ab" matches names
                    // starting with Ab while the value stays parameterised.
                    whereSQL = " WHERE AcCustomerName LIKE @AlphabetFilter + '%' ";
                }
                else
                {
                    whereSQL = whereSQL + " AND AcCustomerName LIKE @AlphabetFilter + '%' ";
                }

            }

            // Add Is Outstanding Filter
            if (request.DocFilter.IsOutstandingFilter != "A")
            {
                // Any value other than "A" is compared directly with IsOutstanding, and "A" leaves
                // the flag unfiltered.
                if (whereSQL.IsNullOrEmpty())
                {
                    whereSQL = " WHERE IsOutstanding = @IsOutstandingFilter ";
                }
                else
                {
                    whereSQL = whereSQL + " AND IsOutstanding = @IsOutstandingFilter ";
                }
            }

            if (request.DocFilter.DocumentDateFrom != null)
            {
                // Date and amount bounds are each optional and inclusive, so either end can be
                // given alone.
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

            // Construct the ORDER BY, OFFSET and FETCH NEXT clauses.
            var sortColumn = "[" + request.DocFilter.PageSort.SortByColumn.Replace("]", "]]") + "]";
            var sortDirection = string.Equals(request.DocFilter.PageSort.SortDirection?.Trim(), "DESC", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC";
            // The sort column was wrapped in brackets with any ] doubled, and the direction is
            // reduced to DESC or ASC. For example, PageNo 3 with PageSize 20 is sent as 2, so
            // OFFSET 40 FETCH NEXT 20 returns rows 41 to 60.
            var orderAndOffSetSQL = " ORDER BY "+ sortColumn +" "+ sortDirection +" OFFSET @PageNo*@NoOfRecords ROWS FETCH NEXT @NoOfRecords ROWS ONLY";
            
            // Construct the SQL Query.
            // Count for data and Total Final Amount for the given filters (without pagination).
            string quotationsSQL = "SELECT COUNT(*) OVER() AS TotalDocAmount, AcCusQuotationMID AS 'DocumentNumber' " +
                ",SUM(DocumentFinalAmount) OVER() AS TotalFinalDocAmount, * FROM Acvw_AcCusQuotationM " +
                whereSQL + orderAndOffSetSQL + ";";

            // Execute the query with Dapper and map the result to List<CustomerQuotationHeader>
            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                // COUNT(*) OVER() and SUM OVER() are computed before OFFSET/FETCH, so every row
                // repeats the totals for all matching rows. Despite its name, TotalDocAmount holds
                // that row count.
                var queryResult = await conn.QueryAsync<CustomerQuotationHeader>(quotationsSQL, new
                {
                    PageNo = request.DocFilter.PageSort.PageNo - 1, //To make first item count 0
                    NoOfRecords = request.DocFilter.PageSort.PageSize,
                    DocumentDateFrom = request.DocFilter.DocumentDateFrom,
                    DocumentDateTo = request.DocFilter.DocumentDateTo,
                    TotalPriceMin = request.DocFilter.TotalPriceMin,
                    TotalPriceMax = request.DocFilter.TotalPriceMax,
                    AlphabetFilter = request.DocFilter.AlphabetFilter,
                    IsOutstandingFilter = request.DocFilter.IsOutstandingFilter,
                });

                if (queryResult is not null)
                {
                    response.quotationsInfo = queryResult.ToList();

                    // Totals are read from the first row. A page past the end returns no rows, so
                    // both totals become 0 even when matches exist.
                    response.totalCounts.TotalRecords = queryResult.FirstOrDefault()?.TotalDocAmount ?? 0;//Total number of records available for given filters (if any) after pagination, for ease in pagination.

                    response.totalCounts.TotalFinalDocAmount = queryResult.FirstOrDefault()?.TotalFinalDocAmount ?? 0;//Total Final amount, for ease in dispaly(if required) .
                }
            }
            return Envelope<GetQuotationsResponse>.Result.Ok(response);
        }
    }

    public class GetQuotationsResponse
    {
        public List<CustomerQuotationHeader> quotationsInfo { get; set; }
        public TotalCounts totalCounts { get; set; }
    }
}
