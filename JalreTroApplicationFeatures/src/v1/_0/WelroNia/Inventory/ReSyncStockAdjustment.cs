/*
 * Re-runs the sync of one stock adjustment by calling the WelroNia_ReSyncStockAdjustment stored
 * procedure through Dapper on the shared multi-tenant database. The handler checks setup first,
 * then opens a SqlConnection from configuration and calls the procedure. It returns the single row
 * the procedure yields as the response, auditing only when that row reports success. Failures are
 * written to the exception log. Except for a missing connection, which yields a bad request, they
 * come back as an Ok envelope whose response has IsSuccess false, so callers must check that flag.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using System.Threading;
using MediatR;
using FluentValidation;
using Newtonsoft.Json;
using Dapper;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using AppResources = JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    /// <summary>
    /// Both IDs are plain strings, bound to the procedure as string parameters.
    /// </summary>
    public class ReSyncStockAdjustmentCommand : IRequest<Envelope<CommonResponseWelroNia>> 
    {
        public string ConnectionID { get; set; }
        public string StockAdjustmentMID { get; set; }
    }

    public class ReSyncStockAdjustmentHandler : IRequestHandler<ReSyncStockAdjustmentCommand, Envelope<CommonResponseWelroNia>>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;
        private readonly IAuditService _auditService;
        /// <summary>
        /// Takes the concrete logging service rather than an interface; every catch block below
        /// writes through it.
        /// </summary>
        private readonly ExceptionLogService _exceptionLogService;
        /// <summary>
        /// Used only to read the connection string for the direct SQL call.
        /// </summary>
        private readonly IConfiguration _configuration;

        public ReSyncStockAdjustmentHandler(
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
        /// Uses two layers of handlers: the inner try covers only the procedure call and its
        /// result, and the outer one covers the setup check and opening the connection.
        /// </summary>
        public async Task<Envelope<CommonResponseWelroNia>> Handle(ReSyncStockAdjustmentCommand request, CancellationToken cancellationToken)
        {
            try
            {
                string userId = _httpContextAccessor.GetUserId();

                var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new()
                {
                    ConnectionID = request.ConnectionID
                });
                // As in the delete handler, a missing setup is reported as an Ok envelope with
                // IsSuccess false.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        Response = new ExecResponseWelroNia
                        {
                            DocumentMID = request.StockAdjustmentMID,
                            IsSuccess = false,
                            Message = string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_SysSetup)
                        }
                    });
                }

                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_DBConnection));
                }

                // This bypasses the EF context and reads a named connection string. If the key is
                // absent, the value is null and opening the connection throws into the outer
                // catch.
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                // The using declaration keeps the connection open until Handle returns, including
                // from the catch blocks.
                using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync();

                var parameters = new DynamicParameters();
                // The connection ID comes from the setup check's current connection rather than
                // straight from the request.
                parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                parameters.Add("@SelectedDocumentMID", request.StockAdjustmentMID, DbType.String);

                try
                {
                    // Maps the first returned row onto ExecResponseWelroNia by column name. The
                    // 500-second timeout replaces the default 30 seconds for this call only.
                    var executeResponse = await connection.QueryFirstOrDefaultAsync<ExecResponseWelroNia>(
                        "WelroNia_ReSyncStockAdjustment",
                        parameters,
                        commandType: CommandType.StoredProcedure,
                        commandTimeout: 500
                    );

                    // If the procedure returns no row, executeResponse is null and reading
                    // IsSuccess throws, which the general catch below turns into a failed
                    // response.
                    if (executeResponse.IsSuccess)
                    {
                        // Auditing happens only on success, but a failure row from the procedure
                        // is still returned to the caller unchanged.
                        await _auditService.LogAudit(_dbContext, "GalsaRo AcStockAdjustmentM, AcStockAdjustmentD", "Resynced", request.StockAdjustmentMID, userId, JsonConvert.SerializeObject(request));
                    }

                    var response = new CommonResponseWelroNia
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        Response = executeResponse
                    };
                    return Envelope<CommonResponseWelroNia>.Result.Ok(response);
                }
                catch (SqlException sqlEx)
                {
                    // SqlException is caught before the general Exception so database errors get
                    // their own log title and message prefix.
                    await _exceptionLogService.LogExceptionError("Resync Stock Adjustment - Database Error", "ExecuteStockAdjustmentReSync",
                        JsonConvert.SerializeObject(sqlEx), JsonConvert.SerializeObject(request));

                    return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        Response = new ExecResponseWelroNia
                        {
                            DocumentMID = request.StockAdjustmentMID,
                            IsSuccess = false,
                            Message = "Database operation failed: " + sqlEx.Message
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Catches non-SQL failures from the call or from auditing, including the
                    // null-row case above.
                    await _exceptionLogService.LogExceptionError("Resync Stock Adjustment", "Handle",
                        JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));

                    return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        Response = new ExecResponseWelroNia
                        {
                            DocumentMID = request.StockAdjustmentMID,
                            IsSuccess = false,
                            Message = "An unexpected error occurred: " + ex.Message
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Reached when the setup check, user lookup or connection open throws. The
                // response here omits CheckWelroNiaSetup because that result may not exist yet.
                await _exceptionLogService.LogExceptionError("Resync Stock Adjustment", "Handle",
                    JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));

                return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                {
                    Response = new ExecResponseWelroNia
                    {
                        DocumentMID = request.StockAdjustmentMID,
                        IsSuccess = false,
                        Message = ex.Message
                    }
                });
            }
        }
    }
}
