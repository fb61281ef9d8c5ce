/*
 * Re-synchronizes one supplier goods return note by running a stored procedure against the shared
 * multi-tenant database, after the same setup checks the delete command performs. Once setup and a
 * current connection are confirmed, the handler opens a SqlConnection inside a read-committed
 * transaction scope and runs the procedure through Dapper. It maps the first returned row onto the
 * response and writes an audit entry when that row reports success. Exceptions inside the resync
 * block go to the exception log service and come back as an Ok envelope carrying the error
 * message. An empty procedure result, or an exception outside that block, yields a server-error
 * envelope instead.
 */
using Dapper;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Enums;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;

#region Validator

/// <summary>
/// These are the same rules as the delete validator: both IDs must be non-empty strings.
/// </summary>
public class ReSyncSupGoodsReturnNoteCommandValidator : AbstractValidator<ReSyncSupGoodsReturnNoteCommand>
{
    public ReSyncSupGoodsReturnNoteCommandValidator()
    {
        RuleFor(v => v.ConnectionID)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.Company_GalsaroConfigurationID, " ID")));

        RuleFor(v => v.SupGoodsReturnNoteMID)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_SupPOReq, " MID")));
    }
}

#endregion Validator

#region Handler

public class ReSyncSupGoodsReturnNoteHandler : IRequestHandler<ReSyncSupGoodsReturnNoteCommand, Envelope<CommonResponseWelroNia>>
{
    readonly IHttpContextAccessor httpContextAccessor;
    readonly IApplicationDbContext dbContext;
    readonly IWelroNiaService welroNiaService;
    readonly IAuditService auditService;
    readonly ExceptionLogService exceptionLogService;
    readonly IConfiguration Configuration;

    /// <summary>
    /// Configuration is stored so the shared connection string can be read on each call.
    /// </summary>
    public ReSyncSupGoodsReturnNoteHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService, IAuditService auditService, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        this.httpContextAccessor = httpContextAccessor;
        this.dbContext = dbContext;
        this.welroNiaService = welroNiaService;
        this.auditService = auditService;
        this.exceptionLogService = exceptionLogService;
        this.Configuration = configuration;
    }

    public async Task<Envelope<CommonResponseWelroNia>> Handle(ReSyncSupGoodsReturnNoteCommand request, CancellationToken cancellationToken)
    {
        try
        {
            var userId = httpContextAccessor.GetUserId();

            #region CheckWelroNiaSetup

            var checkWelroNiaSetupResponse = await welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
            {
                ConnectionID = request.ConnectionID
            });

            if (checkWelroNiaSetupResponse.IsWelroNiaSetup == false)
            {
                return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    Response = new ExecResponseWelroNia
                    {
                        DocumentMID = request.SupGoodsReturnNoteMID,
                        IsSuccess = false,
                        Message = string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_SysSetup)
                    },
                });
            }

            // The current connection is required because its AcWelroNiaConnectionID, not the
            // request's ConnectionID, is passed to the procedure.
            if (checkWelroNiaSetupResponse.CurrentConnection == null)
            {
                return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_DBConnection), false);
            }

            #endregion CheckWelroNiaSetup

            #region ReSync

            // This starts empty. It is replaced either by the procedure's row or, in the inner
            // catch, by an error response.
            var execResponse = new ExecResponseWelroNia();
            // The value is read from the ConnectionStrings section by name. If the entry is
            // missing, the failure shows up when the connection opens and is handled by the inner
            // catch.
            var connectionString = Configuration.GetConnectionString("MultiTenantSharedDbConnection");

            try
            {
                // The scope uses read committed isolation and a five-minute timeout. Async flow is
                // enabled so the ambient transaction survives the awaits inside. A SqlConnection
                // opened within the scope enlists in it by default.
                using (var tranScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(5) }, TransactionScopeAsyncFlowOption.Enabled))
                {
                    using (var cnn = new SqlConnection(connectionString))
                    {
                        cnn.Open();

                        #region Execute SQL script

                        // Both values are bound as named string parameters, so they reach the
                        // procedure as parameters and are not spliced into the SQL text.
                        var sql = "EXEC WelroNia_ReSyncSupGoodsReturnNote @ConnectionID, @SelectedDocumentMID";
                        var parameters = new DynamicParameters();
                        parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, System.Data.DbType.String);
                        parameters.Add("@SelectedDocumentMID", request.SupGoodsReturnNoteMID, System.Data.DbType.String);

                        // One result row is expected and mapped onto ExecResponseWelroNia. If no
                        // row comes back, the result is null.
                        var spResponse = await cnn.QueryFirstOrDefaultAsync<ExecResponseWelroNia>(sql, parameters, commandTimeout: 500);

                        // Returning here exits the using blocks without Complete, so the scope
                        // rolls back whatever the procedure changed.
                        if (spResponse == null)
                        {
                            return Envelope<CommonResponseWelroNia>.Result.ServerError(AppResources.Resource.General_ErrorTryAgain, true);
                        }

                        execResponse = spResponse;

                        #endregion Execute SQL script

                        #region AuditLog

                        // The audit entry is only written when the procedure reports success. An
                        // unsuccessful row is still returned to the caller inside an Ok envelope.
                        if (spResponse.IsSuccess)
                        {
                            await auditService.LogAudit(
                                dbContext,
                                tableName: "GalsaRo AcSupGoodsReturnNoteM, D",
                                eventType: "Resynced",
                                recordId: request.SupGoodsReturnNoteMID,
                                userId: userId,
                                recordSnapshot: JsonConvert.SerializeObject(request));
                        }

                        #endregion AuditLog

                        cnn.Close();
                        // Complete comes after the audit call, so both happen under the scope. Any
                        // exception before this line leaves the scope incomplete, and disposing it
                        // rolls back.
                        tranScope.Complete();
                    }
                }
            }
            catch (Exception ex)
            {
                // The error response sets only the MID and the message; other fields keep their
                // defaults. The envelope is still Ok, so callers must inspect Response to see the
                // failure.
                execResponse = new ExecResponseWelroNia
                {
                    DocumentMID = request.SupGoodsReturnNoteMID,
                    Message = ex.Message,
                };

                // The exception and the request are serialized to JSON for the log. If logging
                // itself throws, the outer catch returns a server error.
                await exceptionLogService.LogExceptionError("Resync Good Receive Note", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
            }

            var response = new CommonResponseWelroNia
            {
                CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                Response = execResponse
            };

            #endregion ReSync

            return Envelope<CommonResponseWelroNia>.Result.Ok(response);
        }
        catch (Exception e)
        {
            // This catches failures outside the resync block, such as the setup check, and returns
            // the exception message as a server error.
            return Envelope<CommonResponseWelroNia>.Result.ServerError(e.Message, true);
        }
    }
}

#endregion Handler

#region  ReSyncSupGoodsReturnNoteCmd

/// <summary>
/// ConnectionID is only used for the setup check. The MID is passed straight to the stored
/// procedure.
/// </summary>
public class ReSyncSupGoodsReturnNoteCommand : IRequest<Envelope<CommonResponseWelroNia>>
{
    public string ConnectionID { get; set; }
    public string SupGoodsReturnNoteMID { get; set; }
}

#endregion  ReSyncSupGoodsReturnNoteCmd
