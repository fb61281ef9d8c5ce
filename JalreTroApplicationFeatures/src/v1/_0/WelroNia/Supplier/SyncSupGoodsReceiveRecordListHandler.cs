/*
 * Runs one synchronisation pass for supplier goods receive records. It checks the connection's
 * setup, calls a stored procedure on a shared tenant database, and writes an audit entry for each
 * row the procedure reports as successful. A missing setup is reported through the
 * CheckWelroNiaSetup field and not treated as an error. A missing current connection yields a
 * BadRequest. Every failure after that is logged and returned as an Ok envelope holding a single
 * row with IsSuccess set to false.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using Dapper;
using Microsoft.Data.SqlClient;
using System.Data;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
    public class SyncSupGoodsReceiveRecordListHandler : IRequestHandler<SyncSupGoodsReceiveRecordListCommand, Envelope<SyncResponseWelroNia>>
    {
        /// <summary>
        /// All dependencies are injected through the constructor and only read afterwards.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;
        private readonly IAuditService _auditService;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;

        public SyncSupGoodsReceiveRecordListHandler(
            IHttpContextAccessor httpContextAccessor,
            IApplicationDbContext dbContext,
            IWelroNiaService welroNiaService,
            IAuditService auditService,
            ExceptionLogService exceptionLogService,
            IConfiguration configuration
            )
        {
            _httpContextAccessor = httpContextAccessor;
            _dbContext = dbContext;
            _welroNiaService = welroNiaService;
            _auditService = auditService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }
        /// <summary>
        /// Only the missing-connection case returns BadRequest; every other path returns Ok, so
        /// callers must check IsSuccess on each response row to detect failure.
        /// </summary>
        public async Task<Envelope<SyncResponseWelroNia>> Handle(SyncSupGoodsReceiveRecordListCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // Read before any other work because each audit entry written below records this
                // user.
                var userId = _httpContextAccessor.GetUserId();
                var getSetup = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
                {
                    ConnectionID = request.ConnectionID
                });

                // When the setup is not complete, the result is a successful envelope with an
                // empty row list, and the caller reads CheckWelroNiaSetup to learn why nothing
                // ran.
                if (!getSetup.IsWelroNiaSetup)
                {
                    return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia
                    {
                        CheckWelroNiaSetup = getSetup,
                        SyncGalsaRoResponseList = new List<ExecResponseWelroNia>()
                    });
                }

                // The setup can be complete while no current connection is resolved; that case
                // stops here, before any database work.
                if (getSetup.CurrentConnection == null)
                {
                    return Envelope<SyncResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));
                }

                // The stored procedure runs on this configured shared connection, not through
                // _dbContext, which is used only for audit logging.
                var conn = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                SyncResponseWelroNia _returnData;

                using (var connection = new SqlConnection(conn))
                {
                    await connection.OpenAsync();

                    var parameters = new DynamicParameters();
                    parameters.Add("@ConnectionID", getSetup.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                    // A null or empty MID is passed as an empty string rather than as a database
                    // null, so the procedure always receives a string value.
                    parameters.Add("@SelectedDocumentMID", request.SupGoodsReceiveRecordMID.IsNullOrEmpty() ? "" : request.SupGoodsReceiveRecordMID, DbType.String);

                    try
                    {
                        // Dapper's commandTimeout is in seconds, so the procedure may run for up
                        // to 500 seconds before a timeout exception.
                        var syncGalsaRoResult = await connection.QueryAsync<ExecResponseWelroNia>(
                            "WelroNia_SyncSupGoodsReceiveRecordList",
                            parameters,
                            commandTimeout: 500,
                            commandType: CommandType.StoredProcedure
                        );
                        // The rows are materialised once because they are read twice: by the audit
                        // loop and in the response.
                        var syncGalsaRoResultList = syncGalsaRoResult.ToList();

                        foreach (var row in syncGalsaRoResultList)
                        {
                            // Only rows the procedure marks successful are audited, one awaited
                            // call per row. An exception from an audit call reaches the general
                            // catch below, and the procedure's rows are then replaced by a single
                            // failure row.
                            if (row.IsSuccess)
                            {
                                await _auditService.LogAudit(_dbContext, "GalsaRo AcGReveiceR M,D", "Synced", row.DocumentMID, userId, null);
                            }
                        }

                        _returnData = new SyncResponseWelroNia
                        {
                            CheckWelroNiaSetup = getSetup,
                            SyncGalsaRoResponseList = syncGalsaRoResultList
                        };

                        return Envelope<SyncResponseWelroNia>.Result.Ok(_returnData);
                    }
                    catch (SqlException sqlEx)
                    {
                        // Database errors are logged with the serialized exception and request,
                        // then returned as one failure row whose DocumentMID is empty, since the
                        // failing document is unknown.
                        await _exceptionLogService.LogExceptionError("Sync Goods Receive Record - Database Error", "ExecuteSyncGoodsReceiveRecord",
                            JsonConvert.SerializeObject(sqlEx), JsonConvert.SerializeObject(request));
                        return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia
                        {
                            CheckWelroNiaSetup = getSetup,
                            SyncGalsaRoResponseList = new List<ExecResponseWelroNia>
                            {
                                new ExecResponseWelroNia
                                {
                                    DocumentMID = "",
                                    IsSuccess = false,
                                    Message = $"Database operation failed: {sqlEx.Message}"
                                }
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        // Any other exception inside the query block lands here. It reports the
                        // selected MID, or "All" when none was given. For example, a null MID
                        // gives DocumentMID "All".
                        await _exceptionLogService.LogExceptionError("Sync Goods Receieve Record", "Handle",
                            JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                        return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia
                        {
                            CheckWelroNiaSetup = getSetup,
                            SyncGalsaRoResponseList = new List<ExecResponseWelroNia>
                            {
                                new ExecResponseWelroNia
                                {
                                    DocumentMID = request.SupGoodsReceiveRecordMID.IsNullOrEmpty() ? "All" : request.SupGoodsReceiveRecordMID,
                                    IsSuccess = false,
                                    Message = $"An unexpected error occurred: {ex.Message}"
                                }
                            }
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // This catch covers errors from reading the user ID, checking the setup, or
                // opening the connection. CheckWelroNiaSetup is left null here.
                await _exceptionLogService.LogExceptionError("Sync Goods Receive Record", "Handle",
                    JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                // Unlike the inner handlers, the raw exception message is returned here without a
                // prefix.
                return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia
                {
                    SyncGalsaRoResponseList = new List<ExecResponseWelroNia>
                    {
                        new ExecResponseWelroNia
                        {
                            DocumentMID = request.SupGoodsReceiveRecordMID.IsNullOrEmpty() ? "All" : request.SupGoodsReceiveRecordMID,
                            IsSuccess = false,
                            Message = ex.Message
                        }
                    }
                });
            }
        }
    }
}
