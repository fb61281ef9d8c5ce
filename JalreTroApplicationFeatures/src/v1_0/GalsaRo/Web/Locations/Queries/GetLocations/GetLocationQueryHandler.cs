/*
 * Resolves the tenant's ERP connection the same way as the company-filtered location query. It
 * then lists the locations of every company in that tenant database, with no company filter.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using Dapper;
using Microsoft.Data.SqlClient;
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Locations.Queries.GetLocations
{
    public class GetLocationQueryHandler : IRequestHandler<GetLocationsQuery, Envelope<GetLocationsResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetLocationQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetLocationsResponse>> Handle(GetLocationsQuery request, CancellationToken cancellationToken)
        {
            GetLocationsResponse response = new GetLocationsResponse();
            response.Locations = new List<AcLocation>();

            // Case-insensitive match on both the tenant and the configuration ID. No match means
            // BadRequest.
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

            if (galsaroConfig == null)
            {
                return Envelope<GetLocationsResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
            }

            // Without a WHERE clause, every company's locations come back, ordered by AcLocationID
            // alone. Rows of different companies interleave by ID.
            string sql = "SELECT AcLocationID, AcCompanyID, AcLocationDesc FROM AcLocation ORDER BY AcLocationID";

            // The decoded connection lives only for this query. Dapper opens it when it is closed.
            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                var queryResult = await conn.QueryAsync<AcLocation>(sql);

                // When the table has no rows, the result is an empty list, not null.
                response.Locations = queryResult.ToList();
            }

            return Envelope<GetLocationsResponse>.Result.Ok(response);
        }
    }
}
