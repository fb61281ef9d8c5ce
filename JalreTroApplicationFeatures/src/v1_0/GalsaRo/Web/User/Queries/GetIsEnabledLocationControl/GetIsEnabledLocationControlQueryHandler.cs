/*
 * Decides whether location control should restrict a user, by combining three settings read from
 * the tenant's own SQL Server database. The tenant configuration is found through the EF context
 * by upper-cased tenant and configuration IDs. Its base64-decoded connection string is used for
 * three separate Dapper queries, each opening its own connection. The queries read a stored
 * procedure's verdict for the object and company, the user's access-all-locations flag, and the
 * company's location-control setting. Each is true only when the returned text is exactly "Y", so
 * a missing row, a null or any other value counts as false. The result is true only when both
 * control settings are on and the user lacks access to all locations.
 */
using MediatR;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.User.Queries.GetLocationAccessibleFilter;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Threading;
using Dapper;
using Microsoft.Data.SqlClient;
using JalreTro.Application.Common.Helpers;
using Microsoft.EntityFrameworkCore;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.User.Queries.GetIsEnabledLocationControl
{
    public class GetIsEnabledLocationControlQueryHandler : IRequestHandler<GetIsEnabledLocationControlQuery, Envelope<GetIsEnabledLocationControlResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetIsEnabledLocationControlQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetIsEnabledLocationControlResponse>> Handle(GetIsEnabledLocationControlQuery request, CancellationToken cancellationToken)
        {
            try
            {
                // These three flags start false, so any query that returns no row leaves its flag
                // off.
                bool LocationControlEnabled = false;
                bool EnableAllLocations = false;
                bool CompanyLocationControlEnabled = false;
                GetIsEnabledLocationControlResponse response = new GetIsEnabledLocationControlResponse();
                // If no configuration matches, galsaroConfig is null and the next line throws,
                // which surfaces as BadRequest.
                var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    // This reads only the first column of the first row; the comparison is
                    // case-sensitive, so "y" does not count.
                    var queryResult = await conn.QueryFirstOrDefaultAsync<string>($"EXEC pfGetLocationControl_IsEnabled @AcObjectID, @AcCompanyID", new { AcObjectID= request.ObjectID, AcCompanyID = request.CompanyID});
                    if (queryResult == "Y")
                    {
                        LocationControlEnabled = true;
                    }
                }

                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    // If the user has no AcUserDefaultLocation row, the result is null and the
                    // user is not exempt from location control.
                    var queryResult = await conn.QueryFirstOrDefaultAsync<string>($"SELECT IsEnableAccessAllLocation FROM AcUserDefaultLocation WHERE AcUserID = @UserID", new { UserID = request.UserID });
                    if (queryResult == "Y")
                    {
                        EnableAllLocations = true;
                    }
                }

                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    var queryResult = await conn.QueryFirstOrDefaultAsync<string>($"SELECT EnableLocationControl FROM AcCompanySystemSetting WHERE AcCompanyID = @CompanyID", new { CompanyID = request.CompanyID });
                    if (queryResult == "Y")
                    {
                        CompanyLocationControlEnabled = true;
                    }
                }
                
                // For example, procedure "Y", company "Y" and user flag absent give true. If the
                // user flag is "Y", the result is false even with both controls on, because that
                // user may see all locations.
                if (!EnableAllLocations && LocationControlEnabled && CompanyLocationControlEnabled)
                {
                    response.locationControlEnabled = true;
                }
                else
                {
                    response.locationControlEnabled = false;
                }

                return Envelope<GetIsEnabledLocationControlResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Any failure, including a missing configuration or a SQL error, becomes
                // BadRequest carrying the exception text.
                return Envelope<GetIsEnabledLocationControlResponse>.Result.BadRequest(ex.Message);
            }
        }
    }
}
