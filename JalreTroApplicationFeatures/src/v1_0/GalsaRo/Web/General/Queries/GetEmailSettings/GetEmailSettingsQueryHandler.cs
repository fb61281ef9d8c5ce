/*
 * Lists the active email settings of one company from a tenant's own database. The configuration
 * row matching the request's tenant and configuration IDs is looked up first through the
 * application context. Without a match, a bad-request envelope comes back and no tenant connection
 * is made. With a match, the row's decoded connection string opens the tenant database, Dapper
 * runs a parameterised query there, and the rows return in an Ok envelope.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetEmailSettings
{
    public class GetEmailSettingsQueryHandler : IRequestHandler<GetEmailSettingsQuery, Envelope<GetEmailSettingsResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetEmailSettingsQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// The company is checked only by the SQL filter, so an unknown CompanyID yields an Ok
        /// envelope with an empty list rather than a bad request.
        /// </summary>
        public async Task<Envelope<GetEmailSettingsResponse>> Handle(GetEmailSettingsQuery request, CancellationToken cancellationToken)
        {
            GetEmailSettingsResponse response = new GetEmailSettingsResponse();
            response.emailSettings = new List<ItemInfo>();
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

            if (galsaroConfig == null)
            {
                return Envelope<GetEmailSettingsResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
            }
            // Only accounts flagged 'Y' as active are listed. The flag is bound as a parameter
            // rather than written into the SQL.
            string emailSettingSQL = "SELECT AcCompanyEmailSettingID AS ID, CompanyEmailAddress AS Description FROM Acvw_popAcCompanyEmailSetting WHERE AcCompanyID = @CompanyID AND IsActive = @IsActive;";
            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                // Each entry pairs the setting ID with its mail address as the description.
                var queryResult = await conn.QueryAsync<ItemInfo>(emailSettingSQL, new { CompanyID = request.CompanyID, IsActive = "Y" });
                if (queryResult != null)
                {
                    // ToList copies the rows into the response, replacing the empty list set at
                    // the start.
                    response.emailSettings = queryResult.ToList();
                }
            }
            return Envelope<GetEmailSettingsResponse>.Result.Ok(response);
        }
    }
}
