/*
 * Lists all terms from a tenant's own database. The tenant's configuration row is looked up in the
 * application database first, and its stored connection string is decoded to open a direct SQL
 * connection. Dapper runs a plain query there and maps the rows into ID and description pairs.
 */
using System.Text.Json.Serialization;
using MediatR;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using JalreTro.Application.Common.Models;
using Dapper;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetTerms
{
    public class GetTermsQueryHandler : IRequestHandler<GetTermsQuery, Envelope<GetTermsResponse>>
    {
        private readonly IApplicationDbContext _dbContext;
        public GetTermsQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }
        public async Task<Envelope<GetTermsResponse>> Handle(GetTermsQuery request, CancellationToken cancellationToken)
        {
            GetTermsResponse response = new GetTermsResponse();
            // Starting with an empty list means the response carries an empty list, not null, if
            // no rows replace it.
            response.termList = new List<ItemInfo>();

            // Both sides are upper-cased, so the IDs match regardless of letter case: "ab12" in
            // the request matches a stored "AB12".
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

            if (galsaroConfig == null)
            {
                return Envelope<GetTermsResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
            }

            // The column aliases make Dapper fill ItemInfo.ID from AcTermID and
            // ItemInfo.Description from AcTermDesc, by name.
            string sql = "SELECT AcTermID AS ID, AcTermDesc AS Description FROM AcTerm ";

            // The connection string is stored encoded in the configuration row and decoded here.
            // Dapper opens the connection for the query on its own.
            using (Microsoft.Data.SqlClient.SqlConnection conn = new Microsoft.Data.SqlClient.SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                var queryResult = await conn.QueryAsync<ItemInfo>(sql);

                if (queryResult != null)
                {
                    response.termList = queryResult.ToList();
                }
            }

            return Envelope<GetTermsResponse>.Result.Ok(response);
        }
    }
}
