/*
 * Answers a MediatR query for one stock item's details by stock ID and unit of measure. After the
 * same setup check used for the cost lookup, it reads the connection string named
 * MultiTenantSharedDbConnection from configuration. It then runs a stored procedure with Dapper
 * inside a ReadCommitted TransactionScope and maps the first row to GalsaRoStockD. The response
 * returns the setup result, the details, a found flag and the UTC time of the read.
 */
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;

using Dapper;
using FluentValidation;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;

using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using System.Transactions;
using IsolationLevel = System.Transactions.IsolationLevel;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo;

/// <summary>
/// Fetches one stock item's details by stock ID and unit of measure from the shared multi-tenant
/// database. A not-found lookup is answered Ok, with IsStockFound false; a failed lookup is
/// answered with a server error.
/// </summary>
public class GetGalsaRoStockDetailsHandler : IRequestHandler<GetGalsaRoStockDetailsQuery, Envelope<GetGalsaRoStockDetailsResponse>>
{
    private readonly IWelroNiaService _welroNiaService;
    private readonly ExceptionLogService _exceptionLogService;
    /// <summary>
    /// Used only to read the shared database connection string inside Handle.
    /// </summary>
    private readonly IConfiguration _configuration;

    public GetGalsaRoStockDetailsHandler(IWelroNiaService welroNiaService
    , ExceptionLogService exceptionLogService
    , IConfiguration configuration
    )
    {
        _welroNiaService = welroNiaService;
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
    }
    public async Task<Envelope<GetGalsaRoStockDetailsResponse>> Handle(GetGalsaRoStockDetailsQuery request, CancellationToken cancellationToken)
    {
        ObjectHelper _objectHelper = new ObjectHelper();

        try
        {
            CheckWelroNiaSetupResponse checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
            {
                ConnectionID = request.ConnectionID
            });

            if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
            {
                // The setup response is returned even on this early path, so the caller can see
                // why no stock was looked up.
                return Envelope<GetGalsaRoStockDetailsResponse>.Result.Ok(new GetGalsaRoStockDetailsResponse
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    IsStockFound = false,
                });
            }

            if (checkWelroNiaSetupResponse.CurrentConnection == null)
            {
                return Envelope<GetGalsaRoStockDetailsResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), IsShowContactSupport: false);
            }

            // Starts as an empty object, so StockDetails is never null in the response even when
            // no row is found.
            GalsaRoStockD stockDetails = new GalsaRoStockD();
            bool isStockFound = false;

            // Unlike the cost lookup, this connection string comes from application configuration
            // rather than from a per-company configuration row.
            string connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection")!;

            try
            {
                // Allows the transaction one minute; the query below sets no command timeout of
                // its own.
                using var tranScope = new TransactionScope(
                    TransactionScopeOption.Required,
                    new TransactionOptions
                    {
                        IsolationLevel = IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(1)
                    },
                    TransactionScopeAsyncFlowOption.Enabled);

                using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                {
                    sqlConnection.Open();

                    // A text EXEC call passes the three parameters by position, so their order
                    // here must match the procedure's own parameter order.
                    string sql = "EXEC DYM_GetStockDetailsByCompany @ConnectionID, @AcStockID, @AcStockUOMID";

                    DynamicParameters parameters = new DynamicParameters();
                    // The procedure receives the connection's AcWelroNiaConnectionID, not the
                    // ConnectionID from the request.
                    parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, dbType: DbType.String);
                    parameters.Add("@AcStockID", request.AcStockID, dbType: DbType.String);
                    parameters.Add("@AcStockUOMID", request.AcStockUOMID, dbType: DbType.String);

                    // Dapper maps the first row's columns by name onto
                    // CommonStockDetailsResponseGalsaro and yields null when the procedure returns
                    // no rows.
                    var galsaroStockDetails = await sqlConnection.QueryFirstOrDefaultAsync<CommonStockDetailsResponseGalsaro>(sql, parameters);

                    if (galsaroStockDetails != null)
                    {
                        stockDetails = GalsaRoStockD.MapFromEntity(galsaroStockDetails);
                        isStockFound = true;
                        // A missing ISBN is returned as an empty string, so callers always receive
                        // a string in this field.
                        stockDetails.StockISBN = stockDetails.StockISBN ?? "";
                    }

                    sqlConnection.Close();
                    // If an exception skips this line, disposing the scope rolls the transaction
                    // back.
                    tranScope.Complete();
                }

            }
            catch (Exception ex)
            {
                // The log entry names the operation GetGalsaRoStockDetailsByCompany and includes
                // the serialized exception and request.
                await _exceptionLogService.LogExceptionError("GetGalsaRoStockDetailsByCompany", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                return Envelope<GetGalsaRoStockDetailsResponse>.Result.ServerError(ex.Message, false);
            }

            GetGalsaRoStockDetailsResponse response = new GetGalsaRoStockDetailsResponse
            {
                CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                StockDetails = stockDetails,
                IsStockFound = isStockFound,
                SyncedDate = DateTime.UtcNow
            };


            return Envelope<GetGalsaRoStockDetailsResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // Exceptions outside the inner try, such as from the setup check, are returned here
            // without being logged.
            return Envelope<GetGalsaRoStockDetailsResponse>.Result.ServerError(ex.Message, false);
        }
    }
}

/// <summary>
/// LocationID is carried on the query, but Handle does not send it to the procedure.
/// </summary>
public class GetGalsaRoStockDetailsQuery : IRequest<Envelope<GetGalsaRoStockDetailsResponse>>
{
    public string ConnectionID { get; set; }
    public string LocationID { get; set; }
    public string AcStockID { get; set; }
    public string AcStockUOMID { get; set; }
}
