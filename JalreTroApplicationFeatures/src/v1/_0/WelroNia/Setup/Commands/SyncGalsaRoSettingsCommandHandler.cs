/*
 * Handles the MediatR sync request in a fixed order: the WelroNia setup check, a connection check,
 * a lookup of the settings row, then one stored-procedure call on a separate SQL connection inside
 * a TransactionScope. Early exits return either an Ok envelope carrying only the setup check or a
 * BadRequest. The procedure call has its own try, so its failure still ends in an Ok envelope
 * whose Response has IsSuccess false and the exception text. Errors in the earlier steps reach the
 * outer catch and become ServerError.
 */
using System.Data;
using System.Transactions;
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1._0.WelroNia.Inventory.Commands;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup.Commands;

/// <summary>
/// Checks the WelroNia setup, loads the connection's settings record and runs the sync procedure.
/// Sync failures are logged and the reply reports IsSuccess false.
/// </summary>
public class SyncGalsaRoSettingsCommandHandler : IRequestHandler<SyncGalsaRoSettingsCommand, Envelope<CommonResponseWelroNia>>
{
    private IApplicationDbContext dbContext { get; }
    private IWelroNiaService welroNiaService { get; }
    private IConfiguration configuration { get; }
    private ExceptionLogService exceptionLogService { get; }

    public SyncGalsaRoSettingsCommandHandler(IApplicationDbContext dbContext, IWelroNiaService welroNiaService,
        IConfiguration configuration, ExceptionLogService exceptionLogService)
    {
        this.dbContext = dbContext;
        this.welroNiaService = welroNiaService;
        this.configuration = configuration;
        this.exceptionLogService = exceptionLogService;
    }

    public async Task<Envelope<CommonResponseWelroNia>> Handle(SyncGalsaRoSettingsCommand request, CancellationToken cancellationToken)
    {
        var objectHelper = new ObjectHelper();
        try
        {
            var _checkWelroNiaSetupResponse = await this.welroNiaService.CheckWelroNiaSetup(new()
            {
                ConnectionID = request.ConnectionID,
            });

            // A missing setup is not treated as an error: the reply is Ok and carries only the
            // check result, with no Response.
            if (!_checkWelroNiaSetupResponse.IsWelroNiaSetup)
            {
                return Envelope<CommonResponseWelroNia>.Result.Ok(new()
                {
                    CheckWelroNiaSetup = _checkWelroNiaSetupResponse
                });
            }

            // The missing-connection check applies only when a connection ID was given; with a
            // null or empty ID the handler goes on to the settings lookup.
            if (!string.IsNullOrEmpty(request.ConnectionID) && _checkWelroNiaSetupResponse.CurrentConnection == null)
            {
                return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));
            }

            // Matches the settings row by connection ID ignoring case, without tracking, since the
            // row is only read for its ID.
            var updateSysSettings = await this.dbContext.AcWelroNiaSysSettings.AsNoTracking().Where(c => c.AcWelroNiaConnectionID.ToLower() == request.ConnectionID.ToLower()).FirstOrDefaultAsync();
            if (updateSysSettings == null)
            {
                return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound,
                    string.Format(Resource.Item_ContainA, Resource.WelroNia_SysSettings, Resource.WelroNia_DBConnection + " " + request.ConnectionID)));
            }

            string successMessage = "Sync GalsaRo Settings Success.\n";
            bool isSuccess = true;

            var connectionString = this.configuration.GetConnectionString("MultiTenantSharedDbConnection");
            try
            {
                // Async flow is enabled because the scope spans an await; the connection opened
                // inside it enlists in the ambient transaction, and leaving the scope without
                // Complete rolls the procedure's work back.
                using var tranScope = new TransactionScope(TransactionScopeOption.Required,
                    new TransactionOptions
                    {
                        IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(5)
                    }, TransactionScopeAsyncFlowOption.Enabled);

                using (var dapperConnection = new SqlConnection(connectionString))
                {
                    dapperConnection.Open();

                    // Parameters bind by name, so their order in the Add calls need not match the
                    // EXEC list.
                    var sql = @"EXEC DYM_SyncSysSettings @WelroNiaSysSettingID, @ConnectionID";

                    var parameters = new DynamicParameters();
                    // When no current connection was resolved, an empty string is passed rather
                    // than null.
                    parameters.Add("@ConnectionID", _checkWelroNiaSetupResponse.CurrentConnection?.AcWelroNiaConnectionID ?? "", DbType.String);
                    parameters.Add("@WelroNiaSysSettingID", updateSysSettings.AcWelroNiaSysSettingID, DbType.String);
                    // commandTimeout is in seconds.
                    await dapperConnection.ExecuteAsync(sql, parameters, commandTimeout: 500);

                    dapperConnection.Close();
                }

                // Complete must come last: an exception before it skips the commit and leaves the
                // scope to roll back on dispose.
                tranScope.Complete();
            }
            catch (Exception ex)
            {
                // The exception is logged here. The reply below sets IsSuccess to false.
                await exceptionLogService.LogExceptionError("SyncGalsaRoSettings", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                isSuccess = false;
                successMessage = "Sync GalsaRo Settings Failed.\n" + ex.Message;
            }

            var response = new CommonResponseWelroNia
            {
                CheckWelroNiaSetup = _checkWelroNiaSetupResponse,
                Response = new ExecResponseWelroNia
                {
                    IsSuccess = isSuccess,
                    Message = successMessage
                }
            };

            return Envelope<CommonResponseWelroNia>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // Reached by failures outside the procedure call, such as the setup check or the
            // settings lookup; only the message is returned.
            return Envelope<CommonResponseWelroNia>.Result.ServerError(ex.Message);
        }
    }
}
