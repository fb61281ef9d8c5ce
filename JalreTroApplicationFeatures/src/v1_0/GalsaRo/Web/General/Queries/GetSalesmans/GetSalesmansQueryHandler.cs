/*
 * Returns every salesman from a tenant's own database as ID/description pairs. The handler
 * validates the tenant and configuration IDs against the application database context. It then
 * runs one Dapper query through a SqlConnection built from the decoded GalsaroConStr and wraps the
 * list in an Ok envelope.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetSalesmans
{
    public class GetSalesmansQueryHandler : IRequestHandler<GetSalesmansQuery, Envelope<GetSalesmansResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetSalesmansQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetSalesmansResponse>> Handle(GetSalesmansQuery request, CancellationToken cancellationToken)
        {
            GetSalesmansResponse response = new GetSalesmansResponse();
            // Initialised first so an empty result still yields a list, not null.
            response.salesmanList = new List<ItemInfo>();
            // Case-insensitive match on the string forms of TenantID and ID. If nothing matches,
            // the handler stops with BadRequest and never opens the tenant connection.
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

            if (galsaroConfig == null)
            {
                return Envelope<GetSalesmansResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
            }
            // Dapper maps columns to ItemInfo members by name, which is why the view's columns are
            // aliased to ID and Description.
            string salesmanSQL = "SELECT AcSalesmanID AS ID, AcSalesmanName AS Description FROM Acvw_popAcSalesman;";
            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                var queryResult = await conn.QueryAsync<ItemInfo>(salesmanSQL);
                if (queryResult != null)
                {
                    response.salesmanList = queryResult.ToList();
                }
            }
            return Envelope<GetSalesmansResponse>.Result.Ok(response);
        }
    }
}
