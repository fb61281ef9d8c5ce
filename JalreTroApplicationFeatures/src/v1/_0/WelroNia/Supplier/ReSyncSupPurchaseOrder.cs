/*
 * Asks the shared multi-tenant database to resend one supplier purchase order by running a stored
 * procedure, and returns the procedure's own result row. After the same setup and connection
 * checks as the delete command, the handler opens a ReadCommitted TransactionScope with a
 * five-minute timeout and executes the procedure on a new SqlConnection. It writes an audit entry
 * only when the returned row reports success. Errors inside that scope are logged through
 * ExceptionLogService and still returned as an Ok envelope whose inner response carries the
 * exception message; only failures outside the scope become a ServerError.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using System.Transactions;
using FluentValidation;
using Azure.Core;
using JalreTro.Application.Common.Services;
using Dapper;
using Microsoft.Data.SqlClient;
using JalreTro.AppResources;
using System.Data;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;

public class ReSyncSupPurchaseOrderCommand : IRequest<Envelope<CommonResponseWelroNia>>
{
    public string ConnectionID { get; set; } = null!; // Active Connection ID
    public string SupPurchaseOrderMID { get; set; } = null!;
}

/// <summary>
/// Re-sends a supplier purchase order by running the WelroNia_ReSyncSupPurchaseOrder procedure on
/// the shared multi-tenant database through Dapper, not through dbContext.
/// </summary>
public class ReSyncSupPurchaseOrderHandler : IRequestHandler<ReSyncSupPurchaseOrderCommand, Envelope<CommonResponseWelroNia>>
{
    private readonly IHttpContextAccessor httpContextAccessor;
    private readonly IApplicationDbContext dbContext;
    private readonly IWelroNiaService welroNiaService;
    private readonly IAuditService auditService;
    /// <summary>
    /// Used only for exceptions caught around the transaction block, not for those reaching the
    /// outer catch.
    /// </summary>
    private readonly ExceptionLogService exceptionLogService;
    /// <summary>
    /// Supplies the MultiTenantSharedDbConnection string that the procedure call opens.
    /// </summary>
    private readonly IConfiguration configuration;

    public ReSyncSupPurchaseOrderHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService, IAuditService auditService, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        this.httpContextAccessor = httpContextAccessor;
        this.dbContext = dbContext;
        this.welroNiaService = welroNiaService;
        this.auditService = auditService;
        this.exceptionLogService = exceptionLogService;
        this.configuration = configuration;
    }

    public async Task<Envelope<CommonResponseWelroNia>> Handle(ReSyncSupPurchaseOrderCommand request, CancellationToken cancellationToken)
    {
        try
        {
            string userId = httpContextAccessor.GetUserId();
            var welroNiaSetupResponse = await welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });
            // A missing setup is returned as Ok with IsSuccess false, so the caller still receives
            // the setup details.
            if (!welroNiaSetupResponse.IsWelroNiaSetup)
            {
                return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                {
                    CheckWelroNiaSetup = welroNiaSetupResponse,
                    Response = new ExecResponseWelroNia
                    {
                        DocumentMID = request.SupPurchaseOrderMID,
                        IsSuccess = false,
                        Message = string.Format(Resource.Item_NotFound, Resource.WelroNia_SysSetup)
                    },
                });
            }
            else if (welroNiaSetupResponse.CurrentConnection == null)
            {
                // Setup exists but has no current connection, so there is no connection ID to pass
                // to the procedure.
                return Envelope<CommonResponseWelroNia>.Result.BadRequest(
                    string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection)
                    , IsShowContactSupport: false);
            }
            // Default result. It is replaced by the procedure row when one comes back, or by an
            // error response in the inner catch.
            var execResponse = new ExecResponseWelroNia();
            string connectionString = configuration.GetConnectionString("MultiTenantSharedDbConnection");
            try
            {

                // The scope flows across awaits. The SqlConnection opened inside it enlists in
                // this ambient transaction, so disposing the scope without Complete rolls back the
                // procedure's work.
                using (var tranScope = new TransactionScope(
                    TransactionScopeOption.Required,
                    new TransactionOptions()
                    {
                        IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(5)
                    },
                    TransactionScopeAsyncFlowOption.Enabled))
                {
                    using (var sqlConnection = new SqlConnection(connectionString))
                    {
                        sqlConnection.Open();
                        var sql = @"EXEC WelroNia_ReSyncSupPurchaseOrder @ConnectionID, @SelectedDocumentMID";
                        var parameters = new DynamicParameters();
                        // Passes the resolved current connection's ID rather than
                        // request.ConnectionID directly.
                        parameters.Add("@ConnectionID", welroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                        parameters.Add("@SelectedDocumentMID", request.SupPurchaseOrderMID, DbType.String);
                        // Only the first row is mapped onto ExecResponseWelroNia, column by name.
                        // commandTimeout is in seconds, so the call may run for up to 500 seconds.
                        var spResponse = await sqlConnection.QueryFirstOrDefaultAsync<ExecResponseWelroNia>(sql, parameters, commandTimeout: 500);
                        if (spResponse == null)
                        {
                            // Returning here skips Complete, so any procedure work rolls back, and
                            // the caller gets a ServerError rather than an Ok envelope.
                            return Envelope<CommonResponseWelroNia>.Result.ServerError(Resource.General_ErrorTryAgain);
                        }
                        execResponse = spResponse;
                        // A row with IsSuccess false is still returned to the caller, just without
                        // an audit entry.
                        if (spResponse.IsSuccess)
                        {
                            // Log the worked/read history
                            await auditService.LogAudit(dbContext, "GalsaRo AcSupPurchaseOrderM, D", "Resynced"
                                , request.SupPurchaseOrderMID, userId, JsonConvert.SerializeObject(request));
                        }

                        sqlConnection.Close();
                        // Complete runs for both successful and unsuccessful procedure rows, so
                        // whatever the procedure wrote is committed either way.
                        tranScope.Complete();
                    }
                }
            }
            catch (Exception ex)
            {
                // IsSuccess is not set here, so it keeps its default. The full serialized
                // exception and the request go to the exception log.
                execResponse = new ExecResponseWelroNia
                {
                    DocumentMID = request.SupPurchaseOrderMID,
                    Message = ex.Message,
                };
                await exceptionLogService.LogExceptionError("Resync Purchase Order", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
            }

            var response = new CommonResponseWelroNia
            {
                CheckWelroNiaSetup = welroNiaSetupResponse,
                Response = execResponse,
            };
            // Ok is returned whether the procedure succeeded, reported failure, or threw inside
            // the scope.
            return Envelope<CommonResponseWelroNia>.Result.Ok(response);
        }
        catch (Exception exception)
        {
            // Reached only for failures outside the inner try, such as in the user lookup or the
            // setup check.
            return Envelope<CommonResponseWelroNia>.Result.ServerError(exception.Message);
        }
    }
}

public class ReSyncSupPurchaseOrderCommandValidator : AbstractValidator<ReSyncSupPurchaseOrderCommand>
{
    public ReSyncSupPurchaseOrderCommandValidator()
    {
        RuleFor(v => v.ConnectionID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));
        RuleFor(v => v.SupPurchaseOrderMID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_PurchaseOrder, " MID")));
    }
}
