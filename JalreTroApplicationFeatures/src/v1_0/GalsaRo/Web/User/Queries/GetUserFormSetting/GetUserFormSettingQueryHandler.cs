/*
 * Reads back the layout text saved by UpdateUserFormSettingQueryHandler from the tenant's own SQL
 * Server database. The tenant configuration is found through the EF context by upper-cased tenant
 * and configuration IDs, and its base64-decoded connection string opens a Dapper connection. One
 * query fetches the row for user, object and page type, decompressing the stored bytes back to
 * text. With no saved row, formSetting is null and the caller still receives Ok. Exceptions become
 * BadRequest with the message.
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
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using JalreTro.Domain.Entities;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.User.Queries.GetUserFormSetting
{
    public class GetUserFormSettingQueryHandler : IRequestHandler<GetUserFormSettingQuery, Envelope<GetUserFormSettingResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetUserFormSettingQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetUserFormSettingResponse>> Handle(GetUserFormSettingQuery request, CancellationToken cancellationToken)
        {
            try
            {
                byte[] reportBytes = [];
                GetUserFormSettingResponse response = new GetUserFormSettingResponse();
                var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    // DECOMPRESS reverses the COMPRESS used when saving. Casting to NVARCHAR(MAX)
                    // matches the nvarchar text that Dapper sent, so the saved string comes back
                    // intact.
                    var queryResult = await conn.QueryFirstOrDefaultAsync<string>($"SELECT CAST(DECOMPRESS(AcWebFormSetting) AS NVARCHAR(MAX)) FROM AcWebUserFormSetting WHERE AcUserID = @UserID AND AcObjectID = @ObjectID AND AcPageType = @PageType", new { UserID = request.UserID, ObjectID = request.ObjectID, PageType = request.PageType });
                    response.formSetting = queryResult;
                }
                return Envelope<GetUserFormSettingResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                return Envelope<GetUserFormSettingResponse>.Result.BadRequest(ex.Message);
            }
        }
    }
}
