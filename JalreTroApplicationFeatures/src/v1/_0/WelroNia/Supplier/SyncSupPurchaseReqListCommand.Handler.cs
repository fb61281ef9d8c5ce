/*
 * Syncs supplier purchase requisitions for one connection by checking the connection's setup,
 * running a stored procedure on a shared database named in configuration, and writing an audit
 * entry for each row the procedure reports as successful. The setup result and the procedure's
 * rows go back together in the response. Failures are logged and turned into an Ok response
 * holding a single failed row rather than thrown. The validator only requires a ConnectionID.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using Dapper;
using System.Data;
using FluentValidation;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
    /// <summary>
    /// MediatR dispatches SyncSupPurchaseReqListCommand here; the handler keeps no state between
    /// calls beyond its injected services.
    /// </summary>
    public class SyncSupPurchaseReqListHandler : IRequestHandler<SyncSupPurchaseReqListCommand, Envelope<SyncResponseWelroNia>>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;
        private readonly IAuditService _auditService;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;

        public SyncSupPurchaseReqListHandler(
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

        public async Task<Envelope<SyncResponseWelroNia>> Handle(SyncSupPurchaseReqListCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // Read before the setup check because the audit entries written later need the
                // user id.
                var userId = _httpContextAccessor.GetUserId();

                // 1. Check WelroNia Settings
                var checkWelroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });

                // When setup is incomplete the handler returns early with an empty list and does
                // not touch the shared database, so callers can read the reason from
                // CheckWelroNiaSetup.
                if (!checkWelroNiaSetup.IsWelroNiaSetup)
                {
                    return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetup,
                        SyncGalsaRoResponseList = []
                    });
                }

                // 2. Validate connection exists
                if (checkWelroNiaSetup.CurrentConnection == null)
                {
                    // This is the only path that returns a non-Ok envelope; setup passed but no
                    // connection record came back.
                    return Envelope<SyncResponseWelroNia>.Result.BadRequest(
                        string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }

                // 3. Get SMA Shared Connection & Execute Procedure via Dapper
                var smaConnectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                // The connection is disposed when Handle returns, after the response object has
                // been built. OpenAsync runs outside the inner try, so a SqlException while
                // opening reaches the outer catch instead of the SqlException handler.
                using var smaConnection = new SqlConnection(smaConnectionString);
                await smaConnection.OpenAsync();
                
                var parameters = new DynamicParameters();
                // The procedure receives the connection ID from the setup result, not the ID on
                // the request.
                parameters.Add("@ConnectionID", checkWelroNiaSetup.CurrentConnection.AcWelroNiaConnectionID, dbType: DbType.String);
                // A null or empty MID is sent as an empty string rather than a database null; the
                // general error path labels this case "All".
                parameters.Add("@SelectedDocumentMID", request.SupPurchaseReqMID.IsNullOrEmpty() ? "" : request.SupPurchaseReqMID, dbType: DbType.String);

                try
                {
                    // Dapper maps result columns to ExecResponseWelroNia by name. commandTimeout
                    // is in seconds, so the procedure may run for up to 500 seconds.
                    var results = await smaConnection.QueryAsync<ExecResponseWelroNia>(
                        "WelroNia_SyncSupPurchaseReqList",
                        parameters,
                        commandTimeout: 500,
                        commandType: CommandType.StoredProcedure);

                    // Materialised once so the audit loop and the response use the same rows.
                    var galsaRoResponseList = results.ToList();

                    // Log successful executions
                    foreach (var result in galsaRoResponseList)
                    {
                        // Only successful rows are audited, one awaited call at a time. If an
                        // audit call throws, the general catch below replaces the whole result,
                        // even though earlier audits were already written.
                        if (result.IsSuccess)
                        {
                            await _auditService.LogAudit(
                                _dbContext,
                                "GalsaRo AcPurReqM, AcPurReqD",
                                "Synced",
                                result.DocumentMID,
                                userId);
                        }
                    }

                    return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetup,
                        SyncGalsaRoResponseList = galsaRoResponseList
                    });
                }
                catch (SqlException sqlEx)
                {
                    // Both the exception and the request are serialised to JSON for the log entry.
                    await _exceptionLogService.LogExceptionError(
                        "Sync Purchase Req - Database Error",
                        "ExecuteSyncPurchaseReq",
                        JsonConvert.SerializeObject(sqlEx),
                        JsonConvert.SerializeObject(request)
                    );

                    // A database failure still returns Ok; the caller must inspect IsSuccess on
                    // the single row to see the failure.
                    return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetup,
                        SyncGalsaRoResponseList = new List<ExecResponseWelroNia>
                        {
                            new ExecResponseWelroNia
                            {
                                // DocumentMID is left empty here, unlike the general error path,
                                // which echoes the requested MID or "All".
                                DocumentMID = "",
                                IsSuccess = false,
                                Message = $"Database operation failed: {sqlEx.Message}"
                            }
                        }
                    });
                }
                catch (Exception ex)
                {
                    await _exceptionLogService.LogExceptionError(
                        "Sync Purchase Req",
                        "Handle",
                        JsonConvert.SerializeObject(ex),
                        JsonConvert.SerializeObject(request)
                    );

                    // Catches any non-SQL failure from the query, the list conversion or the audit
                    // loop.
                    return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetup,
                        SyncGalsaRoResponseList = new List<ExecResponseWelroNia>
                        {
                            new ExecResponseWelroNia
                            {
                                // For example, a request with no MID yields DocumentMID "All",
                                // while MID "PR-1" yields "PR-1".
                                DocumentMID = request.SupPurchaseReqMID.IsNullOrEmpty() ? "All" : request.SupPurchaseReqMID,
                                IsSuccess = false,
                                Message = $"An unexpected error occurred: {ex.Message}"
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Reached by failures before the inner try, such as reading the user id, the setup
                // check, or opening the connection.
                await _exceptionLogService.LogExceptionError(
                    "Sync Purchase Req",
                    "Handle",
                    JsonConvert.SerializeObject(ex),
                    JsonConvert.SerializeObject(request)
                );

                // CheckWelroNiaSetup is not set here, because the failure may have happened before
                // the setup result existed.
                return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia
                {
                    SyncGalsaRoResponseList = new List<ExecResponseWelroNia>
                    {
                        new ExecResponseWelroNia
                        {
                            DocumentMID = request.SupPurchaseReqMID.IsNullOrEmpty() ? "All" : request.SupPurchaseReqMID,
                            IsSuccess = false,
                            Message = ex.Message
                        }
                    }
                });
            }
        }
    }

    public class SyncSupPurchaseReqListCommandValidator : AbstractValidator<SyncSupPurchaseReqListCommand>
    {
        public SyncSupPurchaseReqListCommandValidator()
        {
            // CascadeMode.Stop stops after the first failing check for ConnectionID. The message
            // nests two resource formats, so the field label shown is the configuration ID
            // resource filled with " ID".
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));
        }
    }
}
