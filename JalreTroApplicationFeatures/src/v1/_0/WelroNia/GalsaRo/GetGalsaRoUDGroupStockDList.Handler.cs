/*
 * Reads the stock rows of one user-defined stock group for a tenant connection and location. It
 * uses the same setup gate as the quotation queries: Ok with no rows when the tenant is not set
 * up, and BadRequest when there is no current connection. It then runs DYM_GetStockUDGroupDList
 * inside a five-minute read-committed transaction scope on the shared multi-tenant database. The
 * request's GroupNumber is passed to the procedure and also carried into the log name and the
 * response. Database failures are logged and returned as ServerError; other failures return
 * ServerError without a log entry.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo;

public class GetGalsaRoUDGroupDListHandler : IRequestHandler<GetGalsaRoUDGroupDListQuery, Envelope<GetGalsaRoUDGroupDListResponse>>
{
    private readonly IWelroNiaService _welroNiaService;
    private readonly ExceptionLogService _exceptionLogService;
    private readonly IConfiguration _configuration;
    public GetGalsaRoUDGroupDListHandler(IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        _welroNiaService = welroNiaService;
        _exceptionLogService = exceptionLogService;
        _configuration = configuration;
    }
    public async Task<Envelope<GetGalsaRoUDGroupDListResponse>> Handle(GetGalsaRoUDGroupDListQuery request, CancellationToken cancellationToken)
    {
        var objectHelper = new ObjectHelper();

        try
        {
            var checkWelroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(
                new Features.v1_0.Shared.Functions.CheckWelroNiaSetup.CheckWelroNiaSetupCommand()
                {
                    ConnectionID = request.ConnectionID
                }
            );

            if (!checkWelroNiaSetup.IsWelroNiaSetup)
            {
                // GroupNumber is not copied on this path, so the response reports the default 1
                // even for a request with GroupNumber 3.
                return Envelope<GetGalsaRoUDGroupDListResponse>.Result.Ok(new GetGalsaRoUDGroupDListResponse()
                    { CheckWelroNiaSetup = checkWelroNiaSetup, UDGroupStockList = [] }
                );
            }

            if (checkWelroNiaSetup.CurrentConnection == null)
            {
                // BadRequest covers the case where the tenant is set up but no connection record
                // was resolved.
                return Envelope<GetGalsaRoUDGroupDListResponse>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound,
                    AppResources.Resource.WelroNia_DBConnection));
            }

            var processUDGSList = new List<GalsaRoUDGroupStock>();
            var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

            // Failures here are logged, and the caller gets ServerError rather than an empty
            // list.
            try
            {
                // This scope allows five minutes, against two in the quotation queries; it flows
                // across the await and rolls back if Complete is not reached.
                using (var tranScope = new TransactionScope(TransactionScopeOption.Required,
                    new TransactionOptions
                    {
                        IsolationLevel = IsolationLevel.ReadCommitted,
                        Timeout = System.TimeSpan.FromMinutes(5),
                    },
                    TransactionScopeAsyncFlowOption.Enabled))
                {
                    using var sqlConnection = new SqlConnection(connectionString);
                    sqlConnection.Open();

                    var sql = $"EXEC DYM_GetStockUDGroupDList @ConnectionID, @LocationID, @StockUDGroupID, @GroupNumber";

                    var parameters = new DynamicParameters();
                    // The resolved connection ID is sent, not the one in the request.
                    parameters.Add("@ConnectionID", checkWelroNiaSetup.CurrentConnection.AcWelroNiaConnectionID, System.Data.DbType.String, System.Data.ParameterDirection.Input);
                    parameters.Add("@LocationID", request.LocationID, System.Data.DbType.String, System.Data.ParameterDirection.Input);
                    parameters.Add("@StockUDGroupID", request.StockUDGroupID, System.Data.DbType.String, System.Data.ParameterDirection.Input);
                    // This parameter is added without an explicit DbType, so Dapper infers the
                    // type from the int value.
                    parameters.Add("@GroupNumber", request.GroupNumber);

                    // Columns map to GalsaRoUDGroupStock by name; the command timeout is 500
                    // seconds.
                    var spResult = await sqlConnection.QueryAsync<GalsaRoUDGroupStock>(sql, parameters, commandTimeout: 500);

                    // Each row passes through unchanged, keeping the procedure's order.
                    processUDGSList = spResult.Select(item =>
                    {
                        #region "Build Response"
                        return item;
                        #endregion
                    }).ToList();

                    sqlConnection.Close();

                    // Only reached after ToList has read all rows; an exception skips it and the
                    // scope rolls back.
                    tranScope.Complete();
                }
            }
            catch (Exception ex)
            {
                // The logged name embeds the group number; for example, GroupNumber 3 logs as
                // GetGalsaRoUDGroup3DList.
                await _exceptionLogService.LogExceptionError($"GetGalsaRoUDGroup{request.GroupNumber}DList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                return Envelope<GetGalsaRoUDGroupDListResponse>.Result.ServerError(ex.Message);
            }

            // SyncedDate is UTC after the read. GroupNumber echoes the request.
            var response = new GetGalsaRoUDGroupDListResponse() { CheckWelroNiaSetup = checkWelroNiaSetup, UDGroupStockList = processUDGSList, SyncedDate = DateTime.UtcNow, GroupNumber = request.GroupNumber };

            return Envelope<GetGalsaRoUDGroupDListResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // Failures from the setup check or response building land here and are returned
            // without being logged.
            return Envelope<GetGalsaRoUDGroupDListResponse>.Result.ServerError(ex.Message);
        }
    }
}
