/*
 * Lists chart-of-accounts entries as ID and description pairs. The handler finds the tenant's
 * configuration row through EF Core and builds a WHERE clause from whichever AccountFilter fields
 * are non-empty. It then runs the query with Dapper over a SQL Server connection opened from the
 * row's Base64-decoded connection string. Filter values travel as Dapper parameters rather than as
 * text pasted into the SQL. Rows come back ordered by display sequence, node order and account
 * number, and any exception yields BadRequest with its message.
 */
using MediatR;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using Dapper;
using Microsoft.IdentityModel.Tokens;
using JalreTro.Domain.Entities;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetAccountTypes;

// The call
//
// mediator.Send(request)
//
// will reach its request handler Handle method.
//
public class GetAccountTypesQueryHandler : IRequestHandler<GetAccountTypesQuery, Envelope<GetAccountTypesResponse>>
{
    private readonly IApplicationDbContext _dbContext;

    // Constructor to enable Dependency Injection for ApplicationDbContext
    public GetAccountTypesQueryHandler(IApplicationDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    // -----------
    // handler
    // -----------
    public async Task<Envelope<GetAccountTypesResponse>> Handle(GetAccountTypesQuery request, CancellationToken cancellationToken)
    {


        try
        {
            // Starts empty so the first active filter opens with WHERE and each later one is
            // joined with AND; with no active filter the view is read unfiltered.
            string whereSQL = string.Empty;
            GetAccountTypesResponse response = new GetAccountTypesResponse();
            response.accountTypeList = new List<ItemInfo>();

            AcGalsaroConfigurations galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == (request.ERPTenantID.ToUpper()) && dc.ID.ToString().ToUpper() == (request.GalsaroConfigurationsID.ToUpper())).FirstOrDefaultAsync(cancellationToken);

            // A null AccountFilter skips all filtering, and the ?. operator below then turns every
            // parameter into null.
            if (request.AccountFilter != null)
            {
                if (!request.AccountFilter.AcCompanyID.IsNullOrEmpty())
                {
                    if (whereSQL.IsNullOrEmpty())
                    {
                        whereSQL = " WHERE AcCompanyID = @CompanyID ";
                    }
                    else
                    {
                        whereSQL += " AND AcCompanyID = '@CompanyID ";
                    }
                }

                if (!request.AccountFilter.AccountNo.IsNullOrEmpty())
                {
                    if (whereSQL.IsNullOrEmpty())
                    {
                        // Matches the text anywhere in AccountNo because the wildcards are joined
                        // around the parameter in SQL; for AccountNo "12", both "120" and "3123"
                        // qualify.
                        whereSQL = " WHERE AccountNo LIKE '%' + @AccountNo + '%' ";
                    }
                    else
                    {
                        whereSQL += " AND AccountNo LIKE '%' + @AccountNo + '%' ";
                    }
                }

                if (!request.AccountFilter.IsLeafNode.IsNullOrEmpty())
                {
                    if (whereSQL.IsNullOrEmpty())
                    {
                        whereSQL = " WHERE IsLeafNode = @IsLeafNode ";
                    }
                    else
                    {
                        whereSQL += " AND IsLeafNode = @IsLeafNode ";
                    }
                }

                if (!request.AccountFilter.AcAccountSpecialTypeID.IsNullOrEmpty())
                {
                    if (whereSQL.IsNullOrEmpty())
                    {
                        whereSQL = " WHERE AcAccountSpecialTypeID = @AcAccountSpecialTypeID ";
                    }
                    else
                    {
                        whereSQL += " AND AcAccountSpecialTypeID = @AcAccountSpecialTypeID ";
                    }
                }
            }

            // The aliases ID and Description let Dapper map each row onto ItemInfo by name.
            string accountTypeSQL = "SELECT AccountNo AS ID, AccountDesc As" +
                " Description FROM Acvw_popAcAccountChart " + whereSQL + " ORDER BY DisplaySeq, NodeOrderNo, AccountNo;";

            // A missing configuration row leaves galsaroConfig null, so reading GalsaroConStr
            // throws and the catch returns BadRequest.
            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                var queryResult = await conn.QueryAsync<ItemInfo>(accountTypeSQL,
                new
                {
                    CompanyID = request.AccountFilter?.AcCompanyID,
                    AccountNo = request.AccountFilter?.AccountNo,
                    IsLeafNode = request.AccountFilter?.IsLeafNode,
                    AcAccountSpecialTypeID = request.AccountFilter?.AcAccountSpecialTypeID
                });

                if (queryResult != null)
                {
                    // Replaces the empty list set at the start; when no rows match, the response
                    // carries an empty list, not null.
                    response.accountTypeList = queryResult.ToList();
                }
            }

            return Envelope<GetAccountTypesResponse>.Result.Ok(response);
        }


        catch (Exception ex)
        {
            return Envelope<GetAccountTypesResponse>.Result.BadRequest(ex.Message, false);
        }

    }
}
