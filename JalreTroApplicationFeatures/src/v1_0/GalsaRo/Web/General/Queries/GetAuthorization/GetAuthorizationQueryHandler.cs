/*
 * Checks a user's credentials against the tenant's ERP database. After resolving the GalsaRo
 * configuration for the tenant and configuration IDs, it encrypts the supplied Authorization value
 * with TripleDES_EldeNix. It then looks for an AcUser row whose AcUserID and PwdLogin equal the
 * user ID and that encrypted value. The result is true only when such a row exists. An unknown
 * configuration gives BadRequest, while a failed match still returns Ok with result false.
 */
using Dapper;
using MediatR;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using JalreTro.Application.Common.Models;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetAuthorization
{
    public class GetAuthorizationQueryHandler : IRequestHandler<GetAuthorizationQuery, Envelope<GetAuthorizationResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetAuthorizationQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetAuthorizationResponse>> Handle(GetAuthorizationQuery request, CancellationToken cancellationToken)
        {
            var response = new GetAuthorizationResponse();

            // Initialize GalsaRo Connection
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken: cancellationToken);

            // Null here means no configuration row matched both IDs, which are compared
            // upper-cased.
            if (galsaroConfig == null)
            {
                return Envelope<GetAuthorizationResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
            }

            // PwdLogin is compared by plain equality, so a row matches only when its stored value
            // equals this encrypted form of the supplied password.
            string encryptedPassword = EncryptionService.EncryptData(request.Authorization, DataSecurityMethod.TripleDES_EldeNix);

            // Starts false so that every path reaching Ok without a matching row reports failure.
            response.result = false;
            string galsaroConStr;

            galsaroConStr = EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr);

            var sql = "SELECT AcUserID FROM AcUser WHERE AcUserID = @AcUserID AND PwdLogin = @PwdLogin";
            string acUserID = request.UserID;
            string acPassword = encryptedPassword;

            // Get Conneciton string from Database.
            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                // Both values are sent as Dapper parameters; only whether a row comes back
                // matters, not the contents of the mapped UserLogin.
                var queryResult = await conn.QueryFirstOrDefaultAsync<UserLogin>(sql, new { AcUserID = acUserID, PwdLogin = acPassword });

                if (queryResult != null)
                {
                    // Returns true if successfull
                    response.result = true;
                }                
            }
            return Envelope<GetAuthorizationResponse>.Result.Ok(response);
        }
    }
}
