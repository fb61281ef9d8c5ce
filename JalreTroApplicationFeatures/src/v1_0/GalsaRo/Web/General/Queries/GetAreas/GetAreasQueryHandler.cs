/*
 * Returns the ERP areas for a tenant. The request's tenant ID and configuration ID pick one
 * GalsaRo configuration row, and that row's stored connection string is used to read every row of
 * Acvw_popAcArea into ItemInfo entries. An unmatched ID pair gives BadRequest; otherwise Ok
 * carries the list, which is empty when the view has no rows.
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

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetAreas
{
    public class GetAreasQueryHandler : IRequestHandler<GetAreasQuery, Envelope<GetAreasResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetAreasQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetAreasResponse>> Handle(GetAreasQuery request, CancellationToken cancellationToken)
        {
            // The list is created before any lookup so that an Ok response never carries a null
            // areaList.
            var response = new GetAreasResponse();
            response.areaList = new List<ItemInfo>();

            // Initialize GalsaRo Connection
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken: cancellationToken);

            // Both IDs are upper-cased on each side before comparing, so letter case in the
            // request does not matter; null means no row matched both.
            if (galsaroConfig == null)
            {
                return Envelope<GetAreasResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
            }

            // GalsaroConStr goes through DecodeFromBase64 before SqlConnection can use it. Dapper
            // opens the closed connection for the query itself, and the using block disposes it;
            // the ID and Description aliases map by name onto ItemInfo.
            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                // Define SQL Query
                var queryCurrency = "SELECT AcAreaID AS ID, AcAreaDesc AS Description FROM Acvw_popAcArea;";


                // Fetch Data from List Items to get Items List
                var queryResult = await conn.QueryAsync<ItemInfo>(queryCurrency);

                // The empty list set earlier is kept unless Dapper returns a sequence.
                if (queryResult != null)
                {
                    response.areaList = queryResult.ToList();
                }
            }

            return Envelope<GetAreasResponse>.Result.Ok(response);
        }
    }
}
