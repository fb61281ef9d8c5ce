/*
 * Re-synchronizes one supplier purchase requisition by running a stored procedure over a shared
 * database connection and returns the procedure's result. The handler first runs the same setup
 * and connection checks as the delete command. It then opens a SqlConnection inside a transaction
 * scope and calls the procedure through Dapper. An audit entry is recorded only when the procedure
 * reports success. Failures in the procedure call are caught locally, logged and returned as an Ok
 * envelope whose inner response carries the exception message. Errors from the earlier steps
 * become a ServerError envelope.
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
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using System.Data;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
    public class ReSyncSupPurchaseReqCommand : IRequest<Envelope<CommonResponseWelroNia>>
    {
        public ReSyncSupPurchaseReqCommand() { }
        public string? ConnectionID { get; set; }
        public string? SupPurchaseReqMID { get; set; }
    }
    public class ReSyncSupPurchaseReqHandler : IRequestHandler<ReSyncSupPurchaseReqCommand, Envelope<CommonResponseWelroNia>>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;
        private readonly IAuditService _auditService;
        /// <summary>
        /// Records failures of the procedure call that the inner catch swallows, together with the
        /// serialized request.
        /// </summary>
        private readonly ExceptionLogService _exceptionLogService;
        /// <summary>
        /// Supplies the connection string used for the procedure call.
        /// </summary>
        private readonly IConfiguration _configuration;

        public ReSyncSupPurchaseReqHandler(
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
        /// The early exits match the delete handler: missing setup returns Ok with a failed inner
        /// response, and a missing current connection returns BadRequest. No requisition row is
        /// looked up here before the procedure runs.
        /// </summary>
        public async Task<Envelope<CommonResponseWelroNia>> Handle(ReSyncSupPurchaseReqCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var userId = _httpContextAccessor.GetUserId();

                var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
                {
                    ConnectionID = request.ConnectionID
                });

                // Check WelroNia Setup Condition
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    return Envelope<CommonResponseWelroNia>.Result.Ok(
                        new CommonResponseWelroNia
                        {
                            CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                            Response = new ExecResponseWelroNia
                            {
                                DocumentMID = request.SupPurchaseReqMID,
                                IsSuccess = false,
                                Message = string.Format(Resource.Item_NotFound, Resource.WelroNia_SysSetup),
                            }
                        }
                    );
                }

                // Get Current Connection
                if (checkWelroNiaSetupResponse.CurrentConnection is null)
                    return Envelope<CommonResponseWelroNia>.Result
                        .BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);

                ExecResponseWelroNia execResponse = new ExecResponseWelroNia();

                // Use Write Connection String
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

                // This inner try keeps procedure failures from reaching the outer catch, so they
                // come back as Ok with a message instead of a ServerError.
                try
                {
                    // Uses ReadCommitted isolation with a five-minute scope timeout. Async flow
                    // lets the ambient transaction survive the awaits inside the scope.
                    using (TransactionScope tranScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions
                    {
                        IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(5)
                    }, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (var connection = new SqlConnection(connectionString))
                        {
                            // Opening the connection inside the scope lets SqlClient enlist it in
                            // the ambient transaction under its default Enlist setting.
                            connection.Open();

                            var sql = "EXEC WelroNia_ReSyncSupPurchaseReq @ConnectionID, @SelectedDocumentMID";
                            var parameters = new DynamicParameters();

                            // The connection ID passed to the procedure comes from the setup
                            // check's current connection, not straight from the request.
                            parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                            parameters.Add("@SelectedDocumentMID", request.SupPurchaseReqMID, DbType.String);

                            // The procedure's first row is mapped onto ExecResponseWelroNia. If no
                            // row comes back, the result is null.
                            var spResponse = await connection.QueryFirstOrDefaultAsync<ExecResponseWelroNia?>(sql, parameters, commandTimeout: 500);

                            // Returning here disposes the scope without Complete, so any work the
                            // procedure did is rolled back.
                            if (spResponse is null)
                            {
                                return Envelope<CommonResponseWelroNia>.Result
                                  .ServerError(Resource.General_ErrorTryAgain, true);
                            }

                            execResponse = spResponse;

                            // A procedure row with IsSuccess false is still passed back and the
                            // scope still completes; only the audit entry is skipped. Example: for
                            // MID "R1" and a returned row with IsSuccess true, an entry with
                            // action "Resynced" and key "R1" is logged before the commit.
                            if (spResponse.IsSuccess)
                                // Log the audit
                                await _auditService.LogAudit(_dbContext, $"GalsaRo AcSupPurchaseReqM, AcSupPurchaseReqD", "Resynced", request.SupPurchaseReqMID!, userId, JsonConvert.SerializeObject(request));

                            connection.Close();
                        }

                        // Marks the transaction to commit when the scope is disposed. Reaching
                        // this line requires a non-null procedure row.
                        tranScope.Complete();
                    }
                }
                catch (Exception ex)
                {
                    // The replacement response carries only the document MID and the exception
                    // text. Any procedure row read earlier is discarded.
                    execResponse = new ExecResponseWelroNia { DocumentMID = request.SupPurchaseReqMID, Message = ex.Message };
                    await _exceptionLogService.LogExceptionError("Resync Purchase Requisition", $"Handle",
                        JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                }

                // Holds either the procedure's row or the inner catch's replacement, wrapped with
                // the setup check result.
                var response = new CommonResponseWelroNia
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    Response = execResponse,
                };

                return Envelope<CommonResponseWelroNia>.Result.Ok(response);
            }

            catch (Exception ex)
            {
                // Reached for errors outside the inner try, such as the user lookup or the setup
                // check.
                return Envelope<CommonResponseWelroNia>.Result.ServerError(ex.Message, true);
            }
        }
    }

    public class ReSyncSupPurchaseReqCommandValidator : AbstractValidator<ReSyncSupPurchaseReqCommand>
    {
        public ReSyncSupPurchaseReqCommandValidator()
        {
            // These are the same rules as the delete validator: both identifiers must be non-null
            // strings that are neither empty nor whitespace.
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

            RuleFor(v => v.SupPurchaseReqMID).Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_SupPOReq, " MID")));
        }
    }

}
