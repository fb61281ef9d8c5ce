/*
 * Syncs stock-take documents by calling the WelroNia_SyncStockTakeList stored procedure through
 * Dapper on its own SqlConnection, while audit entries go through the EF application context. The
 * flow is the setup check, then a connection opened from the MultiTenantSharedDbConnection string,
 * then the procedure call with the connection ID taken from the setup result, then one audit per
 * successful row. Errors are caught in three layers: SQL errors from the procedure, any other
 * error inside the procedure-and-audit block, and an outer catch for the rest. Each layer logs the
 * serialized exception and the serialized request.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using FluentValidation;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using AppResources = JalreTro.AppResources;
using MediatR;

using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Data;
using Dapper;
using Newtonsoft.Json;
using JalreTro.Domain.Entities.WelroNia;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1._0.WelroNia.Inventory;

using Microsoft.IdentityModel.Tokens;

namespace JalreTro.Application.Features.v1_0.WelroNia.Inventory
{
    /// <summary>
    /// Checks the connection setup, runs the sync procedure and writes an audit entry for each
    /// synced document. Past the setup checks, every failure comes back as an Ok envelope holding
    /// entries with IsSuccess false, so callers must inspect SyncGalsaRoResponseList.
    /// </summary>
    public class SyncStockTakeListHandler : IRequestHandler<SyncStockTakeListCommand, Envelope<SyncResponseWelroNia>>
    {
        #region Fields
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly IApplicationDbContext dbContext;
        private readonly IWelroNiaService welroNiaService;
        private readonly IAuditService auditService;
        /// <summary>
        /// Each catch block records the serialized exception and request here, under its own title
        /// and method name.
        /// </summary>
        private readonly ExceptionLogService exceptionLogService;
        /// <summary>
        /// Configuration is read only for the connection string of the database that hosts the sync
        /// procedure.
        /// </summary>
        private readonly IConfiguration configuration;
        #endregion

        #region Constructor
        public SyncStockTakeListHandler(
            IHttpContextAccessor httpContextAccessor,
            IApplicationDbContext dbContext,
            IWelroNiaService welroNiaService,
            IAuditService auditService,
            ExceptionLogService exceptionLogService,
            IConfiguration configuration)
        {
            this.httpContextAccessor = httpContextAccessor;
            this.dbContext = dbContext;
            this.welroNiaService = welroNiaService;
            this.auditService = auditService;
            this.exceptionLogService = exceptionLogService;
            this.configuration = configuration;
        }
        #endregion

        #region Handler
        public async Task<Envelope<SyncResponseWelroNia>> Handle(SyncStockTakeListCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // The user ID becomes the actor on every audit entry written below.
                var userId = httpContextAccessor.GetUserId();

                var checkWelroNiaSetupResponse = await welroNiaService.CheckWelroNiaSetup(new()
                {
                    ConnectionID = request.ConnectionID,
                });

                // An unconfigured connection returns Ok with an empty list; callers tell this
                // apart from a sync with no results by IsWelroNiaSetup in CheckWelroNiaSetup.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    return Envelope<SyncResponseWelroNia>.Result.Ok(new SyncResponseWelroNia()
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        SyncGalsaRoResponseList = new List<ExecResponseWelroNia>()
                    });
                }

                // This BadRequest is the only non-Ok envelope the handler returns.
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<SyncResponseWelroNia>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_DBConnection), false);
                }

                // The procedure runs on a connection separate from dbContext, opened from this
                // configured connection string.
                var connStr = configuration.GetConnectionString("MultiTenantSharedDbConnection");

                using (var conn = new SqlConnection(connStr))
                {
                    await conn.OpenAsync();
                    var p = new DynamicParameters();
                    // The procedure receives the connection ID resolved by the setup check, not
                    // the raw request value.
                    p.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                    // A null or empty StockTakeMID is sent as an empty string; the error entries
                    // below label that case "All".
                    p.Add("@SelectedDocumentMID", request.StockTakeMID.IsNullOrEmpty() ? "" : request.StockTakeMID, DbType.String);

                    try
                    {
                        // commandTimeout is in seconds, so the procedure may run for up to 500
                        // seconds; Dapper maps each result row onto ExecResponseWelroNia by column
                        // name.
                        var executeList = await conn.QueryAsync<ExecResponseWelroNia>(
                            "WelroNia_SyncStockTakeList",
                            p,
                            commandType: CommandType.StoredProcedure,
                            commandTimeout: 500);

                        // The results are materialized once, so the audit loop and the response
                        // share the same list.
                        var executeListTtb = executeList.ToList();
                        foreach (var item in executeListTtb)
                        {
                            // Only rows with IsSuccess true are audited, one awaited call at a
                            // time; failed rows are returned but leave no audit entry. If an audit
                            // call throws, the generic catch below replaces the whole result list
                            // with a single error entry.
                            if (item.IsSuccess)
                            {
                                await auditService.LogAudit(dbContext, $"GalsaRo AcStockTakeM, AcStockTakeD", $"Synced", item.DocumentMID, userId);
                            }
                        }

                        return Envelope<SyncResponseWelroNia>.Result.Ok(
                            new SyncResponseWelroNia()
                            {
                                CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                                SyncGalsaRoResponseList = executeListTtb
                            });
                    }
                    catch (SqlException sqlEx)
                    {
                        // A SqlException from the procedure yields one failed entry whose
                        // DocumentMID is empty, even when a StockTakeMID was requested.
                        await exceptionLogService.LogExceptionError("Sync Stock Take - Database Error", "ExecuteSyncStockTake", JsonConvert.SerializeObject(sqlEx), JsonConvert.SerializeObject(request));
                        return Envelope<SyncResponseWelroNia>.Result.Ok(
                            new SyncResponseWelroNia()
                            {
                                CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                                SyncGalsaRoResponseList = new List<ExecResponseWelroNia>
                                {
                                    new()
                                    {
                                        DocumentMID = "",
                                        IsSuccess = false,
                                        Message = $"Database operation failed: {sqlEx.Message}"
                                    }
                                }
                            }
                        );
                    }
                    catch (Exception ex)
                    {
                        // This catch also receives failures from mapping the results or from
                        // LogAudit.
                        await exceptionLogService.LogExceptionError("Sync Stock Take", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                        return Envelope<SyncResponseWelroNia>.Result.Ok(
                            new SyncResponseWelroNia()
                            {
                                CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                                SyncGalsaRoResponseList = new List<ExecResponseWelroNia>
                                {
                                    new()
                                    {
                                        DocumentMID = request.StockTakeMID.IsNullOrEmpty() ? "All" : request.StockTakeMID,
                                        IsSuccess = false,
                                        Message = $"An unexpected error occurred: {ex.Message}"
                                    }
                                }
                            }
                        );
                    }
                }
            }
            catch (Exception ex)
            {
                // The outer catch also covers the setup check and the connection open. Its
                // response leaves CheckWelroNiaSetup unset, and the entry is labelled "All" when
                // no StockTakeMID was given.
                await exceptionLogService.LogExceptionError("Resync Stock Take", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                return Envelope<SyncResponseWelroNia>.Result.Ok(
                    new SyncResponseWelroNia()
                    {
                        SyncGalsaRoResponseList = new List<ExecResponseWelroNia>
                        {
                            new()
                            {
                                DocumentMID = request.StockTakeMID.IsNullOrEmpty() ? "All" : request.StockTakeMID,
                                IsSuccess = false,
                                Message = ex.Message
                            }
                        }
                    }
                );
            }
        }
        #endregion
    }
}
