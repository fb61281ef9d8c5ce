/*
 * Builds the sales dashboard for a tenant's database. The tenant's configuration row supplies an
 * encoded connection string, which is decoded and set on the injected DapperHelper before any
 * query runs. overviewTypeId "Customer Aging" returns only the aging summary, filtered by customer
 * name. Every other overview type fills one flat dashboardList in a fixed order: chart rows from
 * the chosen sales procedure, revenue rows, then the sales, return, order and quotation totals,
 * then the aging summary. Each of these sets a different AcDashboard property, so callers tell
 * them apart by position and by which property is filled. Any exception becomes a generic server
 * error.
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

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Dashboard.Queries.GetDashboard
{
    public class GetDashboardCommandHandler : IRequestHandler<GetDashboardCommand, Envelope<GetDashboardResponse>>
    {
        private readonly IApplicationDbContext _dbContext;
        private readonly DapperHelper _dapperHelper;

        public GetDashboardCommandHandler(IApplicationDbContext dbContext, DapperHelper dapperHelper)
        {
            _dbContext = dbContext;
            _dapperHelper = dapperHelper;
        }

        public async Task<Envelope<GetDashboardResponse>> Handle(GetDashboardCommand request, CancellationToken cancellationToken)
        {
            GetDashboardResponse response = new GetDashboardResponse();
            response.dashboardList = new List<AcDashboard>();

            try
            {
                // Tenant and configuration IDs are compared as upper-cased strings. A missing row
                // makes the next line throw, and the catch turns that into the server error.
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

                // This must come before the first QueryAsync call, because every query below reads
                // this tenant's database.
                _dapperHelper.SetConnectionString(galsaroConStr);

                // This branch runs only the aging summary procedure, with today's date and company
                // HQ. None of the sales queries or date filters apply.
                if (request.overviewTypeId == "Customer Aging")
                {
                    sql = @"EXEC [pfims71840CusAgingSummaryListing] '', 'N', '', 'N', '', 'N', '', 'N', '', 'N', '" + dateToday + @"', 'HQ', 'N', 0, 0, 30, 60, 90, 120, 150, 180, 210, 240, 270, 300, 330, 0, 'N', 'Y' ";

                    //Query
                    var queryAgingResult = await _dapperHelper.QueryAsync<AcDashboard>(sql);
                    List<AcDashboard> totalAging = queryAgingResult.ToList();

                    if (queryAgingResult != null)
                    {
                        if (request.customerFilter != null)
                        {
                            if (request.customerFilter.ID != null)
                            {
                                // Keeps customers whose name contains the filter's ID, ignoring
                                // case. The customer filter is not applied on the other branch.
                                totalAging = totalAging.Where(d => d.AcCustomerName.Contains(request.customerFilter.ID, StringComparison.InvariantCultureIgnoreCase)).ToList();
                            }
                        }

                        response.dashboardList = totalAging;
                    }
                }
                else
                {
                    // A null dateFrom or dateTo is sent as an empty string. These two values go
                    // only to the chart procedure chosen next; the totals below use dateFilter
                    // instead.
                    object salesParams = new { dateFrom = request.dateFrom ?? "", dateTo = request.dateTo ?? "" };

                    // Only these three overview types pick a chart procedure. Any other value
                    // leaves sql empty, so no chart rows are added, but the totals still run.
                    if (request.overviewTypeId == "Yearly Sales")
                    {
                        sql = @"EXEC dbo.pfims50680SalesDashboardBy12Months @dateFrom, @dateTo";
                    }
                    else if (request.overviewTypeId == "Quarterly Sales")
                    {
                        sql = @"EXEC dbo.pfims50680SalesDashboardByYearlyQuarter @dateFrom, @dateTo";
                    }
                    else if (request.overviewTypeId == "Weekly Sales")
                    {
                        sql = @"EXEC dbo.pfims50680SalesDashboardByDayOfWeek @dateFrom, @dateTo";
                    }

                    // When no chart procedure was chosen, dashboardList is still the empty list
                    // created at the start, so the later AddRange calls build on it.
                    if (sql != "")
                    {
                        //Query
                        var queryResult = await _dapperHelper.QueryAsync<AcDashboard>(sql, salesParams);
                        List<AcDashboard> dashboardList = queryResult.ToList();

                        if (queryResult != null)
                        {
                            response.dashboardList = dashboardList;
                        }
                    }

                    //date filter
                    if (request.dateFilter == "YTD")
                    {
                        // YTD runs from 1 January of the current year to today. For a request on
                        // 10 March, that is 1 January to 10 March. dateRangeFilter then reads "
                        // WHERE documentdate  BETWEEN '…' AND '…'".
                        dateRangeFilter += " BETWEEN '" + dateFromThisYear + "' AND '" + dateToday + "'";
                        dateRangeSummary = dateFromThisYear + "' , '" + dateToday + "'";
                    }
                    else if (request.dateFilter == "MTD")
                    {
                        dateRangeFilter += " BETWEEN '" + dateFromThisMonth + "' AND '" + dateToday + "'";
                        dateRangeSummary = dateFromThisMonth + "' , '" + dateToday + "'";
                    }
                    else if (request.dateFilter == "Today")
                    {
                        dateRangeFilter += " = '" + dateToday + "'";
                        dateRangeSummary = dateToday + "' , '" + dateToday + "'";
                    }
                    else if (request.dateFilter == "Yesterday")
                    {
                        dateRangeFilter += " = '" + dateYesterday + "'";
                        dateRangeSummary = dateYesterday + "' , '" + dateYesterday + "'";
                    }
                    else if (request.dateFilter == "Last Month")
                    {
                        // Last Month runs from the 1st of the previous month to the day before the
                        // 1st of this month. In January, that is 1 December to 31 December of the
                        // prior year.
                        dateRangeFilter += " BETWEEN '" + dateFromLastMonth + "' AND '" + dateToLastMonth + "'";
                        dateRangeSummary = dateFromLastMonth + "' , '" + dateToLastMonth + "'";
                    }
                    else
                    {
                        // Any other dateFilter, including null, covers 1 January of last year to
                        // 31 December of this year, which is two full calendar years.
                        dateRangeFilter += " BETWEEN '" + dateFrom + "' AND '" + dateTo + "'";
                        dateRangeSummary = dateFrom + "' , '" + dateTo + "'";
                    }

                    // dateRangeSummary opens with the first date and ends in a closing quote. With
                    // the leading quote added here, the call reads EXEC … 'from' , 'to'.
                    sql = @"EXEC dbo.pfims50680SalesDashboardByDateRangeSummary '" + dateRangeSummary;

                    //Query
                    var querySummaryResult = await _dapperHelper.QueryAsync<AcDashboard>(sql);
                    // Each summary row becomes a new AcDashboard that carries only TotalRevenue,
                    // copied from SalesBeforeGST. Every other column of the procedure's result is
                    // dropped.
                    List<AcDashboard> totalRevenue = querySummaryResult.Select(x => new AcDashboard()
                    {
                        TotalRevenue = x.SalesBeforeGST
                    }).ToList();

                    if (querySummaryResult != null)
                    {
                        response.dashboardList.AddRange(totalRevenue);
                    }

                    // dateRangeFilter starts with " WHERE documentdate", so it can be appended
                    // straight after the table name. The same clause is reused for the next three
                    // totals, and each adds one row.
                    sql = @"SELECT SUM(DocumentFinalAmount) TotalSales from AcCusInvoiceM" + dateRangeFilter;

                    //Query
                    querySummaryResult = await _dapperHelper.QueryAsync<AcDashboard>(sql);
                    List<AcDashboard> totalSales = querySummaryResult.ToList();

                    if (querySummaryResult != null)
                    {
                        response.dashboardList.AddRange(totalSales);
                    }

                    sql = @"SELECT SUM(DocumentFinalAmount) TotalReturn from AcCusCreditNoteM" + dateRangeFilter;

                    //Query
                    querySummaryResult = await _dapperHelper.QueryAsync<AcDashboard>(sql);
                    List<AcDashboard> totalReturn = querySummaryResult.ToList();

                    if (querySummaryResult != null)
                    {
                        response.dashboardList.AddRange(totalReturn);
                    }

                    // Order and quotation totals count header rows, while sales and returns sum
                    // DocumentFinalAmount.
                    sql = @"SELECT COUNT(1) TotalOrder from AcCusSalesOrderM" + dateRangeFilter;

                    //Query
                    querySummaryResult = await _dapperHelper.QueryAsync<AcDashboard>(sql);
                    List<AcDashboard> totalOrder = querySummaryResult.ToList();

                    if (querySummaryResult != null)
                    {
                        response.dashboardList.AddRange(totalOrder);
                    }

                    sql = @"SELECT COUNT(1) TotalQuotation from AcCusQuotationM" + dateRangeFilter;

                    //Query
                    querySummaryResult = await _dapperHelper.QueryAsync<AcDashboard>(sql);
                    List<AcDashboard> totalQuotation = querySummaryResult.ToList();

                    if (querySummaryResult != null)
                    {
                        response.dashboardList.AddRange(totalQuotation);
                    }

                    // The aging summary is appended last and without customer filtering, after all
                    // sales totals.
                    sql = @"EXEC [pfims71840CusAgingSummaryListing] '', 'N', '', 'N', '', 'N', '', 'N', '', 'N', '" + dateToday + @"', 'HQ', 'N', 0, 0, 30, 60, 90, 120, 150, 180, 210, 240, 270, 300, 330, 0, 'N', 'Y' ";

                    //Query
                    var queryAgingResult = await _dapperHelper.QueryAsync<AcDashboard>(sql);
                    List<AcDashboard> totalAging = queryAgingResult.ToList();

                    if (queryAgingResult != null)
                    {
                        response.dashboardList.AddRange(totalAging);
                    }
                }

                // Reaching this point returns Ok even when some queries produced no rows.
                return Envelope<GetDashboardResponse>.Result.Ok(response);
            }
            catch (Exception)
            {
                // Any failure discards partial results and returns this fixed message. Nothing is
                // logged here.
                return Envelope<GetDashboardResponse>.Result.ServerError("Internal Server Error", false);
            }
        }

        /// <summary>
        /// Returns true only for a non-null dictionary with at least one entry.
        /// </summary>
        private static bool CheckValidationErrors(Dictionary<string, string> validationErrors)
        {
            return validationErrors != null && validationErrors.Any();
        }
    } 
}
