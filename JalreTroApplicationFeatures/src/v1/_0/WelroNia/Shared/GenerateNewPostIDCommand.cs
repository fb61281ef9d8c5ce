/*
 * Produces a post number for a stock take or cycle count document. It first confirms the
 * connection is set up, then forces a structure sync upload. After that it runs
 * SyncDBHelper.SyncDBDateRange inside a ReadCommitted transaction scope. Errors inside the scope
 * come back as an Ok envelope with ExecResult false. Exceptions that mention an "IX_" index come
 * back as BadRequest, and all others as ServerError.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using Dapper;
using Newtonsoft.Json;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using Microsoft.Data.SqlClient;
using System.Linq;
using Microsoft.EntityFrameworkCore;

namespace JalreTro.Application.Features.v1._0.WelroNia.Shared
{
    /// <summary>
    /// DocumentType chooses the table set used below. LocationID and DocumentMID pass straight
    /// through to the date range sync.
    /// </summary>
    public class GenerateNewPostIDCommand : IRequest<Envelope<CommonResponseWelroNia>>
    {
        public string ConnectionID { get; set; }
        public string LocationID { get; set; }
        public string DocumentMID { get; set; }
        public string DocumentType { get; set; }
    }

    public class GenerateNewPostIDHandler : IRequestHandler<GenerateNewPostIDCommand, Envelope<CommonResponseWelroNia>>
    {
        private IHttpContextAccessor _httpContextAccessor;
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;
        private readonly IConfiguration _configuration;
        private readonly ExceptionLogService _exceptionLogService;

        public GenerateNewPostIDHandler(
            IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, 
            IWelroNiaService welroNiaService, IAuditService auditService,  
            IConfiguration configuration,
            ExceptionLogService exceptionLogService
            ) 
        {
            _httpContextAccessor = httpContextAccessor;
            _dbContext = dbContext;
            _welroNiaService = welroNiaService;
            _configuration = configuration;
            _exceptionLogService = exceptionLogService;
        }

        /// <summary>
        /// The setup check, the forced sync and the date range sync run in that order, each step
        /// using the connection found by the step before.
        /// </summary>
        public async Task<Envelope<CommonResponseWelroNia>> Handle(GenerateNewPostIDCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // When setup is incomplete, the handler returns Ok with the check result attached,
                // not an error. The caller can then show the setup state.
                var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(
                    new CheckWelroNiaSetupCommand() { ConnectionID = request.ConnectionID }
                );
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    return Envelope<CommonResponseWelroNia>.Result.
                        Ok(new CommonResponseWelroNia()
                        {
                            CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        });
                }

                // A completed setup with no current connection is reported as a missing database
                // connection item.
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));
                }

                // This named connection string feeds the SqlConnection opened inside the
                // transaction scope.
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                SyncResponseWelroNia syncResponse = new SyncResponseWelroNia();
                ExecResponseWelroNia execResponse = new ExecResponseWelroNia();

                JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup.CheckWelroNiaSetupResponse setupStockTakeReq = await _welroNiaService.CheckWelroNiaSetup(
                        new CheckWelroNiaSetupCommand()
                        {
                            ConnectionID = checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID
                        });
                // The structure sync is forced on the current connection's ID before any date
                // range work. Its result is kept in execResponse, which is only returned on the
                // inner error path.
                syncResponse = await _welroNiaService.SyncUpload(new SyncUploadCommand() { ConnectionID = checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, IsForceStructureSync = true});

                execResponse.SyncResponse = syncResponse;

                var postDocumentNo = "";
                // AsyncFlowOption.Enabled lets the ambient transaction follow the awaits below.
                // The scope is ReadCommitted and times out after two minutes.
                using (var tranScope = new TransactionScope(
                    TransactionScopeOption.Required,
                    new TransactionOptions
                    {
                        IsolationLevel = IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(2)
                    },
                    TransactionScopeAsyncFlowOption.Enabled))
                {
                    // The connection is opened inside the scope, so it enlists in the ambient
                    // transaction.
                    using (var sqlConnection = new SqlConnection(connectionString))
                    {
                        sqlConnection.Open();

                        try
                        {
                            // Any type other than STK or STKCYC does nothing here, yet still
                            // completes the scope and returns the success message.
                            switch (request.DocumentType)
                            {
                                case DocumentType.STK:
                                    {
                                        // The sync receives the table name, ID and MID column
                                        // names, and the connection's stock take post date range
                                        // formatted by ToDateForDB.
                                        SyncDateRangeWelroNia result = await SyncDBHelper.SyncDBDateRange(
                                            DocumentType.STK, _dbContext,
                                            "mc.StockTake",
                                            "mc.StockTakeID",
                                            "mc.StockTakeMID",
                                            checkWelroNiaSetupResponse.CurrentConnection.StockTakePostDateFrom.ToDateForDB(),
                                            checkWelroNiaSetupResponse.CurrentConnection.StockTakePostDateTo.ToDateForDB(),
                                            request.ConnectionID,
                                            request.LocationID,
                                            request.DocumentMID
                                            );

                                        // Only the first ';'-separated post number is kept. For
                                        // example, "P01;P02" gives "P01", and a null or empty
                                        // value gives "".
                                        postDocumentNo = (string.IsNullOrEmpty(result.StockTakePostNo) ? "" : result.StockTakePostNo.Split(";")[0]);
                                        // Only the STK branch records the date range result on
                                        // execResponse.
                                        execResponse.DateRangeResult = result;
                                        break;
                                    }
                                case DocumentType.STKCYC: {
                                        // The cycle count uses the same stock take post date
                                        // range, but with the cycle count table and columns.
                                        SyncDateRangeWelroNia result = await SyncDBHelper.SyncDBDateRange(
                                            DocumentType.STKCYC, _dbContext,
                                            "mc.StockTakeCycle",
                                            "mc.StockTakeCycleID",
                                            "mc.StockTakeCycleMID",
                                            checkWelroNiaSetupResponse.CurrentConnection.StockTakePostDateFrom.ToDateForDB(),
                                            checkWelroNiaSetupResponse.CurrentConnection.StockTakePostDateTo.ToDateForDB(),
                                            request.ConnectionID,
                                            request.LocationID,
                                            request.DocumentMID
                                            );

                                        postDocumentNo = (string.IsNullOrEmpty(result.StockTakePostNo) ? "" : result.StockTakePostNo.Split(";")[0]);
                                        break;
                                    }

                                default:
                                    break;
                            }

                            sqlConnection.Close();
                        }
                        catch (Exception ex)
                        {
                            // The inner error returns before Complete, so disposing the scope
                            // rolls back its work. The message is the sync error resource and the
                            // base exception message, joined by "<br/>".
                            execResponse.ExecResult = false;
                            execResponse.ResultMessage = $"{Resource.WelroNia_SyncExecError}<br/>{ex.GetBaseException().Message}";
                            return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia() {
                                SyncExecResponse = execResponse,
                            });
                        }
                    }
                    // Complete is reached only when the switch finished without throwing. Without
                    // it, the scope rolls back when disposed.
                    tranScope.Complete();
                }

                // The success envelope carries a new ExecResponseWelroNia holding only the flag
                // and the completion message.
                return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia() {
                    SyncExecResponse = 
                        new ExecResponseWelroNia() {
                            ExecResult = true,
                            ResultMessage = Resource.WelroNia_SyncCompletedMsg,
                        }
                });
            }
            catch (Exception ex) when (ex.InnerException != null && ex.InnerException.Message.Contains("IX_AcTradeCatalog1_EntityType_Code"))
            {
                // This filter names one specific unique index and sits before the general "IX_"
                // filter. Both map to the same warning.
                return Envelope<CommonResponseWelroNia>.Result.BadRequest(Resource.Warn_Cannot_Apply);
            }
            catch (Exception ex) when (ex.InnerException != null && ex.InnerException.Message.Contains("IX_"))
            {
                // Any other inner exception whose message contains "IX_" is reported as a bad
                // request, not a server error.
                return Envelope<CommonResponseWelroNia>.Result.BadRequest(Resource.Warn_Cannot_Apply);
            }
            catch (Exception ex)
            {
                // Every remaining exception is returned as a server error with its own message,
                // without being logged.
                return Envelope<CommonResponseWelroNia>.Result.ServerError(ex.Message);
            }
        }
    }
}
