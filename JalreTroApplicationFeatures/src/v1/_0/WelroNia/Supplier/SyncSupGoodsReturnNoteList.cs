/*
 * Handles a MediatR command that syncs supplier goods return notes by running a stored procedure,
 * and validates that command. The handler first asks the WelroNia service whether setup exists. It
 * stops early when setup is missing or has no current connection. Otherwise it calls the procedure
 * on the shared multi-tenant database, writes an audit entry for each successful row, and returns
 * all rows with the setup result. Every failure after the setup check is logged and returned as an
 * Ok envelope holding one failed row, so callers must read IsSuccess on each row rather than the
 * envelope status.
 */
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Diagnostics.Metrics;

using Dapper;
using FluentValidation;
using MediatR;
using Newtonsoft.Json;

using JalreTro.AppResources;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;

using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;

using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;

using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
    /// <summary>
    /// Three nested catch levels decide how much context survives a failure: SQL errors, other
    /// errors after the setup check, and errors before or during the setup check.
    /// </summary>
    public class SyncSupGoodsReturnNoteListHandler : IRequestHandler<SyncSupGoodsReturnNoteListCommand, Envelope<SyncResponseWelroNia>>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;
        private readonly IAuditService _auditService;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;

        public SyncSupGoodsReturnNoteListHandler(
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

        public async Task<Envelope<SyncResponseWelroNia>> Handle(SyncSupGoodsReturnNoteListCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // The user ID is only used for audit entries, but a failure here still ends in the
                // outer catch.
                var userId = _httpContextAccessor.GetUserId();

                // Check Stok2Go Setup
                var checkSetupCommand = new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID };
                var checkSetupResult = await _welroNiaService.CheckWelroNiaSetup(checkSetupCommand);
                var checkWelroNiaSetup = checkSetupResult;

                // Check if welronia is setup
                if (!checkWelroNiaSetup.IsWelroNiaSetup)
                {
                    // A missing setup is not treated as an error: the envelope is Ok, the row list
                    // is empty, and the caller reads the setup result to learn why nothing ran.
                    return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia()
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetup,
                        SyncGalsaRoResponseList = []
                    });
                }

                // Check if current connection is null
                if (checkWelroNiaSetup.CurrentConnection == null)
                {
                    // This is the only path that returns a non-Ok envelope; it applies when setup
                    // exists but has no current connection.
                    return Envelope<SyncResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));
                }

                // Get WelroNia current connection
                string tenantCode = this._configuration.GetConnectionString("MultiTenantSharedDbConnection")!;
                // The connection is disposed when the method returns, including returns from the
                // catch blocks below.
                using var _welroNiaTenantDbConnection = new SqlConnection(tenantCode);

                try
                {
                    /*--------------- Execute Ac link WelroNia -----------------*/
                    await _welroNiaTenantDbConnection.OpenAsync();

                    var syncParams = new DynamicParameters();

                    // The procedure gets the connection ID resolved by the setup check, not the
                    // ConnectionID from the request.
                    syncParams.Add("@ConnectionID", checkWelroNiaSetup.CurrentConnection.AcWelroNiaConnectionID, System.Data.DbType.String);
                    // Both a null and an empty document ID are sent as an empty string, so the
                    // procedure never receives a database null for this parameter.
                    syncParams.Add("@SelectedDocumentMID", request.SupGoodsReturnNoteMID.IsNullOrEmpty() ? "" : request.SupGoodsReturnNoteMID, System.Data.DbType.String);

                    // Dapper reads commandTimeout in seconds, so the call may run for more than
                    // eight minutes. ToList materializes the rows once, so the audit loop and the
                    // response share the same list.
                    var syncResults = (await _welroNiaTenantDbConnection.QueryAsync<ExecResponseWelroNia>(
                        "WelroNia_SyncSupGoodsReturnNoteList",
                        syncParams,
                        commandType: System.Data.CommandType.StoredProcedure,
                        commandTimeout: 500)).ToList();

                    // Process audits
                    foreach (var response in syncResults)
                    {
                        // Failed rows are still returned to the caller but get no audit entry.
                        // Audits run one at a time, and a throwing audit call sends control to the
                        // generic catch, which drops the rows that were already synced.
                        if (response.IsSuccess)
                        {
                            await _auditService.LogAudit(_dbContext, "GalsaRo AcGReveiceNM, AcGReveiceND", "Synced", response.DocumentMID, userId);
                        }
                    }

                    var syncResponse = new SyncResponseWelroNia()
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetup,
                        SyncGalsaRoResponseList = syncResults
                    };

                    return Envelope<SyncResponseWelroNia>.Result.Ok(syncResponse);
                }
                catch (SqlException sqlEx)
                {
                    // SqlException must be caught before Exception because it derives from it.
                    // This path reports an empty DocumentMID, while the generic path reports the
                    // requested ID or "All".
                    await _exceptionLogService.LogExceptionError("Sync Goods Return Note - Database Error", "ExecuteSyncGoodsReturnNote",
                        JsonConvert.SerializeObject(sqlEx), JsonConvert.SerializeObject(request));

                    return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetup,
                        SyncGalsaRoResponseList = new List<ExecResponseWelroNia>
                        {
                            new() { DocumentMID = "", IsSuccess = false, Message = $"Database operation failed: {sqlEx.Message}" }
                        }
                    });
                }
                catch (Exception ex)
                {
                    // This catch covers every other failure after setup, such as audit errors or
                    // non-SQL errors while opening the connection.
                    await _exceptionLogService.LogExceptionError("Sync Goods Receieve Note", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));

                    return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetup,
                        SyncGalsaRoResponseList = new List<ExecResponseWelroNia>
                        {
                            new() { DocumentMID = (request.SupGoodsReturnNoteMID.IsNullOrEmpty() ? "All" : request.SupGoodsReturnNoteMID), IsSuccess = false,
                                Message = $"An unexpected error occurred: {ex.Message}" }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Catches failures from the user lookup and the setup check, so CheckWelroNiaSetup
                // is left unset because it may not exist yet.
                await _exceptionLogService.LogExceptionError("Sync Goods Return Note", "Handle",
                    JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));

                // The outer failure is also reported as Ok with a single failed row, keeping the
                // same response shape as the inner catches.
                return Envelope<SyncResponseWelroNia>.Result.Ok(
                    new SyncResponseWelroNia
                    {
                        SyncGalsaRoResponseList = new List<ExecResponseWelroNia>
                        {
                            new() { DocumentMID = (request.SupGoodsReturnNoteMID.IsNullOrEmpty() ? "All" : request.SupGoodsReturnNoteMID), IsSuccess = false, Message = ex.Message }
                        }
                    }
                );
            }
        }
    }

    /// <summary>
    /// The validator only checks that a connection ID is present; the document ID is optional and
    /// may be empty.
    /// </summary>
    public class SyncSupGoodsReturnNoteListCommandValidator : AbstractValidator<SyncSupGoodsReturnNoteListCommand>
    {
        public SyncSupGoodsReturnNoteListCommandValidator()
        {
            // NotEmpty rejects null and empty values, and the message nests one resource format
            // inside another to name the field.
            RuleFor(v => v.ConnectionID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));
        }
    }
}
