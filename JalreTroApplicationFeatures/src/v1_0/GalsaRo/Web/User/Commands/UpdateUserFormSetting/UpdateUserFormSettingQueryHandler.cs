/*
 * Writes or clears one row of AcWebUserFormSetting in a tenant's own SQL Server database. It first
 * looks up the tenant configuration through the EF context, matching tenant and configuration IDs
 * as upper-cased strings. It then opens a Dapper connection using that configuration's
 * base64-decoded connection string. An empty FormSetting deletes the row for the user, object and
 * page type; otherwise one SQL batch inserts or updates it, storing the text compressed.
 * GetUserFormSettingQueryHandler reads the same row back with DECOMPRESS. Every outcome, including
 * a failure, is returned as Ok with a localized message in result.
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
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using JalreTro.Domain.Entities;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.User.Commands.UpdateUserFormSetting
{
    public class UpdateUserFormSettingQueryHandler : IRequestHandler<UpdateUserFormSettingQuery, Envelope<UpdateUserFormSettingResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public UpdateUserFormSettingQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<UpdateUserFormSettingResponse>> Handle(UpdateUserFormSettingQuery request, CancellationToken cancellationToken)
        {
            UpdateUserFormSettingResponse response = new UpdateUserFormSettingResponse();
            try
            {
                byte[] reportBytes = [];
                // Both sides are turned into upper-case strings, so IDs match regardless of letter
                // case. When no configuration matches, the result is null, and reading
                // GalsaroConStr below throws; the catch block then reports that as a save error.
                var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);
                
                // This is the Microsoft.IdentityModel.Tokens string extension, which is true for
                // both null and "".
                if (request.FormSetting.IsNullOrEmpty())
                {
                    var deleteSQL = $"DELETE FROM AcWebUserFormSetting WHERE AcUserID = @UserID AND AcObjectID = @ObjectID AND AcPageType = @PageType ";
                    // The stored connection string is base64-encoded, so it must be decoded before
                    // SqlConnection can parse it.
                    using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                    {
                        var queryResult = await conn.ExecuteAsync(deleteSQL, new { UserID = request.UserID, ObjectID = request.ObjectID, PageType = request.PageType });
                        // The affected-row count is not checked, so deleting zero rows still
                        // reports a successful reset.
                        response.result = string.Format(Resource.Item_Reset_Successfully, Resource.General_ListingLayout);
                    }
                }
                else
                {
                    // A single round trip runs an insert when no row exists for the key, and an
                    // update otherwise. COMPRESS gzips the parameter bytes. Dapper sends a .NET
                    // string as nvarchar, so the reader's CAST(DECOMPRESS(...) AS NVARCHAR(MAX))
                    // recovers the same text.
                    var updateInsertSQL = $"IF NOT EXISTS(SELECT 1 FROM AcWebUserFormSetting WHERE AcUserID = @UserID AND AcObjectID = @ObjectID AND AcPageType = @PageType) BEGIN INSERT INTO AcWebUserFormSetting ([AcUserID], [AcObjectID], [AcWebFormSetting], [AcPageType])  VALUES (@UserID, @ObjectID, COMPRESS(@FormSetting), @PageType) END ELSE BEGIN UPDATE AcWebUserFormSetting  SET AcWebFormSetting = COMPRESS(@FormSetting)  WHERE AcUserID = @UserID AND AcObjectID = @ObjectID AND AcPageType = @PageType END";
                    using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                    {
                        var queryResult = await conn.ExecuteAsync(updateInsertSQL, new { UserID = request.UserID, ObjectID = request.ObjectID,FormSetting =request.FormSetting, PageType = request.PageType });
                        response.result = string.Format(Resource.Item_Update_Successfully, Resource.General_ListingLayout);
                    }
                }

                return Envelope<UpdateUserFormSettingResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Failures still return Ok rather than BadRequest, with the exception message
                // folded into result. Callers can tell success from failure only by the message
                // text.
                response.result = string.Format(Resource.Item_ErrorWhileSaving, Resource.General_ListingLayout, ex.Message);
                return Envelope<UpdateUserFormSettingResponse>.Result.Ok(response);
            }
        }
    }
}
