/*
 * Syncs supplier purchase orders for one connection by running a stored procedure on a shared SQL
 * database and returning a result for each document. The handler checks the setup through the
 * service, opens a connection from configuration, and passes the setup's connection ID and an
 * optional single document ID. It then writes an audit entry for each row the procedure reports as
 * successful. A missing current connection returns BadRequest, while caught exceptions are logged
 * and returned as Ok with one failed result. The validator rejects commands whose ConnectionID is
 * empty.
 */
using Azure.Core;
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
using System.Data;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;

/// <summary>
/// Uses the injected services only inside Handle, and holds no state between requests.
/// </summary>
public class SyncSupPurchaseOrderListHandler : IRequestHandler<SyncSupPurchaseOrderListCommand, Envelope<SyncResponseWelroNia>>
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IApplicationDbContext _dbContext;
    private readonly IWelroNiaService _welroNiaService;
    private readonly IAuditService _auditService;
    private readonly ExceptionLogService _exceptionLogService;
    private readonly IConfiguration _configuration;

    public SyncSupPurchaseOrderListHandler(
        IHttpContextAccessor httpContextAccessor
        , IApplicationDbContext dbContext
        , IWelroNiaService welroNiaService
        , IAuditService auditService
        , ExceptionLogService exceptionLogService
        , IConfiguration configuration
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
    /// Returns the setup check together with the procedure's rows, so callers read the outcome of
    /// each document from the list rather than from the envelope status.
    /// </summary>
    public async Task<Envelope<SyncResponseWelroNia>> Handle(SyncSupPurchaseOrderListCommand request, CancellationToken cancellationToken)
    {
        try
        {
            var userId = _httpContextAccessor.GetUserId();
            var checkWelroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });
            // An incomplete setup is not an error. It returns Ok with an empty list, and callers
            // tell it apart through CheckWelroNiaSetup.
            if (!checkWelroNiaSetup.IsWelroNiaSetup) { return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia { CheckWelroNiaSetup = checkWelroNiaSetup, SyncGalsaRoResponseList = new List<ExecResponseWelroNia>() }); }
            // Setup passed but no connection was resolved, which is the one BadRequest path.
            if (checkWelroNiaSetup.CurrentConnection == null) { return Envelope<SyncResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection)); }
            // The connection string comes from configuration under a fixed name, and the
            // connection is disposed when Handle returns through any path below.
            var acConnectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
            using var connection = new SqlConnection(acConnectionString);
            try
            {
                await connection.OpenAsync();
                var parameters = new DynamicParameters();
                parameters.Add("@ConnectionID", checkWelroNiaSetup.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                // A null or empty MID is sent as an empty string, never as a database null. The
                // error paths below label this case "All".
                parameters.Add("@SelectedDocumentMID", request.SupPurchaseOrderMID.IsNullOrEmpty() ? "" : request.SupPurchaseOrderMID, DbType.String);
                // The timeout is 500 seconds. ToList gives the audit loop and the response the
                // same list.
                var executeSyncPurchaseOrder = (await connection.QueryAsync<ExecResponseWelroNia>("WelroNia_SyncSupPurchaseOrderList", parameters, commandType: CommandType.StoredProcedure, commandTimeout: 500)).ToList();
                foreach (var eachResult in executeSyncPurchaseOrder)
                {
                    // Failed rows get no audit entry. Audits run one at a time, and if one throws,
                    // the generic catch replaces the whole result with a single failure, even
                    // though the procedure has already run.
                    if (eachResult.IsSuccess) { await _auditService.LogAudit(_dbContext, "GalsaRo AcPurchaseOM, AcPurchaseOD", "Synced", eachResult.DocumentMID, userId); }
                }
                var response = new SyncResponseWelroNia { CheckWelroNiaSetup = checkWelroNiaSetup, SyncGalsaRoResponseList = executeSyncPurchaseOrder };
                return Envelope<SyncResponseWelroNia>.Result.Ok(response);
            }
            catch (SqlException ex)
            {
                // A failure to open the connection also lands here. The single failed row has an
                // empty DocumentMID, unlike the "All" or MID label used by the other catches.
                await _exceptionLogService.LogExceptionError("Sync Purchase Order - Database Error", "ExecuteSyncPurchaseOrder", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia
                {
                    CheckWelroNiaSetup = checkWelroNiaSetup,
                    SyncGalsaRoResponseList = new List<ExecResponseWelroNia> { new() {
                        DocumentMID = "",
                        IsSuccess = false,
                        Message = $"Database operation failed: {ex.Message}" }
                    }
                });
            }
            catch (Exception ex)
            {
                // Covers non-SQL errors after the setup check, such as a failed audit or mapping,
                // and keeps the setup result in the response.
                await _exceptionLogService.LogExceptionError("Sync Purchase Order", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia
                {
                    CheckWelroNiaSetup = checkWelroNiaSetup,
                    SyncGalsaRoResponseList = new List<ExecResponseWelroNia> { new() {
                        DocumentMID = request.SupPurchaseOrderMID.IsNullOrEmpty()? "All": request.SupPurchaseOrderMID,
                        IsSuccess = false,
                        Message = $"An unexpected error occurred: {ex.Message}" }
                    }
                });
            }
        }
        catch (Exception ex)
        {
            // Reached when the user lookup or the setup check throws. CheckWelroNiaSetup is left
            // null here because no setup result exists yet.
            await _exceptionLogService.LogExceptionError("Sync Purchase Order", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
            return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia { SyncGalsaRoResponseList = new List<ExecResponseWelroNia> { new() {
                        DocumentMID = request.SupPurchaseOrderMID.IsNullOrEmpty()? "All": request.SupPurchaseOrderMID,
                        IsSuccess = false,
                        Message = $"{ex.Message}" }
            }
            });
        }
    }
}

/// <summary>
/// Only ConnectionID is checked, so SupPurchaseOrderMID may be left empty to sync without a
/// selected document.
/// </summary>
public class SyncSupPurchaseOrderListCommandValidator : AbstractValidator<SyncSupPurchaseOrderListCommand>
{
    public SyncSupPurchaseOrderListCommandValidator()
    {
        // The message is built by nesting: " ID" goes into the configuration label, and that label
        // goes into the required-item text. With a single rule, stopping the cascade changes
        // nothing.
        RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));
    }
}
