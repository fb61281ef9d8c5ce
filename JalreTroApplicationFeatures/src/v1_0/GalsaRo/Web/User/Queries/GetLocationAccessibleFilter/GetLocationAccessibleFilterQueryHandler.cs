/*
 * Fetches a user's location-accessible report filter from the tenant's own SQL Server database.
 * The tenant configuration is looked up through the EF context by upper-cased tenant and
 * configuration IDs. Its base64-decoded connection string opens a Dapper connection that runs
 * pfGetUserLocationAccessibleReportFilter with the user and company. The first column of the first
 * returned row becomes the filter text unchanged. When the procedure returns no row, filter stays
 * null, and the caller receives Ok with an empty filter. Any exception, including a missing
 * configuration, becomes BadRequest with the exception message.
 */
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.User.Queries.GetLocationAccessibleFilter
{
    public class GetLocationAccessibleFilterQueryHandler : IRequestHandler<GetLocationAccessibleFilterQuery, Envelope<GetLocationAccessibleFilterResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetLocationAccessibleFilterQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetLocationAccessibleFilterResponse>> Handle(GetLocationAccessibleFilterQuery request, CancellationToken cancellationToken)
        {
            try
            {
                string dataSourceConditionSQL = string.Empty;
                string ReportObjectID = string.Empty;
             
                GetLocationAccessibleFilterResponse response = new GetLocationAccessibleFilterResponse();
                var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    // QueryFirstOrDefaultAsync gives null when the procedure returns no rows, so
                    // the null check below keeps filter unset in that case.
                    var queryResult = await conn.QueryFirstOrDefaultAsync<string>($"EXEC pfGetUserLocationAccessibleReportFilter @AcUserID, @AcCompanyID", new { AcUserID = request.UserID, AcCompanyID = request.CompanyID });
                    if (queryResult != null)
                    {
                        
                         response.filter = queryResult;
                        
                    }
                }
                
                return Envelope<GetLocationAccessibleFilterResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                return Envelope<GetLocationAccessibleFilterResponse>.Result.BadRequest(ex.Message);
            }
        }
    }
}
