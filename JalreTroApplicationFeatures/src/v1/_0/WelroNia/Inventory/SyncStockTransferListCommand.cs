/*
 * Runs a stock transfer sync for one connection. The handler confirms setup through the service,
 * then calls a stored procedure on the shared multi-tenant database. It audits each row that the
 * procedure marks successful and returns all rows. A missing current connection gives BadRequest;
 * every other outcome, including caught exceptions, is returned as Ok, so callers must check
 * IsSuccess on each row.
 */
using Dapper;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using System.Data;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class SyncStockTransferListCommand : IRequest<Envelope<SyncResponseWelroNia>>
    {
        /// <summary>
        /// Required by SyncStockTransferListCommandValidator; the null-forgiving default only
        /// quiets the nullable warning.
        /// </summary>
        public string ConnectionID { get; set; } = null!;
        public string? StockTransferMID { get; set; }
    }

    public class SyncStockTransferListHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService, IAuditService auditService, ExceptionLogService exceptionLogService, IConfiguration configuration) : IRequestHandler<SyncStockTransferListCommand, Envelope<SyncResponseWelroNia>>
    {
        public async Task<Envelope<SyncResponseWelroNia>> Handle(SyncStockTransferListCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var aspUserId = httpContextAccessor.GetUserId();

                var response = await welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand() { ConnectionID = request.ConnectionID });

                // A connection that is not set up returns Ok with the setup result and an empty
                // list, and no database work is done.
                if (!response.IsWelroNiaSetup)
                    return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia() { CheckWelroNiaSetup = response, SyncGalsaRoResponseList = [] });

                if (response.CurrentConnection is null)
                    return Envelope<SyncResponseWelroNia>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_DBConnection));

                // The procedure learns which connection to work on only through the @ConnectionID
                // parameter, not through this connection string.
                var connectionString = configuration.GetConnectionString("MultiTenantSharedDbConnection");

                // Disposed when Handle returns, on success and catch paths alike; if opening
                // fails, the error is outside the inner try and reaches the outer catch.
                using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync();

                var parameters = new DynamicParameters();
                // The ID comes from the setup result's current connection rather than straight
                // from the request.
                parameters.Add("@ConnectionID", response.CurrentConnection!.AcWelroNiaConnectionID, DbType.String);
                // A null or empty MID is sent as an empty string rather than as a database null.
                parameters.Add("@SelectedDocumentMID", request.StockTransferMID.IsNullOrEmpty() ? "" : request.StockTransferMID, DbType.String);

                try
                {
                    // Dapper's commandTimeout is in seconds, so the procedure may run for up to
                    // 500 seconds before failing with a SqlException.
                    var queryResult = await connection.QueryAsync<ExecResponseWelroNia>("WelroNia_SyncStockTransferList", parameters, commandType: CommandType.StoredProcedure, commandTimeout: 500);
                    var resultList = queryResult.ToList();

                    // Only rows with IsSuccess are audited, keyed by their DocumentMID. If
                    // LogAudit throws, the general catch below handles it and replaces the whole
                    // result list with a single failure row.
                    foreach (var temp in resultList)
                        if (temp.IsSuccess)
                            await auditService.LogAudit(dbContext, "GalsaRo AcStockTransferM, AcStockTransferD", "Synced", temp.DocumentMID!, aspUserId);

                    var synced = new SyncResponseWelroNia()
                    {
                        CheckWelroNiaSetup = response,
                        SyncGalsaRoResponseList = resultList
                    };

                    return Envelope<SyncResponseWelroNia>.Result.Ok(synced);
                }
                catch (SqlException ex)
                {
                    // A SQL error yields one failure row with an empty DocumentMID, whatever MID
                    // was requested.
                    await exceptionLogService.LogExceptionError("Sync Stock Transfer - Database Error", "ExecuteSyncStockTransfer", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));

                    return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia()
                    {
                        CheckWelroNiaSetup = response,
                        SyncGalsaRoResponseList = [new() { 
                            DocumentMID = "",
                            IsSuccess = false,
                            Message = $"Database operation failed: {ex.Message}"
                        }]
                    });
                }
                catch (Exception ex)
                {
                    // Any other error names the requested MID in its single failure row, or "All"
                    // when no MID was given.
                    await exceptionLogService.LogExceptionError("Sync Stock Transfer", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));

                    return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia()
                    {
                        CheckWelroNiaSetup = response,
                        SyncGalsaRoResponseList = [new()
                        {
                            DocumentMID = request.StockTransferMID.IsNullOrEmpty() ? "All" : request.StockTransferMID!,
                            IsSuccess = false,
                            Message = $"An unexpected error occurred: {ex.Message}"
                        }]
                    });
                }
            }
            catch (Exception ex)
            {
                // This catch can run before the setup check returns, so CheckWelroNiaSetup is left
                // unset here.
                await exceptionLogService.LogExceptionError("Resync Stock Transfer", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));

                return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia()
                {
                    SyncGalsaRoResponseList = [new()
                    {
                        // Message here is the raw exception text with no prefix, unlike the two
                        // inner catches.
                        DocumentMID = request.StockTransferMID.IsNullOrEmpty() ? "All" : request.StockTransferMID!,
                        IsSuccess = false,
                        Message = ex.Message
                    }]
                });
            }
        }
    }
}
