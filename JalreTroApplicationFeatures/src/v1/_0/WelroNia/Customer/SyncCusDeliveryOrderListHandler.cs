/*
 * Syncs customer delivery orders for one connection. It first asks the WelroNia service whether
 * setup is complete, then runs the WelroNia_SyncCusDeliveryOrderList stored procedure on the
 * shared database, writes an audit entry for each successful row and returns every row. Errors are
 * logged and wrapped in an Ok envelope that holds a single failed entry instead of being thrown.
 * The only non-Ok result is BadRequest, returned when setup passes but no current connection comes
 * back.
 */
using Microsoft.AspNetCore.Http;
using MediatR;
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Application.Common.Services;
using System.Data;
using Envelope = JalreTro.Application.Common.Models.Envelope<JalreTro.Application.Common.Models.SyncResponseWelroNia>;


namespace JalreTro.Application.Features.v1._0.WelroNia.Customer;

public class SyncCusDeliveryOrderListHandler(
    IHttpContextAccessor httpContextAccessor,
    IApplicationDbContext dbContext,
    IWelroNiaService welroNiaService,
    IAuditService auditService,
    ExceptionLogService exceptionLogService,
    IConfiguration configuration)  : IRequestHandler<SyncCusDeliveryOrderListCommand, Envelope>
{
    private readonly IHttpContextAccessor _httpContextAccessor = httpContextAccessor;
    private readonly IApplicationDbContext _dbContext = dbContext;
    private readonly IWelroNiaService _welroNiaService = welroNiaService;
    private readonly IAuditService _auditService = auditService;
    private readonly ExceptionLogService _exceptionLogService = exceptionLogService;
    private readonly IConfiguration _configuration = configuration;

    /// <summary>
    /// The result is one of four things: an Ok result with no rows when setup is incomplete,
    /// BadRequest when there is no current connection, the procedure's rows, or a single synthetic
    /// failure row from one of the catch blocks.
    /// </summary>
    public async Task<Envelope> Handle(SyncCusDeliveryOrderListCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // Read before anything else, so a failure here lands in the outer catch. It is used
            // only for the audit entries of successful rows.
            string userId = _httpContextAccessor.GetUserId();

            // 1. Check WelroNia Setup
            CheckWelroNiaSetupCommand checkWelroNiaSetupCommand = new()
            {
                ConnectionID = request.ConnectionID
            };
            CheckWelroNiaSetupResponse checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(checkWelroNiaSetupCommand);

            // An incomplete setup is not treated as an error: the caller gets Ok with an empty
            // list and reads the setup details from CheckWelroNiaSetup.
            if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
            {
                return Envelope.Result.Ok(new SyncResponseWelroNia
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    SyncGalsaRoResponseList = new()
                });
            }

            // 2. Execute Stored Procedure
            if (checkWelroNiaSetupResponse.CurrentConnection == null)
                return Envelope.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);

            // The procedure always runs against this one configured database. The target
            // connection is passed only through the @ConnectionID parameter.
            string? connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
            // Disposed when Handle exits, including the returns from the inner catch blocks.
            using var connection = new SqlConnection(connectionString);
            // This runs outside the inner try, so a failure to open goes to the outer catch, and
            // that response leaves CheckWelroNiaSetup unset.
            await connection.OpenAsync();

            var parameters = new DynamicParameters();
            // Takes the ID from the setup response's current connection, not from
            // request.ConnectionID.
            parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
            // When no document is selected (null or empty), "" is sent. The generic error
            // responses label this case "All".
            parameters.Add("@SelectedDocumentMID", request.CusDeliveryOrderMID.IsNullOrEmpty() ? "" : request.CusDeliveryOrderMID, DbType.String);

            try
            {
                // Dapper maps each result row to ExecResponseWelroNia by column name. The timeout
                // of 500 is in seconds.
                var spResponse = await connection.QueryAsync<ExecResponseWelroNia>(
                    "WelroNia_SyncCusDeliveryOrderList",
                    parameters,
                    commandType: CommandType.StoredProcedure,
                    commandTimeout: 500);

                // 3. Process and return response
                var executeResultList = spResponse.ToList();
                // Audits are awaited one at a time and only for successful rows; failed rows are
                // still returned. If an audit call throws, the generic catch below replaces the
                // whole list with one failure entry, even though the procedure has already run.
                foreach (var v in executeResultList)
                {
                    if (v.IsSuccess) await _auditService.LogAudit(_dbContext, "GalsaRo AcDeliveryOM, AcDeliveryOD", "Synced", v.DocumentMID, userId, null);
                }

                SyncResponseWelroNia responseData = new()
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    SyncGalsaRoResponseList = executeResultList
                };

                // Successful and failed rows come back together, so the caller has to check
                // IsSuccess on each one.
                return Envelope.Result.Ok(responseData);
            }
            catch (SqlException ex)
            {
                // Both the exception and the request are serialized into the log. The returned
                // entry has an empty DocumentMID, unlike the generic catch below.
                await _exceptionLogService.LogExceptionError("Sync Delivery Order - Database Error", "ExecuteSyncDeliveryOrder", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                return Envelope.Result.Ok(new SyncResponseWelroNia
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    SyncGalsaRoResponseList = new List<ExecResponseWelroNia>
                    {
                        new ExecResponseWelroNia
                        {
                            DocumentMID = "",
                            IsSuccess = false,
                            Message = "Database operation failed: " + ex.Message
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // Catches anything else raised while querying, mapping or auditing.
                // CheckWelroNiaSetup is still included because the setup check succeeded.
                await _exceptionLogService.LogExceptionError("Sync Delivery Order", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                return Envelope.Result.Ok(new SyncResponseWelroNia
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    SyncGalsaRoResponseList = new List<ExecResponseWelroNia>
                    {
                        new ExecResponseWelroNia
                        {
                            // For example, a request without CusDeliveryOrderMID produces an entry
                            // whose DocumentMID is "All".
                            DocumentMID = request.CusDeliveryOrderMID.IsNullOrEmpty() ? "All" : request.CusDeliveryOrderMID,
                            IsSuccess = false,
                            Message = "An unexpected error occurred: " + ex.Message
                        }
                    }
                });
            }
        }
        catch (Exception ex)
        {
            // Failures before or during the setup check end up here, so CheckWelroNiaSetup is left
            // unset in the response.
            await _exceptionLogService.LogExceptionError("Sync Delivery Order", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
            // The message here is the raw exception text with no prefix, unlike the inner
            // handlers.
            return Envelope.Result.Ok(new SyncResponseWelroNia
            {
                SyncGalsaRoResponseList = new List<ExecResponseWelroNia>
                {
                    new ExecResponseWelroNia
                    {
                        DocumentMID = request.CusDeliveryOrderMID.IsNullOrEmpty() ? "All" : request.CusDeliveryOrderMID,
                        IsSuccess = false,
                        Message = ex.Message
                    }
                }
            });
        }
    }
}
