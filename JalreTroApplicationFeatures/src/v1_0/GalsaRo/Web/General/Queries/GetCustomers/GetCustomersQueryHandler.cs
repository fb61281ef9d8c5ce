/*
 * Lists customers from the tenant's ERP database. A GalsaRo configuration row is chosen by tenant
 * ID and configuration ID, and its stored connection string is decoded and used. Every AcCustomer
 * row is read as an ItemInfo, with the customer ID as ID and the customer name as Description. An
 * unmatched ID pair returns BadRequest; otherwise Ok carries the list, which is empty if the table
 * has no rows.
 */
using Dapper;
using MediatR;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetCustomers
{
    public class GetCustomersQueryHandler : IRequestHandler<GetCustomersQuery, Envelope<GetCustomersResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetCustomersQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetCustomersResponse>> Handle(GetCustomersQuery request, CancellationToken cancellationToken)
        {
            var response = new GetCustomersResponse();
            // Initialised up front so that the Ok response never holds a null list.
            response.customerList = new List<ItemInfo>();

            // Initialize GalsaRo Connection
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken: cancellationToken);

            // Both IDs are compared upper-cased, so request case does not matter; null means no
            // configuration row matched.
            if (galsaroConfig == null)
            {
                return Envelope<GetCustomersResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
            }

            // The stored string is decoded before use; Dapper opens the connection for the query,
            // and it is disposed when the block ends.
            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                // Define SQL Query
                var queryCustomer = "SELECT AcCustomerID AS ID, AcCustomerName AS Description FROM AcCustomer ";


                // Fetch Data from List Items to get Items List
                var queryResult = await conn.QueryAsync<ItemInfo>(queryCustomer);

                // The empty list is kept when Dapper yields no sequence.
                if (queryResult != null)
                {
                    response.customerList = queryResult.ToList();
                }
            }

            return Envelope<GetCustomersResponse>.Result.Ok(response);
        }
    }
}
