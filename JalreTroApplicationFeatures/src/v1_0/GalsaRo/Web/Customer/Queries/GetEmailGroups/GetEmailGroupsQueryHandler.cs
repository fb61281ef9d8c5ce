/*
 * Reads ID and description pairs from the Acvw_popAcEmailGroupCusStatementM view in the tenant's
 * own database. The connection string comes from the matching AcGalsaroConfigurations row, found
 * through EF Core. An unmatched ID pair returns BadRequest before any SQL Server connection opens.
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

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetEmailGroups
{
    public class GetEmailGroupsQueryHandler : IRequestHandler<GetEmailGroupsQuery, Envelope<GetEmailGroupsResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetEmailGroupsQueryHandler(
           IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetEmailGroupsResponse>> Handle(GetEmailGroupsQuery request, CancellationToken cancellationToken)
        {
            GetEmailGroupsResponse response = new GetEmailGroupsResponse();
            response.emailGroupList = new List<ItemInfo>();


            // Upper-casing both sides makes the tenant and configuration ID match ignore letter
            // case.
            AcGalsaroConfigurations galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper()
            && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);
            if (galsaroConfig == null) return Envelope<GetEmailGroupsResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
            // Aliasing the columns to ID and Description lets Dapper fill ItemInfo by property
            // name.
            string sql = "SELECT AcEmailGroupCusStatementMID AS ID, AcEmailGroupCusStatementMDesc AS Description FROM Acvw_popAcEmailGroupCusStatementM;";

            // The decoded connection string is used once, and the connection is disposed when the
            // block ends.
            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                var queryResult = await conn.QueryAsync<ItemInfo>(sql);
                // If the view returns no rows, the result is an empty list rather than null.
                if (queryResult != null) response.emailGroupList = queryResult.ToList();
            }

            return Envelope<GetEmailGroupsResponse>.Result.Ok(response);
        }


    }


}
