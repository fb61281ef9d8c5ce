/*
 * Returns the LocalBalanceAmount of one customer statement document from the tenant's own
 * database. The handler finds the tenant's Galsaro configuration through EF Core and decodes its
 * connection string. A parameterized Dapper query then reads the amount from the first matching
 * row.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetLocalBalance
{
   
    public class GetLocalBalanceQueryHandler : IRequestHandler<GetLocalBalanceQuery, Envelope<GetLocalBalanceResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetLocalBalanceQueryHandler(
           IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetLocalBalanceResponse>> Handle(GetLocalBalanceQuery request, CancellationToken cancellationToken)
        {
            GetLocalBalanceResponse response = new GetLocalBalanceResponse();

            AcGalsaroConfigurations galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper()
            && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

            if (galsaroConfig == null) return Envelope<GetLocalBalanceResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);

            string galsaroConStr = EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr);

            // All three values are passed as Dapper parameters, so none of them is joined into the
            // SQL text.
            string sql = "SELECT LocalBalanceAmount FROM AcCusStatementM WHERE AcCustomerID = @CustomerID AND DocumentType = @DocumentType AND DocumentNo = @DocumentNo";

            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                // Reading the value as decimal? means both a missing row and a NULL column come
                // back as null instead of throwing.
                var queryResult = await conn.QueryFirstOrDefaultAsync<decimal?>(sql, new { CustomerID = request.CustomerID, DocumentType = request.DocumentType, DocumentNo = request.DocumentNo});
                // When the result is null, balanceAmount keeps its default of 0, which is the same
                // value a real zero balance gives.
                if (queryResult.HasValue) response.balanceAmount = queryResult.GetValueOrDefault();
            }

            return Envelope<GetLocalBalanceResponse>.Result.Ok(response);
        }

    }
}
