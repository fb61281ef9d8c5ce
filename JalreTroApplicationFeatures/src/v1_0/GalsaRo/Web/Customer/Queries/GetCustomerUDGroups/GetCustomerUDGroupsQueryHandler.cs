/*
 * Looks up the tenant's Galsaro configuration with EF Core, decodes its stored connection string,
 * and reads ID and description pairs from the Acvw_popAcCusUDGroup view with Dapper. An unmatched
 * tenant or configuration ID ends in BadRequest before any external connection is made; otherwise
 * the pairs come back in an Ok envelope.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Linq;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetCustomerUDGroups
{
    public class GetCustomerUDGroupsQueryHandler : IRequestHandler<GetCustomerUDGroupsQuery, Envelope<GetCustomerUDGroupsResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetCustomerUDGroupsQueryHandler(
           IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetCustomerUDGroupsResponse>> Handle(GetCustomerUDGroupsQuery request, CancellationToken cancellationToken)
        {
            GetCustomerUDGroupsResponse response = new GetCustomerUDGroupsResponse();
            // Set in advance so the response carries an empty list, not null, when nothing is
            // read.
            response.cusUDGroupList = new List<ItemInfo>();


            // The match ignores case because both the stored and the requested IDs are upper-cased
            // string forms before they are compared.
            AcGalsaroConfigurations galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper()
            && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

            if (galsaroConfig == null)
            {
                return Envelope<GetCustomerUDGroupsResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
            }
            // The column aliases ID and Description let Dapper map each row onto ItemInfo by
            // property name.
            string sql = "SELECT AcCusUDGroupID AS ID, AcCusUDGroupDesc AS Description FROM Acvw_popAcCusUDGroup;";

            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                var queryResult = await conn.QueryAsync<ItemInfo>(sql);
                // ToList reads all rows into memory before the connection is disposed at the end
                // of the using block.
                if (queryResult != null) response.cusUDGroupList = queryResult.ToList();
            }

            return Envelope<GetCustomerUDGroupsResponse>.Result.Ok(response);
        }

    }
}
