/*
 * Builds a customer aging listing from a per-tenant database. The handler finds the tenant's
 * configuration row through the EF context, decodes its stored connection string, and points the
 * injected DapperHelper at that database. Then, depending on customerFilter.Name, it runs a
 * credit-note query, the aging procedure or both. Each result set is filtered in memory by
 * customer name and document type before it goes into dashboardList. Any exception becomes a
 * generic server error.
 */
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Helpers;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.SqlClient;
using Dapper;
using JalreTro.Application.Common.Helpers.GalsaRo.Web.AcDashboardObjects;
using System.Text.Json;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Dashboard.Queries.GetAgingSummary
{
    /// <summary>
    /// Depends on the connection string being set on _dapperHelper before its first QueryAsync
    /// call, so the order of steps in Handle matters.
    /// </summary>
    public class GetAgingSummaryCommandHandler : IRequestHandler<GetAgingSummaryCommand, Envelope<GetAgingSummaryResponse>>
    {
        private readonly IApplicationDbContext _dbContext;
        private readonly DapperHelper _dapperHelper;

        public GetAgingSummaryCommandHandler(IApplicationDbContext dbContext, DapperHelper dapperHelper)
        {
            _dbContext = dbContext;
            _dapperHelper = dapperHelper;
        }

        public async Task<Envelope<GetAgingSummaryResponse>> Handle(GetAgingSummaryCommand request, CancellationToken cancellationToken)
        {
            GetAgingSummaryResponse response = new GetAgingSummaryResponse();
            response.dashboardList = new List<AcDashboard>();

            try
            {
                // The tenant and configuration IDs are matched case-insensitively by comparing
                // upper-cased string forms. If no row matches, galsaroConfig is null, the next
                // line throws, and the catch returns the server error.
                var galsaroConfig = await _dbContext.AcGalsaroConfigurations
                    .Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.galsaroConfigurationsID.ToUpper())
                    .FirstOrDefaultAsync(cancellationToken);

                string galsaroConStr = EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr);

                string dateFrom = new DateTime(DateTime.Now.AddYears(-1).Year, 1, 1).ToString("yyyy-MM-dd");
                string dateTo = new DateTime(DateTime.Now.Year, 12, 31).ToString("yyyy-MM-dd");
                string dateToday = DateTime.Now.ToString("yyyy-MM-dd");
                string dateYesterday = DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd");

                string dateFromThisYear = new DateTime(DateTime.Now.Year, 1, 1).ToString("yyyy-MM-dd");
                string dateFromThisMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).ToString("yyyy-MM-dd");
                string dateFromLastMonth = new DateTime(DateTime.Now.AddMonths(-1).Year, DateTime.Now.AddMonths(-1).Month, 1).ToString("yyyy-MM-dd");
                string dateToLastMonth = new DateTime(DateTime.Now.Year, DateTime.Now.Month, 1).AddDays(-1).ToString("yyyy-MM-dd");

                string dateRangeFilter = " WHERE documentdate ";
                string dateRangeSummary = "";

                string sql = "";

                // Every QueryAsync below runs against this tenant database, not the application
                // database behind _dbContext.
                _dapperHelper.SetConnectionString(galsaroConStr);

                // Only "Customer Credit Note" and "All" reach the credit-note query. A null filter
                // or any other name skips it and leaves dashboardList as the empty list created
                // above.
                if (request.customerFilter?.Name == "Customer Credit Note" || request.customerFilter?.Name == "All")
                {
                    // Returns one row per credit note for company HQ, with its balance summed per
                    // customer, currency, date, type and document number.
                    sql = @" SELECT c.AcCustomerName, s.AcCurrencyID, AcCompanyID, DocumentDate, DocumentType, DocumentNo AS DocumentNumber,  SUM(AmountBalance) AS BalanceAmount  FROM AcCusStatementD s  INNER JOIN AcCustomer c  on s.AcCustomerID = c.AcCustomerID  WHERE DocumentType IN ('Customer Credit Note')  AND AcCompanyID = 'HQ'  GROUP BY c.AcCustomerName, s.AcCurrencyID, AcCompanyID, DocumentDate, DocumentType, DocumentNo";

                    //Query
                    var queryCnAgingResult = await _dapperHelper.QueryAsync<AcDashboard>(sql);
                    List<AcDashboard> totalCnAging = queryCnAgingResult.ToList();

                    if (queryCnAgingResult != null)
                    {
                        if (request.customerFilter != null)
                        {
                            if (request.customerFilter.ID != null)
                            {
                                // The filter's ID is matched as a case-insensitive substring of
                                // AcCustomerName, so an ID of "lee" keeps a customer named "Kaylee
                                // Ltd".
                                totalCnAging = totalCnAging.Where(d => d.AcCustomerName.Contains(request.customerFilter.ID, StringComparison.InvariantCultureIgnoreCase)).ToList();
                            }

                            if (request.customerFilter.Name != null)
                            {
                                // "All" keeps every document type. Any other name keeps only rows
                                // whose DocumentType equals it exactly.
                                if (request.customerFilter.Name != "All")
                                {
                                    totalCnAging = totalCnAging.Where(d => d.DocumentType == request.customerFilter.Name).ToList();
                                }
                            }
                        }

                        response.dashboardList = totalCnAging;
                    }
                }

                // This is true for a null filter, a null name, "All" and any other type. So "All"
                // returns credit notes and aging rows together, while "Customer Credit Note" stops
                // after the first block.
                if (request.customerFilter?.Name != "Customer Credit Note")
                {
                    // The aging procedure gets today's date and company HQ. The other arguments
                    // are fixed.
                    sql = @"EXEC [pfims71780CusAgingListing] '', 'N', '', 'N', '', 'N', '', 'N', '', 'N', '" + dateToday + @"', 'HQ', 'N', 'N', 'N', 0, 2, 30, 60, 90, 120, 150, 180, 210, 240, 270, 300, 330, 0, 'Y', 'N' ";

                    //Query
                    var queryAgingResult = await _dapperHelper.QueryAsync<AcDashboard>(sql);
                    List<AcDashboard> totalAging = queryAgingResult.ToList();

                    if (queryAgingResult != null)
                    {
                        if (request.customerFilter != null)
                        {
                            if (request.customerFilter.ID != null)
                            {
                                totalAging = totalAging.Where(d => d.AcCustomerName.Contains(request.customerFilter.ID, StringComparison.InvariantCultureIgnoreCase)).ToList();
                            }

                            if (request.customerFilter.Name != null)
                            {
                                if (request.customerFilter.Name != "All")
                                {
                                    totalAging = totalAging.Where(d => d.DocumentType == request.customerFilter.Name).ToList();
                                }
                            }
                        }

                        // AddRange appends to whatever the credit-note block stored, instead of
                        // replacing it.
                        response.dashboardList.AddRange(totalAging);

                        //sort
                        response.dashboardList = response.dashboardList.OrderBy(d => d.AcCustomerName).ThenBy(d=>d.DocumentDate).ThenBy(d=>d.DocumentNumber).ToList();
                    }
                    
                }

                return Envelope<GetAgingSummaryResponse>.Result.Ok(response);
            }
            catch (Exception)
            {
                // Every exception, including a missing configuration or a database failure, gives
                // the same message. The details are not logged here.
                return Envelope<GetAgingSummaryResponse>.Result.ServerError("Internal Server Error", false);
            }
        }

        /// <summary>
        /// Returns true only when the dictionary is non-null and holds at least one entry.
        /// </summary>
        private static bool CheckValidationErrors(Dictionary<string, string> validationErrors)
        {
            return validationErrors != null && validationErrors.Any();
        }
    } 
}
