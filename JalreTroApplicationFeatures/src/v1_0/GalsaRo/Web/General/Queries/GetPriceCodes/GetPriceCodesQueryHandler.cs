/*
 * Lists the distinct customer price codes held in a tenant's own database. The handler first finds
 * the tenant's configuration row through the application database context. It then opens a
 * SqlConnection with the decoded GalsaroConStr, reads the codes with Dapper, and returns them
 * sorted inside an Ok envelope.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetPriceCodes
{
    public class GetPriceCodesQueryHandler : IRequestHandler<GetPriceCodesQuery, Envelope<GetPriceCodesResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetPriceCodesQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetPriceCodesResponse>> Handle(GetPriceCodesQuery request, CancellationToken cancellationToken)
        {
            GetPriceCodesResponse response = new GetPriceCodesResponse();
            // Set up front so that a successful response carries an empty list rather than null
            // when nothing is read.
            response.priceCodeList = new List<string>();
            // Matches the configuration by comparing upper-cased string forms of TenantID and ID
            // with the request values, so identifiers in any letter case match. Finding no row
            // returns BadRequest before any tenant SQL runs.
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

            if (galsaroConfig == null)
            {
                return Envelope<GetPriceCodesResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
            }
            // DISTINCT collapses customers that share a code into one entry. There is no paging,
            // and the connection string alone decides which database is read.
            string priceCodeSQL = "SELECT DISTINCT PriceCode FROM AcCustomer ORDER BY PriceCode ";
            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                var queryResult = await conn.QueryAsync<string>(priceCodeSQL);
                // Only a non-null result replaces the empty default list.
                if (queryResult != null)
                {
                    response.priceCodeList = queryResult.ToList();
                }
            }
            return Envelope<GetPriceCodesResponse>.Result.Ok(response);
        }
    }
}
