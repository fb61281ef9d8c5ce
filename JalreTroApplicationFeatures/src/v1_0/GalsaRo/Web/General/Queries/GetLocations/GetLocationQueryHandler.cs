/*
 * Finds the tenant's ERP connection record in the shared database and decodes its stored
 * connection string. It then queries that tenant database with Dapper for the locations of one
 * company. Each call opens and disposes its own SqlConnection.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Locations.Queries.GetLocations;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetLocations
{
    public class GetLocationQueryHandler : IRequestHandler<GetLocationsQuery, Envelope<GetLocationsResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetLocationQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// Lists one company's locations from the tenant database, ordered by location ID.
        /// </summary>
        public async Task<Envelope<GetLocationsResponse>> Handle(GetLocationsQuery request, CancellationToken cancellationToken)
        {
            // The list starts empty so Locations is never null in an Ok response.
            GetLocationsResponse response = new GetLocationsResponse();
            response.Locations = new List<AcLocation>();
            // IDs are compared as uppercased strings, so a GUID sent in lower case, such as
            // "ab12…", still matches. Both the tenant and the configuration must match one row.
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

            if (galsaroConfig == null)
            {
                // An unknown tenant, or a configuration of another tenant, ends here before any
                // tenant database is touched.
                return Envelope<GetLocationsResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
            }

            // The stored connection string is Base64-encoded and is decoded before use. Dapper
            // opens the closed connection itself, and the using block closes it.
            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                // CompanyID is sent as a parameter rather than concatenated into the SQL.
                var queryResult = await conn.QueryAsync<AcLocation>("SELECT AcLocationID, AcCompanyID, AcLocationDesc FROM AcLocation WHERE AcCompanyID = @CompanyID ORDER BY AcLocationID", new { CompanyID = request.CompanyID });
                // Dapper returns an empty sequence, not null, when nothing matches, so an unknown
                // company gives an empty list.
                response.Locations = queryResult.ToList();

            }
            return Envelope<GetLocationsResponse>.Result.Ok(response);
        }
    }
}
