/*
 * Answers a MediatR query for second-level stock departments. The handler first asks the
 * integration service whether the connection is set up: if it is not, the answer is Ok with an
 * empty list, and a missing current connection gives BadRequest. Otherwise it opens the shared
 * database inside a read-committed transaction scope and runs the listing procedure with the
 * connection's integration ID. It returns the rows stamped with the current UTC time. Query
 * failures are logged and answered as server errors, while failures outside that block return a
 * server error without logging.
 */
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
using System.Data;
using System.Transactions;
using IsolationLevel = System.Transactions.IsolationLevel;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo;

/// <summary>
/// Lists second-level stock departments from the shared multi-tenant database, keyed by the
/// integration connection ID rather than a per-company connection string.
/// </summary>
public class GetGalsaRoStockDepartmentL2ListHandler : IRequestHandler<GetGalsaRoStockDepartmentL2ListQuery, Envelope<GetGalsaRoStockDepartmentL2ListResponse>>
{
    private readonly IWelroNiaService _welroNiaService;
    private readonly ExceptionLogService _exceptionLogService;
    /// <summary>
    /// Configuration is read only for the shared database connection string, since this handler
    /// does not use a per-company connection.
    /// </summary>
    private readonly IConfiguration _configuration;

    public GetGalsaRoStockDepartmentL2ListHandler(IWelroNiaService welroNiaService
    , ExceptionLogService exceptionLogService
    , IConfiguration configuration)
    {
        _welroNiaService = welroNiaService;
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
    }
    public async Task<Envelope<GetGalsaRoStockDepartmentL2ListResponse>> Handle(GetGalsaRoStockDepartmentL2ListQuery request, CancellationToken cancellationToken)
    {
        ObjectHelper _objectHelper = new ObjectHelper();

        try
        {
            // The setup result decides which of three outcomes follows, and it is also echoed in
            // every Ok response.
            CheckWelroNiaSetupResponse checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
            {
                ConnectionID = request.ConnectionID
            });

            if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
            {
                // Without setup the answer is Ok with an empty list. SyncedDate stays at its
                // default value.
                return Envelope<GetGalsaRoStockDepartmentL2ListResponse>.Result.Ok(new GetGalsaRoStockDepartmentL2ListResponse
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    StockDepartmentL2List = new()
                });
            }

            // Setup can be reported while CurrentConnection is null, and this check must come
            // before the procedure parameter dereferences it.
            if(checkWelroNiaSetupResponse.CurrentConnection == null)
            {
                return Envelope<GetGalsaRoStockDepartmentL2ListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), IsShowContactSupport: false);
            }

            // The list is read only on the success path, because any query failure returns from
            // the catch before reaching the response.
            List<GalsaRoStockDepartmentL2> processSList = new List<GalsaRoStockDepartmentL2>();

            // The null-forgiving operator only silences the compiler. A missing setting surfaces
            // when connecting inside the inner try.
            string connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection")!;

            try
            {
                // Required joins an ambient transaction if one exists and otherwise creates one;
                // async flow lets the scope survive the await on the query.
                using var tranScope = new TransactionScope(
                    TransactionScopeOption.Required,
                    new TransactionOptions
                    {
                        IsolationLevel = IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(2)
                    },
                    TransactionScopeAsyncFlowOption.Enabled);

                // The connection is disposed when the block ends, even if the query throws.
                using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                {
                    // Opening inside the scope enlists the connection in the ambient transaction,
                    // since SqlClient enlists by default.
                    sqlConnection.Open();

                    // This runs as a text EXEC, not as CommandType.StoredProcedure. The parameter
                    // is bound by name to @ConnectionID.
                    string sql = "EXEC DYM_GetStockDepartmentL2List @ConnectionID";

                    DynamicParameters parameters = new DynamicParameters();
                    // The procedure receives the connection record's integration ID, not the
                    // ConnectionID sent in the request.
                    parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, dbType: DbType.String);

                    var spResult = await sqlConnection.QueryAsync<GalsaRoStockDepartmentL2>(sql, parameters, commandTimeout: 500);
                    // The identity projection only materialises the rows into a list.
                    processSList = spResult.Select(item =>
                    {
                        return item;
                    }).ToList();

                    sqlConnection.Close();
                    // Complete is reached only after the query returns, so on an exception the
                    // scope is disposed without completing and the transaction rolls back.
                    tranScope.Complete();
                }

            }
            catch (Exception ex)
            {
                // On failure the error is logged and a server error is returned to the caller.
                await _exceptionLogService.LogExceptionError("GetGalsaRoStockDepartmentL2List", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                return Envelope<GetGalsaRoStockDepartmentL2ListResponse>.Result.ServerError(ex.Message, false);
            }

            // SyncedDate is set only here, so it marks when this successful read finished.
            GetGalsaRoStockDepartmentL2ListResponse response = new GetGalsaRoStockDepartmentL2ListResponse
            {
                CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                StockDepartmentL2List = processSList,
                SyncedDate = DateTime.UtcNow
            };

            return Envelope<GetGalsaRoStockDepartmentL2ListResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // This catch covers the setup check and the configuration read, and it returns the
            // message without logging.
            return Envelope<GetGalsaRoStockDepartmentL2ListResponse>.Result.ServerError(ex.Message, false);
        }
    }
}

public class GetGalsaRoStockDepartmentL2ListQuery : IRequest<Envelope<GetGalsaRoStockDepartmentL2ListResponse>>
{
    public string ConnectionID { get; set; }
}

public class GetGalsaRoStockDepartmentL2ListResponse
{
    /// <summary>
    /// Lets the caller see the setup state alongside the list, including on the not-set-up path.
    /// </summary>
    public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
    /// <summary>
    /// Keeps the default DateTime value when the integration is not set up.
    /// </summary>
    public DateTime SyncedDate { get; set; }
    /// <summary>
    /// The initializer keeps the list non-null even when a caller leaves it unset.
    /// </summary>
    public List<GalsaRoStockDepartmentL2> StockDepartmentL2List { get; set; } = new();
}

/// <summary>
/// Dapper fills these by column name, so the procedure's result columns must keep these names.
/// </summary>
public class GalsaRoStockDepartmentL2
{
    public string AcStockDepartmentID { get; set; }
    public string AcStockDepartmentDesc { get; set; }
    public string NodeLevelFullDescription { get; set; }
}

public class GetGalsaRoStockDepartmentL2ListQueryValidator : AbstractValidator<GetGalsaRoStockDepartmentL2ListQuery>
{
    public GetGalsaRoStockDepartmentL2ListQueryValidator()
    {
        // NotEmpty rejects null, empty and whitespace-only IDs, and the message formats the
        // connection ID resource with " ID".
        RuleFor(v => v.ConnectionID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
    }
}
