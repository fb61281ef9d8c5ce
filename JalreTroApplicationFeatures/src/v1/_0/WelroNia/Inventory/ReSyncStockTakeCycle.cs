/*
 * Resyncs a closed WelroNia stock take cycle by running a stored procedure against the shared
 * tenant database, once the WelroNia setup and the cycle itself have been checked. The handler
 * first asks IWelroNiaService for the setup state, then loads the cycle header through
 * IApplicationDbContext, and only then opens a raw SqlConnection and calls the procedure through
 * Dapper. The procedure's first result row becomes the reply, and a successful reply is audited
 * with the calling user's ID. A missing setup and errors during the call come back as an Ok
 * envelope whose inner response has IsSuccess false, while a missing connection or an unusable
 * cycle comes back as BadRequest.
 */
using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using FluentValidation;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using JalreTro.Domain.Entities.WelroNia;
using MediatR;
using Dapper;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using Microsoft.Extensions.Configuration;
using System.Data;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    /// <summary>
    /// Command class for syncing the stock take cycle list.
    /// </summary>
    public class SyncStockTakeCycleListCommand : IRequest<Envelope<SyncResponseWelroNia>>
    {
        /// <summary>
        /// Gets or sets the Connection ID.
        /// </summary>
        public string? ConnectionID { get; set; }

        /// <summary>
        /// Gets or sets the StockTakeCycle ID.
        /// </summary>
        public string? StockTakeCycleID { get; set; }
    }

    /// <summary>
    /// Handles the resync command; every dependency arrives through the constructor and is held in
    /// a read-only field, so the handler keeps no mutable state between calls.
    /// </summary>
    public class ReSyncStockTakeCycleHandler : IRequestHandler<ReSyncStockTakeCycleCommand, Envelope<CommonResponseWelroNia>>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;
        private readonly IAuditService _auditService;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;

        public ReSyncStockTakeCycleHandler(
            IHttpContextAccessor httpContextAccessor,
            IApplicationDbContext dbContext,
            IWelroNiaService welroNiaService,
            IAuditService auditService,
            ExceptionLogService exceptionLogService,
            IConfiguration configuration)
        {
            _httpContextAccessor = httpContextAccessor;
            _dbContext = dbContext;
            _welroNiaService = welroNiaService;
            _auditService = auditService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }


        /// <summary>
        /// Order matters here: the setup check supplies the connection ID passed to the procedure,
        /// and the header lookup stops any cycle that is missing or still open before the database
        /// call.
        /// </summary>
        public async Task<Envelope<CommonResponseWelroNia>> Handle(ReSyncStockTakeCycleCommand request, CancellationToken cancellationToken)
        {
            // This outer catch covers failures before the procedure call, such as in the setup
            // check or the header lookup; its reply carries no setup details because they may not
            // have been obtained yet.
            try
            {
                // The user ID is read before any work so it is on hand for the audit entry written
                // after a successful resync.
                var userId = _httpContextAccessor.GetUserId();    // Get User ID from token.

                // Check WelroNia Sys. Setup
                var checkSetupCommand = new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID };
                var setupResponse = await _welroNiaService.CheckWelroNiaSetup(checkSetupCommand);

                // A missing setup is not treated as a bad request: the caller gets Ok with the
                // setup details attached and a failed inner response naming the cycle ID.
                if (!setupResponse.IsWelroNiaSetup)
                    return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                    {
                        CheckWelroNiaSetup = setupResponse,
                        Response = new ExecResponseWelroNia
                        {
                            DocumentMID = request.StockTakeCycleID,
                            IsSuccess = false,
                            Message = string.Format(Resource.Item_NotFound, Resource.WelroNia_SysSetup)
                        }
                    });

                // Even when setup exists, the procedure needs the current connection's ID, so a
                // null connection ends the request as BadRequest.
                if (setupResponse.CurrentConnection == null)
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));

                // Find the existing StockTakeCycle header
                var stockTakeCycle = await _dbContext.AcWelroNiaStockTakeCycle
                .Where(stc => stc.AcWelroNiaConnectionID.ToLower() == request.ConnectionID.ToLower()
                    && stc.AcWelroNiaStockTakeCycleID == request.StockTakeCycleID).FirstOrDefaultAsync();

                // The lookup above matches connection IDs ignoring case through ToLower but needs
                // the cycle ID to match exactly; a cycle with IsClosed false is refused, so only
                // closed cycles are resynced.
                if (stockTakeCycle == null)
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_StockTakeCycle));
                else if (stockTakeCycle.IsClosed == false)
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(Resource.WelroNia_NotAbleSyncStockTakeCycleDueToNotClosed);

                // The procedure runs on the connection string named MultiTenantSharedDbConnection
                // rather than through the EF context; the using declaration disposes the
                // connection when Handle returns.
                string connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                using var connection = new SqlConnection(connectionString);

                await connection.OpenAsync();

                var parameters = new DynamicParameters();
                // The procedure receives the connection ID taken from the setup response rather
                // than the raw request value, with the cycle ID passed as the selected document.
                parameters.Add("@ConnectionID", setupResponse.CurrentConnection.AcWelroNiaConnectionID, dbType: DbType.String);
                parameters.Add("@SelectedDocumentMID", request.StockTakeCycleID, dbType: DbType.String);

                try
                {
                    // Only the first row the procedure returns is mapped onto
                    // ExecResponseWelroNia, and commandTimeout is in seconds, so the call may run
                    // for up to 500 seconds. An empty result is replaced by a failed response, so
                    // the code below never sees null.
                    var result = await connection.QueryFirstOrDefaultAsync<ExecResponseWelroNia>(
                        "WelroNia_ReSyncStockTakeCycle", parameters, commandType: CommandType.StoredProcedure, commandTimeout: 500);

                    // Handle the case where no result is returned
                    if (result == null)
                        result = new ExecResponseWelroNia
                        {
                            DocumentMID = request.StockTakeCycleID,
                            IsSuccess = false,
                            Message = "No response received from the stored procedure."
                        };

                    // Log Audit if operation is successful
                    if (result.IsSuccess)
                    {
                        // The audit entry is written only when the procedure reports success,
                        // recording the serialized request against the cycle ID and the user.
                        await _auditService.LogAudit(
                            _dbContext, "GalsaRo AcStockTakeM,D", "Resynced", request.StockTakeCycleID, userId, JsonConvert.SerializeObject(request));
                    }

                    var response = new CommonResponseWelroNia
                    {
                        CheckWelroNiaSetup = setupResponse,
                        Response = result
                    };

                    return Envelope<CommonResponseWelroNia>.Result.Ok(response);
                }
                catch (SqlException sqlExec)
                {
                    // Database errors are logged with the serialized exception and request, then
                    // reported as a failed inner response carrying the SQL message, still wrapped
                    // in Ok.
                    await _exceptionLogService.LogExceptionError("Resync Stock Take Cycle - Database Error", "ExecuteStockTakeCycleReSync",
                    JsonConvert.SerializeObject(sqlExec), JsonConvert.SerializeObject(request));

                    return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                    {
                        CheckWelroNiaSetup = setupResponse,
                        Response = new ExecResponseWelroNia
                        {
                            DocumentMID = request.StockTakeCycleID,
                            IsSuccess = false,
                            Message = $"Database operation failed: {sqlExec.Message}"
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Any other error during the procedure call is logged and returned the same
                    // way, with its message prefixed as an unexpected error.
                    await _exceptionLogService.LogExceptionError("Resync Stock Take Cycle", "Handle",
                    JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));

                    return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                    {
                        CheckWelroNiaSetup = setupResponse,
                        Response = new ExecResponseWelroNia
                        {
                            DocumentMID = request.StockTakeCycleID,
                            IsSuccess = false,
                            Message = $"An unexpected error occurred: {ex.Message}"
                        }
                    });
                }
            }
            catch (Exception e)
            {
                // Log the exception with detailed information
                await _exceptionLogService.LogExceptionError("Resync Stock Take", "Handle",
                    JsonConvert.SerializeObject(e), JsonConvert.SerializeObject(request));

                // Return a failure response with the error message
                return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                {
                    Response = new ExecResponseWelroNia
                    {
                        DocumentMID = request.StockTakeCycleID,
                        IsSuccess = false,
                        Message = e.Message
                    }
                });
            }
        }
    }
}
