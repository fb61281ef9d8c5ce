/*
 * Re-syncs one stock transit document by running a stored procedure on the shared multi-tenant
 * database. The handler repeats the WelroNia setup checks used by the delete command. It then
 * opens a SQL connection from configuration inside a transaction scope and runs the procedure with
 * the setup's connection ID and the requested master ID. The first result row is mapped into the
 * response, and the action is audited only when that row reports success. The procedure's result,
 * successful or not, is returned in an Ok envelope; a missing row or any exception gives a generic
 * ServerError.
 */
using Dapper;
using FluentValidation;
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
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class ReSyncStockTransitCommand : IRequest<Envelope<CommonResponseWelroNia>>
    {
        public string? ConnectionID { set; get; }

        public string? StockTransitMID { get; set; }
    }

    /// <summary>
    /// The handler uses two routes to the database: Dapper on a raw connection for the procedure,
    /// and the EF context for the audit entry.
    /// </summary>
    public class ReSyncStockTransitHandler : IRequestHandler<ReSyncStockTransitCommand, Envelope<CommonResponseWelroNia>>
    {
        #region FIELDS
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;
        private readonly IAuditService _auditService;
        /// <summary>
        /// ExceptionLogService is injected as a concrete class and is used only by the inner catch.
        /// </summary>
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;
        #endregion

        #region CONSTRUCTOR
        public ReSyncStockTransitHandler(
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

        #region HANDLER METHOD
        public async Task<Envelope<CommonResponseWelroNia>> Handle(ReSyncStockTransitCommand request, CancellationToken cancellationToken)
        {
            try
            {
                string userId = _httpContextAccessor.GetUserId();

                // CHECK STOCK 2 GO SETUP
                CheckWelroNiaSetupResponse checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand() { ConnectionID = request.ConnectionID });

                // As with delete, a missing setup returns Ok with an unsuccessful inner response
                // rather than an error status.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia()
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        Response = new ExecResponseWelroNia
                        {
                            DocumentMID = request.StockTransitMID,
                            IsSuccess = false,
                            Message = string.Format(Resource.Item_NotFound, Resource.WelroNia_SysSetup)
                        }
                    });
                }

                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }
                // END CHECK STOCK 2 GO SETUP

                ExecResponseWelroNia execResponse = new();
                // The connection string is read from configuration on every call, by the name
                // MultiTenantSharedDbConnection.
                string? galsaRoConnectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                // Failures inside this block are logged, not rethrown. The caller then gets a
                // server error instead of an Ok response.
                try
                {
                    // Required joins any ambient transaction that already exists. ReadCommitted
                    // and a five-minute timeout bound the resync, and async flow keeps the scope
                    // in effect across the awaited query.
                    using (TransactionScope tranScope = new(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(5) }, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        // The connection is opened inside the scope so SqlClient can enlist it in
                        // the ambient transaction.
                        using (var connDyna = new Microsoft.Data.SqlClient.SqlConnection(galsaRoConnectionString))
                        {
                            connDyna.Open();
                            // Both values are sent as parameters, so the master ID is never
                            // concatenated into the SQL text.
                            string sql = "EXEC WelroNia_ReSyncStockTransit @ConnectionID, @SelectedDocumentMID";
                            var parameters = new DynamicParameters();
                            // The connection ID comes from the setup check's current connection,
                            // not from the request.
                            parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, System.Data.DbType.String);
                            parameters.Add("@SelectedDocumentMID", request.StockTransitMID, System.Data.DbType.String);

                            // Columns of the first row map by name onto ExecResponseWelroNia. The
                            // 500-second command timeout exceeds the scope's 300 seconds, so the
                            // scope limit is reached first.
                            var spResponse = await connDyna.QueryFirstOrDefaultAsync<ExecResponseWelroNia>(sql, parameters, commandTimeout: 500);
                            // An empty result returns from inside the using blocks, so the scope
                            // is disposed without Complete and the procedure's work rolls back.
                            if (spResponse == null)
                            {
                                return Envelope<CommonResponseWelroNia>.Result.ServerError(Resource.General_ErrorTryAgain, true);
                            }

                            // From here the procedure's row, including a failure with IsSuccess
                            // false, becomes the inner response.
                            execResponse = spResponse;

                            // The audit runs inside the scope, before Complete. If it throws, the
                            // resync rolls back and the inner catch returns ServerError.
                            if (spResponse.IsSuccess)
                            {
                                /* AUDIT TRAIL */
                                await _auditService.LogAudit(_dbContext, "GalsaRo AcStockTransitM, AcStockTransitD", "Resynced", request.StockTransitMID!, userId, JsonConvert.SerializeObject(request));
                            }

                            connDyna.Close();
                            // Complete only marks the scope, and the commit happens when the using
                            // block disposes it.
                            tranScope.Complete();
                        }
                    }

                }
                catch (Exception ex)
                {
                    // Both the exception and the request are serialized to JSON for the log entry,
                    // while the caller sees only a generic message.
                    await _exceptionLogService.LogExceptionError("Resync Stock Transit", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    return Envelope<CommonResponseWelroNia>.Result.ServerError(Resource.General_ErrorTryAgain, true);
                }

                // Every other path returns early, so at this point execResponse always holds the
                // procedure's row.
                CommonResponseWelroNia response = new()
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    Response = execResponse
                };
                return Envelope<CommonResponseWelroNia>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // This outer catch covers the user lookup and setup check, and it returns the raw
                // exception message.
                return Envelope<CommonResponseWelroNia>.Result.ServerError(ex.Message, true);
            }
        }
        #endregion
    }

    public class ReSyncStockTransitCommandValidator : AbstractValidator<ReSyncStockTransitCommand>
    {
        public ReSyncStockTransitCommandValidator()
        {
            // The rules and messages match the delete command's validator.
            RuleFor(x => x.ConnectionID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));
            RuleFor(x => x.StockTransitMID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_StockTransit, " MID")));
        }
    }
}
