/*
 * Builds and runs a paged customer search against a tenant's own SQL Server database. The handler
 * reads the tenant's Galsaro configuration through EF Core, decodes its connection string, and
 * cleans up the requested sort column and direction. SQLHelper turns the filter conditions into a
 * WHERE clause, and the final SELECT goes through Dapper with paging parameters. Any exception
 * inside the handler becomes a BadRequest carrying the exception message.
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
using JalreTro.Domain.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetCustomers
{
  
    public class GetCustomersQueryHandler : IRequestHandler<GetCustomersQuery, Envelope<GetCustomersResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetCustomersQueryHandler(
           IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetCustomersResponse>> Handle(GetCustomersQuery request, CancellationToken cancellationToken)
        {
            try
            {
                string whereSQL = "";
                GetCustomersResponse response = new GetCustomersResponse();
               
                response.customerList = new List<CustomerItem>();

                AcGalsaroConfigurations galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper()
                && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

                string galsaroConStr = EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr);

                // The column name is joined into the SQL text, so only identifiers that start with
                // a letter or underscore and continue with letters, digits or underscores are
                // kept. For example, "AcCustomerName" passes, while "Acc Name", "1st" or an empty
                // value fall back to AcCustomerName.
                if (request.CustomerFilter.PageSort.SortByColumn.IsNullOrEmpty() || !Regex.IsMatch(request.CustomerFilter.PageSort.SortByColumn, "^[A-Za-z_][A-Za-z0-9_]*$")) request.CustomerFilter.PageSort.SortByColumn = "AcCustomerName";

                // Only a value equal to DESC after trimming, ignoring case, gives DESC; null,
                // empty or any other value gives ASC. So " desc " sorts descending.
                string sortDirection = string.Equals(Convert.ToString(request.CustomerFilter.PageSort.SortDirection)?.Trim(), "DESC", StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC";

                if (request.CustomerFilter.PageSort.FilterConditions.Count>0)
                {
                    whereSQL = SQLHelper.BuildSqlWhereClause(request.CustomerFilter.PageSort.FilterConditions);
                }
                
                // PageNo is 1-based in the request and is reduced by one below. Page 3 with size
                // 20 therefore sends @PageNo 2, skips 40 rows, and fetches the next 20.
                string orderAndOffSetSQL =" ORDER BY " + request.CustomerFilter.PageSort.SortByColumn + " " + sortDirection + " OFFSET @PageNo*@NoOfRecords ROWS FETCH NEXT @NoOfRecords ROWS ONLY";

                // COUNT(*) OVER() is evaluated before OFFSET and FETCH, so each returned row
                // carries the total number of matching customers, not the page size.
                string customersSQL = "SELECT COUNT(*) OVER() AS TotalCustomerRecords,  * FROM AcCustomer " + whereSQL + orderAndOffSetSQL +";";


                using (SqlConnection conn = new SqlConnection(galsaroConStr))
                {
                    var queryResult = await conn.QueryAsync<CustomerItem>(customersSQL, new { PriceCode = request.CustomerFilter.PriceCode, BalanceMin = request.CustomerFilter.BalanceMin, BalanceMax = request.CustomerFilter.BalanceMax, PageNo = (request.CustomerFilter.PageSort.PageNo - 1), NoOfRecords = request.CustomerFilter.PageSort.PageSize });
                    // totalRecords is taken from the first row. A page past the end returns no
                    // rows, so it reports 0.
                    if (queryResult != null) { response.customerList = queryResult.ToList(); response.totalRecords = queryResult.FirstOrDefault()?.TotalCustomerRecords ?? 0; }
                }

                return Envelope<GetCustomersResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                return Envelope<GetCustomersResponse>.Result.BadRequest(ex.Message, false);
            }
        }


        private static bool CheckValidationErrors(Dictionary<string, string> validationErrors)
        {
            return validationErrors != null && validationErrors.Any();
        }
    }
}
