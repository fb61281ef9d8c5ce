/*
 * Runs a stock take cycle sync for one tenant connection and returns the result of each document
 * to the caller. The handler first asks the setup service whether the connection is configured. It
 * then calls a stored procedure on the shared database through Dapper, writes an audit entry for
 * each successful row, and wraps everything in a success envelope. Failures are turned into a
 * single failed row inside an Ok envelope rather than an error status. A separate validator
 * rejects commands without a ConnectionID.
 */
using Dapper;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using System.Data;
using Microsoft.IdentityModel.Tokens;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class SyncStockTakeCycleListHandler : IRequestHandler<SyncStockTakeCycleListCommand, Envelope<SyncResponseWelroNia>>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;
        private readonly IAuditService _auditService;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;

        public SyncStockTakeCycleListHandler(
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
        /// Two nested try blocks split the failures. The outer one covers the user lookup and the
        /// setup check. The inner one covers the database call and the audit writes. Apart from the
        /// BadRequest branch, every path returns Ok, so callers must inspect IsSuccess on each row.
        /// </summary>
        public async Task<Envelope<SyncResponseWelroNia>> Handle(SyncStockTakeCycleListCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var userId = _httpContextAccessor.GetUserId();

                var checkWelroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand()
                {
                    ConnectionID = request.ConnectionID
                });

                // If the connection is not set up, the result is Ok with an empty list and the
                // setup result, so the caller can see why nothing ran. If it is set up but
                // CurrentConnection is null, the result is BadRequest. This branch also ensures
                // that CurrentConnection is non-null before it is dereferenced below.
                if (!checkWelroNiaSetup.IsWelroNiaSetup || checkWelroNiaSetup.CurrentConnection is null)
                {
                    if (!checkWelroNiaSetup.IsWelroNiaSetup)
                        return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia
                        {
                            CheckWelroNiaSetup = checkWelroNiaSetup,
                            SyncGalsaRoResponseList = new List<ExecResponseWelroNia>()
                        });
                    else
                        return Envelope<SyncResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));
                }

                // The procedure always runs against this one configured database; the tenant is
                // chosen only through the @ConnectionID parameter.
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                // The using declaration disposes the connection when Handle exits, including exits
                // through either catch block below.
                using var connection = new SqlConnection(connectionString);

                try
                {
                    await connection.OpenAsync();

                    var parameters = new DynamicParameters();
                    // The ID sent here comes from the setup result, not directly from
                    // request.ConnectionID.
                    parameters.Add("@ConnectionID", checkWelroNiaSetup.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                    // A null or empty StockTakeCycleID is sent as an empty string. The error paths
                    // below report such a request under the label "All".
                    parameters.Add("@SelectedDocumentMID", request.StockTakeCycleID.IsNullOrEmpty() ? "" : request.StockTakeCycleID, DbType.String);

                    // Dapper's commandTimeout is in seconds, so the procedure may run for up to
                    // 500 seconds. Each returned row maps to one ExecResponseWelroNia, and ToList
                    // materializes them so they can be iterated and returned.
                    var executionResults = (await connection.QueryAsync<ExecResponseWelroNia>(
                        "WelroNia_SyncStockTakeCycleList",
                        parameters,
                        commandType: CommandType.StoredProcedure,
                        commandTimeout: 500
                    )).ToList();


                    // Audits are awaited one at a time, and only rows with IsSuccess set are
                    // logged. If an audit write throws, the generic catch below replaces the whole
                    // result list with one failed row, even though the procedure has already run.
                    foreach (var result in executionResults)
                    {
                        if (result.IsSuccess)
                            await _auditService.LogAudit(_dbContext, "GalsaRo AcStockTakeCycleM, AcStockTakeCycleD", "Synced", result.DocumentMID, userId);
                    }

                    var response = new SyncResponseWelroNia
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetup,
                        SyncGalsaRoResponseList = executionResults
                    };

                    return Envelope<SyncResponseWelroNia>.Result.Ok(response);

                }
                catch (SqlException sqlEx)
                {
                    // This catch must stay before the general Exception catch, because C# rejects
                    // a general catch that precedes a more specific one. Its failure row has an
                    // empty DocumentMID, unlike the "All" or ID label used by the generic catch.
                    await _exceptionLogService.LogExceptionError("Sync Stock Take Cycle Cycle - Database Error", "ExecuteSyncStockTakeCycle",
                        JsonConvert.SerializeObject(sqlEx), JsonConvert.SerializeObject(request)
                    );

                    var executionResult = new List<ExecResponseWelroNia>
                    {
                        new ExecResponseWelroNia
                        {
                            DocumentMID = "",
                            IsSuccess = false,
                            Message = $"Database operation failed: {sqlEx.Message}"
                        }
                    };

                    var response = new SyncResponseWelroNia
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetup,
                        SyncGalsaRoResponseList = executionResult
                    };

                    return Envelope<SyncResponseWelroNia>.Result.Ok(response);
                }

                catch (Exception ex)
                {
                    // Catches non-SQL failures from opening, querying or auditing. It reports them
                    // with the requested cycle ID, or "All" when none was given.
                    await _exceptionLogService.LogExceptionError("Sync Stock Take Cycle Cycle", "Handle",
                        JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request)
                    );

                    var executionResult = new List<ExecResponseWelroNia>
                    {
                        new ExecResponseWelroNia
                        {
                            DocumentMID = request.StockTakeCycleID.IsNullOrEmpty() ? "All" : request.StockTakeCycleID,
                            IsSuccess = false,
                            Message = $"An unexpected error occurred: {ex.Message}"
                        }
                    };

                    var response = new SyncResponseWelroNia
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetup,
                        SyncGalsaRoResponseList = executionResult
                    };

                    return Envelope<SyncResponseWelroNia>.Result.Ok(response);
                }
            }
            catch (Exception ex)
            {
                // This is reached when the user lookup or the setup check fails. The response
                // carries no CheckWelroNiaSetup because it may never have been obtained.
                await _exceptionLogService.LogExceptionError("Resync Stock Take Cycle Cycle", "Handle",
                    JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request)
                );

                var response = new SyncResponseWelroNia
                {
                    SyncGalsaRoResponseList = new List<ExecResponseWelroNia>
                        {
                            new ExecResponseWelroNia
                            {
                                DocumentMID = request.StockTakeCycleID.IsNullOrEmpty() ? "All" : request.StockTakeCycleID,
                                IsSuccess = false,
                                Message = ex.Message
                            }
                        }
                };

                return Envelope<SyncResponseWelroNia>.Result.Ok(response);
            }
        }

    }

    /// <summary>
    /// Validates the incoming command, checking only that ConnectionID is present. The message is
    /// built by formatting one resource string into another.
    /// </summary>
    public class SyncStockTakeCycleListCommandValidator : AbstractValidator<SyncStockTakeCycleListCommand>
    {
        public SyncStockTakeCycleListCommandValidator()
        {
            // NotEmpty fails on null, on empty strings and on the type's default value, so a
            // missing connection is rejected before the setup check is ever called.
            RuleFor(v => v.ConnectionID).NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID," ID")));
        }
    }
}
