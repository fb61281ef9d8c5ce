/*
 * Syncs stock transit documents for one connection by running a stored procedure on a shared
 * multi-tenant SQL database, and returns the per-document results. The handler first asks the
 * setup service about the connection. If setup is missing it returns Ok with an empty list, and if
 * there is no current connection it returns BadRequest. Otherwise it calls the procedure with the
 * connection ID and an optional document ID, writes an audit entry for each successful row, and
 * returns the rows. Errors are logged and wrapped in an Ok envelope holding one failed entry, so
 * callers must check IsSuccess rather than the envelope status.
 */
using System.Data;
using Dapper;
using FluentValidation;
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
using JalreTro.AppResources;
using JalreTro.Domain;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class SyncStockTransitListHandler : IRequestHandler<SyncStockTransitListCommand, Envelope<SyncResponseWelroNia>>
    {
        #region Properties Injection
        /// <summary>
        /// Supplies the current user, whose ID goes into each audit entry.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Not queried here; it is only handed to the audit service so that service can write the
        /// audit record.
        /// </summary>
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;
        private readonly IAuditService _auditService;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;
        #endregion

        #region Constructor
        public SyncStockTransitListHandler(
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
        #endregion

        #region HandleLogic
        public async Task<Envelope<SyncResponseWelroNia>> Handle(SyncStockTransitListCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // The user ID is read before the setup check, so a failure here also lands in the
                // outer catch with CheckWelroNiaSetup left null.
                var userID = _httpContextAccessor.GetUserId();
                #region Prepare Data
                // Bereiten Sie die erforderlichen Token und Verbindungsinformationen vor
                var checkWelroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
                {
                    ConnectionID = request.ConnectionID
                });
                #endregion

                // Bei fehlendem WelroNiaSetup SetupID erfaolgt nur Response
                if (!checkWelroNiaSetup.IsWelroNiaSetup)
                {
                    // An unconfigured connection counts as a successful call: the setup result is
                    // echoed back with no rows, and the database is not touched.
                    return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetup,
                        SyncGalsaRoResponseList = new List<ExecResponseWelroNia>()
                    });
                }

                // Bei fehlendem WelroNia MultiTenant Verbindung erfolgt nur der Response
                if (checkWelroNiaSetup.CurrentConnection == null)
                {
                    // This is the only branch that returns a non-Ok envelope. Every exception path
                    // below still reports Ok.
                    return Envelope<SyncResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));
                }

                // Bei WelroNia MultiTenant Verbindung erfolgt im Datenbank-Stored-Procedure Ausführung

                var multiTenantConnectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                // The using block disposes the connection on every exit, including returns from
                // inside the inner catch blocks.
                using (var multiTenantConnection = new SqlConnection(multiTenantConnectionString))
                {
                    // Opening happens outside the inner try, so a connection failure goes to the
                    // outer catch and reports a null CheckWelroNiaSetup even though the setup
                    // check succeeded.
                    await multiTenantConnection.OpenAsync();

                    var dynaParams = new DynamicParameters();
                    // The procedure receives the tenant connection's own ID from the setup result,
                    // not the ConnectionID sent in the request.
                    dynaParams.Add("@ConnectionID", checkWelroNiaSetup.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                    // A null or empty StockTransitMID is sent as an empty string. The error paths
                    // label that case "All".
                    dynaParams.Add("@SelectedDocumentMID", request.StockTransitMID.IsNullOrEmpty() ? "" : request.StockTransitMID, DbType.String);

                    try
                    {
                        // Dapper treats commandTimeout as seconds, so the procedure may run for up
                        // to 500 seconds before a timeout exception reaches the catches below.
                        var execResult = await multiTenantConnection.QueryAsync<ExecResponseWelroNia>(
                            "WelroNia_SyncStockTransitList",
                            dynaParams,
                            commandTimeout: 500,
                            commandType: CommandType.StoredProcedure);

                        // Materialising the rows once lets the audit loop and the response share
                        // the same list without enumerating the query result twice.
                        var execResultList = execResult.ToList();

                        // Process audit logging for each result
                        foreach (var resultItem in execResultList)
                        {
                            // Failed rows get no audit entry but are still returned to the caller
                            // in the response list.
                            if (resultItem.IsSuccess)
                            {
                                // An exception from the audit call is caught by the general catch
                                // below. The rows already returned by the procedure are then
                                // replaced by a single failure entry.
                                await _auditService.LogAudit(_dbContext, "GalsaRo AcStockTransitM, AcStockTransitD", "Synced", resultItem.DocumentMID, userID,recordSnapshot: null);
                            }
                        }

                        var syncResponse = new SyncResponseWelroNia
                        {
                            CheckWelroNiaSetup = checkWelroNiaSetup,
                            SyncGalsaRoResponseList = execResultList
                        };
                        return Envelope<SyncResponseWelroNia>.Result.Ok(syncResponse);
                    }
                    catch (SqlException sqlEx)
                    {
                        // This catch must stay above the general Exception catch. Because
                        // SqlException derives from Exception, the broader catch would otherwise
                        // take it first.
                        await _exceptionLogService.LogExceptionError("Sync Stock Transit - Database Error", "ExecuteSyncStockTransit", JsonConvert.SerializeObject(sqlEx), JsonConvert.SerializeObject(request));

                        // Return a response indicating the database error
                        return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia
                        {
                            CheckWelroNiaSetup = checkWelroNiaSetup,
                            SyncGalsaRoResponseList = new List<ExecResponseWelroNia>
                            {
                                new ExecResponseWelroNia
                                {
                                    // Unlike the other error entries, this one leaves DocumentMID
                                    // empty instead of using the request's document ID or "All".
                                    DocumentMID = "",
                                    IsSuccess = false,
                                    Message = $"Database operation failed: {sqlEx.Message}"
                                }
                            },
                        });
                    }
                    catch (Exception ex)
                    {
                        await _exceptionLogService.LogExceptionError("Sync Stock Transit", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));

                        // Return a response indicating the error
                        return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia
                        {
                            CheckWelroNiaSetup = checkWelroNiaSetup,
                            SyncGalsaRoResponseList = new List<ExecResponseWelroNia>
                            {
                                new ExecResponseWelroNia
                                {
                                    // For example, a request with StockTransitMID "M-1" reports
                                    // "M-1", while a null or empty one reports "All".
                                    DocumentMID = request.StockTransitMID.IsNullOrEmpty() ? "All" : request.StockTransitMID,
                                    IsSuccess = false,
                                    Message = $"An unexpected error occurred: {ex.Message}"
                                }
                            },
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // This path can be reached before the setup check returns, so CheckWelroNiaSetup
                // is left null. Callers must not rely on it being set.
                await _exceptionLogService.LogExceptionError("Resync Stock Transit", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));

                // Return a response indicating the error
                return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia
                {
                    CheckWelroNiaSetup = null,
                    SyncGalsaRoResponseList = new List<ExecResponseWelroNia>
                    {
                        new ExecResponseWelroNia
                        {
                            // The message is passed through unprefixed, unlike the inner catches,
                            // which add "Database operation failed" or "An unexpected error
                            // occurred".
                            DocumentMID = request.StockTransitMID.IsNullOrEmpty() ? "All" : request.StockTransitMID,
                            IsSuccess = false,
                            Message = ex.Message
                        }
                    },
                });
            }
        }

        #endregion
    }
    /// <summary>
    /// Checks the command before it reaches the handler. Only ConnectionID is constrained, and
    /// StockTransitMID may be empty.
    /// </summary>
    public class SyncStockTransitListCommandValidator : AbstractValidator<SyncStockTransitListCommand>
    {
        public SyncStockTransitListCommandValidator()
        {
            // The error message is built from two nested resource strings, with " ID" filled into
            // the inner one. Since NotEmpty is the only rule, CascadeMode.Stop makes a difference
            // only if more rules are chained after it.
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop).NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));
        }
    }
}
