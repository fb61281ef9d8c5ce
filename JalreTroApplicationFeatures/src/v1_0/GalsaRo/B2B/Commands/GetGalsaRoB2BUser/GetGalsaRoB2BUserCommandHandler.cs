/*
 * Makes sure a fixed B2B portal user exists in the database named by a tenant's configuration, and
 * returns that user's ID. The configuration is found through EF Core and its stored connection
 * string is decoded; all later work on that database goes through Dapper. If the user already sits
 * in the portal group, its ID comes back at once. Otherwise the group is inserted when missing,
 * and then the user is inserted. A missing configuration or any failed insert ends with
 * BadRequest.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Enums;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Helpers;
using JalreTro.Domain.Entities;
using System.Data;
using System.Transactions;

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Commands.GetGalsaRoB2BUser;

public class GetGalsaRoB2BUserCommandHandler : IRequestHandler<GetGalsaRoB2BUserCommand, Envelope<GetGalsaRoB2BUserResponse>>
{
    private readonly IApplicationDbContext _dbContext;
    private readonly DapperHelper _dapperHelper;

    public GetGalsaRoB2BUserCommandHandler(IApplicationDbContext dbContext, DapperHelper dapperHelper)
    {
        _dbContext = dbContext;
        _dapperHelper = dapperHelper;
    }

    public async Task<Envelope<GetGalsaRoB2BUserResponse>> Handle(GetGalsaRoB2BUserCommand request, CancellationToken cancellationToken)
    {
        var response = new GetGalsaRoB2BUserResponse();

        // Both sides are uppercased, so IDs match regardless of letter case. The request IDs must
        // not be null, because ToUpper is called on them. If several rows match,
        // FirstOrDefaultAsync takes one.
        var galsaroConfig = await _dbContext.AcGalsaroConfigurations
                .Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper()
                   && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

        if (galsaroConfig == null)
        {
            return Envelope<GetGalsaRoB2BUserResponse>.Result.BadRequest("Bad Request", false);
        }

        // ImplicitDistributedTransactions is a process-wide static setting supported only on
        // Windows, hence this guard. The if covers only the next line.
        if (OperatingSystem.IsWindows())
        TransactionManager.ImplicitDistributedTransactions = true;

        // The connection is never opened here: Dapper opens a closed connection for each call and
        // closes it afterwards. The using block disposes it on every return path.
        using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
        {
            // Matches the user only within the portal group. A row with the same user ID in
            // another group is not found, so the code goes on to the insert path.
            string queryResult = await conn.QueryFirstOrDefaultAsync<string>(
                @"SELECT AcUserID FROM AcUser WHERE AcUserID = @UserID AND AcUserGroupID = @UserGroupID ",
                new
                {
                    UserID = "B2BUser",
                    UserGroupID = "B2B Portal"
                });

            if (queryResult != null)
            {
                response.userId = queryResult;
                return Envelope<GetGalsaRoB2BUserResponse>.Result.Ok(response);
            }

            // check for user group is existed or not
            string queryUserGroup = await conn.QueryFirstOrDefaultAsync<string>(
                @"SELECT AcUserGroupID FROM AcUserGroup WHERE AcUserGroupID = @UserGroupID ",
                new
                {
                    UserGroupID = "B2B Portal"
                });

            // A null result means no group row exists. A failed group insert stops the handler
            // before any user insert.
            if (queryUserGroup == null)
            {
                var insert_userGruop = await this.InsertUserGroup(conn);

                if (insert_userGruop == false)
                {
                    return Envelope<GetGalsaRoB2BUserResponse>.Result.BadRequest("Bad Request", false);
                }
            }

            // proceed to create new user
            var insert_user = await this.InsertUser(conn);

            if (insert_user == false)
            {
                return Envelope<GetGalsaRoB2BUserResponse>.Result.BadRequest("Bad Request", false);
            }

            response.userId = "B2BUser";

        }
      
        return Envelope<GetGalsaRoB2BUserResponse>.Result.Ok(response);
    }

    
    private async Task<bool> InsertUserGroup(SqlConnection conn)
    {

        try
        {

            string insertQuery = @"
            INSERT INTO[dbo].[AcUserGroup]
            ([AcUserGroupID]
               , [AcUserGroupDesc]
               , [CreateBy]
               , [CreateDate])
            VALUES
               (@UserGroupID
               , @UserGroupDesc
               , @CreatedBy
               , @CreatedDate) ";

            // CreatedDate is UTC shifted by a fixed 8 hours, not the server's local time; for
            // example, 16:30 UTC is stored as 00:30 the next day.
            await conn.ExecuteAsync(insertQuery,
                new
                {
                    UserGroupID = "B2B Portal",
                    UserGroupDesc = "B2B Portal Users",
                    CreatedBy = "B2BUser",
                    CreatedDate = DateTime.UtcNow.AddHours(8),
                });

            return true;
        }
        catch (Exception ex)
        {
            // Every exception becomes false, so the caller only sees BadRequest and the error
            // itself is dropped.
            return false;
        }

    }

    private async Task<bool> InsertUser(SqlConnection conn)
    {

        try
        {

            string insertQuery = @"
             INSERT INTO [dbo].[AcUser]
               ([AcUserID]
               ,[AcUserName]
               ,[AcUserGroupID]
               ,[PwdLogin]
               ,[CreateBy]
               ,[CreateDate])
             VALUES
                   (@UserID
                   ,@UserDescription
                   ,@UserGroupID
                   ,@Password
                   ,@UserID
                   ,@CreatedDate) ";
           
            // Uses the same fixed UserID and UserGroupID as the lookup in Handle, so the next call
            // finds this row. CreateBy is also filled from @UserID.
            await conn.ExecuteAsync(insertQuery,
                new
                {
                    UserID = "B2BUser",
                    Password = "YOUR_B2B_USER_PASSWORD",
                    UserGroupID = "B2B Portal",
                    UserDescription = "B2B Portal User",
                    CreatedDate = DateTime.UtcNow.AddHours(8),
                });

            return true;
        }
        catch (Exception ex)
        {
            return false;
        }

    }
}
