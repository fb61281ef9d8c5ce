/*
 * Runs a stored procedure that syncs supplier goods receive notes for one configured connection
 * and returns one result row per document. The handler first asks the setup service whether the
 * feature is configured, then opens a SQL connection from the shared tenant connection string,
 * runs the procedure and writes an audit entry for each row that succeeded. Nearly every failure
 * is turned into an Ok envelope holding a single failed row, so callers must read IsSuccess on
 * each row rather than the envelope status. A validator requires ConnectionID before the handler
 * runs.
 */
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
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
    /// <summary>
    /// Handles the sync command; the only non-Ok outcome it returns itself is the BadRequest issued
    /// when setup reports no current connection.
    /// </summary>
    public class SyncSupGoodsReceiveNoteListHandler : IRequestHandler<SyncSupGoodsReceiveNoteListCommand, Envelope<SyncResponseWelroNia>>
    {
        /// <summary>
        /// Injected dependencies: the HTTP context supplies the user ID for audit entries, the
        /// configuration supplies the connection string, and the exception log service records
        /// failures.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor; private readonly IApplicationDbContext _dbContext; private readonly IWelroNiaService _welroNiaService; private readonly IAuditService _auditService; private readonly ExceptionLogService _exceptionLogService; private readonly IConfiguration _configuration;
        public SyncSupGoodsReceiveNoteListHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService, IAuditService auditService, ExceptionLogService exceptionLogService, IConfiguration configuration) { _httpContextAccessor = httpContextAccessor; _dbContext = dbContext; _welroNiaService = welroNiaService; _auditService = auditService; _exceptionLogService = exceptionLogService; _configuration = configuration; }
        /// <summary>
        /// The outer try catches anything thrown before the connection exists (user lookup, setup
        /// check) and anything escaping the inner catch blocks; its response has no
        /// CheckWelroNiaSetup because the check may not have finished.
        /// </summary>
        public async Task<Envelope<SyncResponseWelroNia>> Handle(SyncSupGoodsReceiveNoteListCommand request, CancellationToken cancellationToken) 
        { try { string userId = _httpContextAccessor.GetUserId(); CheckWelroNiaSetupResponse checkSetupResult = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID }); CheckWelroNiaSetupResponse checkSetup = checkSetupResult; 
            // When the feature is not set up, the call still succeeds with an empty list and the
            // database is never touched, so callers can tell "not configured" apart from "failed".
            if (checkSetup.IsWelroNiaSetup == false) { return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia { CheckWelroNiaSetup = checkSetup, SyncGalsaRoResponseList = new List<ExecResponseWelroNia>() }); } 
            if (checkSetup.CurrentConnection == null) { return Envelope<SyncResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false); }
            // The connection is created outside the inner try so the finally block below can
            // dispose it on every path, including failed opens.
            string? connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection"); SqlConnection connection = new SqlConnection(connectionString); 
            // A null or empty document ID is sent as an empty string; the error path below reports
            // this case as "All".
            try { await connection.OpenAsync(); DynamicParameters parameters = new DynamicParameters(); parameters.Add("@ConnectionID", checkSetup.CurrentConnection.AcWelroNiaConnectionID, System.Data.DbType.String); parameters.Add("@SelectedDocumentMID", (request.SupGoodsReceiveNoteMID.IsNullOrEmpty()) ? "" : request.SupGoodsReceiveNoteMID, System.Data.DbType.String); 
                // commandTimeout is in seconds under Dapper, so the procedure may run for over
                // eight minutes. Audit entries are written one at a time and only for rows with
                // IsSuccess true; for example, 3 rows with 2 successes give 2 audit calls.
                var results = await connection.QueryAsync<ExecResponseWelroNia>("WelroNia_SyncSupGoodsReceiveNoteList", parameters, commandTimeout: 500, commandType: System.Data.CommandType.StoredProcedure); List<ExecResponseWelroNia> responseList = results.ToList(); foreach (var item in responseList) { if (item.IsSuccess) { await _auditService.LogAudit(_dbContext, "GalsaRo AcGReveiceNM, AcGReveiceND", "Synced", item.DocumentMID, userId); } } 
                // The full procedure result, including failed rows, is returned together with the
                // setup check.
                SyncResponseWelroNia response = new SyncResponseWelroNia { CheckWelroNiaSetup = checkSetup, SyncGalsaRoResponseList = responseList }; return Envelope<SyncResponseWelroNia>.Result.Ok(response); }
            catch (SqlException sqlEx) { await _exceptionLogService.LogExceptionError("Sync Goods Receive Note - Database Error", "ExecuteSyncGoodsReceiveNote", JsonConvert.SerializeObject(sqlEx), JsonConvert.SerializeObject(request)); return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia { CheckWelroNiaSetup = checkSetup, SyncGalsaRoResponseList = new List<ExecResponseWelroNia> { new ExecResponseWelroNia { DocumentMID = "", IsSuccess = false, Message = $"Database operation failed: {sqlEx.Message}" } } }); }
            catch (Exception ex) { await _exceptionLogService.LogExceptionError("Sync Goods Receieve Note", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request)); return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia { CheckWelroNiaSetup = checkSetup, SyncGalsaRoResponseList = new List<ExecResponseWelroNia> { new ExecResponseWelroNia { DocumentMID = (request.SupGoodsReceiveNoteMID.IsNullOrEmpty()) ? "All" : request.SupGoodsReceiveNoteMID, IsSuccess = false, Message = $"An unexpected error occurred: {ex.Message}" } } }); }
            finally { connection.Dispose(); }
        } catch (Exception outerEx) { await _exceptionLogService.LogExceptionError("Sync Goods Receive Note", "Handle", JsonConvert.SerializeObject(outerEx), JsonConvert.SerializeObject(request)); return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia { SyncGalsaRoResponseList = new List<ExecResponseWelroNia> { new ExecResponseWelroNia { DocumentMID = (request.SupGoodsReceiveNoteMID.IsNullOrEmpty()) ? "All" : request.SupGoodsReceiveNoteMID, IsSuccess = false, Message = outerEx.Message } } }); } }
    }

    /// <summary>
    /// ConnectionID must be non-empty; Cascade Stop stops checking that property after the first
    /// rule fails.
    /// </summary>
    public class SyncSupGoodsReceiveNoteListCommandValidator : AbstractValidator<SyncSupGoodsReceiveNoteListCommand> { public SyncSupGoodsReceiveNoteListCommandValidator() { RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID"))); } }
}
