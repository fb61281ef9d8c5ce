/*
 * Re-synchronises one stock transfer by calling a stored procedure through Dapper on a connection
 * string read from configuration, rather than through the EF context. The handler runs the same
 * setup and connection checks as the delete handler and passes the resolved connection ID and the
 * document ID to the procedure. The procedure's first result row becomes the ExecResponseWelroNia
 * returned to the caller. An audit entry is written only when that row reports success. Exceptions
 * are logged through ExceptionLogService and returned as Ok envelopes with IsSuccess false, so
 * callers must read Response.IsSuccess rather than the envelope status.
 */
using Dapper;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.WelroNia;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    /// <summary>
    /// MediatR request for a resync; ConnectionID is used only for the setup check, while
    /// StockTransferMID becomes the procedure's selected document and the DocumentMID of every
    /// response.
    /// </summary>
    public class ReSyncStockTransferCommand : IRequest<Envelope<CommonResponseWelroNia>>
    {
        public string ConnectionID { get; set; }
        public string StockTransferMID { get; set; }
    }
    public class ReSyncStockTransferHandler : IRequestHandler<ReSyncStockTransferCommand, Envelope<CommonResponseWelroNia>>
    {
        private IHttpContextAccessor _httpContextAccessor;
        private IApplicationDbContext _applicationDbContext;
        private IWelroNiaService _welroNiaService;
        private IAuditService _auditService;
        /// <summary>
        /// Used in every catch block to record the serialized exception and request before a
        /// failure response is returned.
        /// </summary>
        private ExceptionLogService _exceptionLogService;
        /// <summary>
        /// Read only for the shared multi-tenant connection string that reaches the stored
        /// procedure.
        /// </summary>
        private Microsoft.Extensions.Configuration.IConfiguration _configuration;
        public ReSyncStockTransferHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService, IAuditService auditService, ExceptionLogService exceptionLogService, Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            _httpContextAccessor = httpContextAccessor;
            _applicationDbContext = dbContext;
            _welroNiaService = welroNiaService;
            _auditService = auditService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        /// <summary>
        /// Apart from the missing-connection case, which returns BadRequest, every outcome here,
        /// failures included, comes back as an Ok envelope.
        /// </summary>
        public async Task<Envelope<CommonResponseWelroNia>> Handle(ReSyncStockTransferCommand request, CancellationToken cancellationToken)
        {
            try
            {
                string userId = _httpContextAccessor.GetUserId();
                CheckWelroNiaSetupResponse checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia { CheckWelroNiaSetup = checkWelroNiaSetupResponse, Response = new ExecResponseWelroNia { DocumentMID = request.StockTransferMID, IsSuccess = false, Message = string.Format(Resource.Item_NotFound, Resource.WelroNia_SysSetup) } });
                }
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }
                // A missing entry yields null, and opening the connection then throws into the
                // outer catch.
                string ConnectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

                using (var connection = new SqlConnection(ConnectionString))
                {
                    // The open happens before the inner try, so a failed open goes to the outer
                    // catch, whose response carries no CheckWelroNiaSetup.
                    await connection.OpenAsync();

                    var parameters = new Dapper.DynamicParameters();
                    // The procedure receives the ID of the connection the setup check resolved,
                    // not request.ConnectionID itself; both parameters are sent as strings with no
                    // fixed size.
                    parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, System.Data.DbType.String, null);
                    parameters.Add("@SelectedDocumentMID", request.StockTransferMID, System.Data.DbType.String, null);

                    try
                    {
                        // Dapper maps the first row's columns onto ExecResponseWelroNia by name
                        // and returns null when the procedure yields no rows; the timeout is 500
                        // seconds.
                        var response = await connection.QueryFirstOrDefaultAsync<ExecResponseWelroNia>(
                            "WelroNia_ReSyncStockTransfer",
                            parameters,
                            commandTimeout: 500,
                            commandType: System.Data.CommandType.StoredProcedure);

                        // A missing row is turned into an explicit failure so the IsSuccess check
                        // below never dereferences null.
                        if (response == null)
                        {
                            response = new ExecResponseWelroNia { DocumentMID = request.StockTransferMID, IsSuccess = false, Message = "No response received from the stored procedure." };
                        }
                        if (response.IsSuccess)
                        {
                            // Because the audit call sits inside the inner try, an exception here
                            // is caught below and reported as a failed resync even though the
                            // procedure has already run.
                            await _auditService.LogAudit(_applicationDbContext, "GalsaRo AcStockTransferM, AcStockTransferD", "Resynced", request.StockTransferMID, userId, Newtonsoft.Json.JsonConvert.SerializeObject(request));
                        }

                        CommonResponseWelroNia stockTakeResponse = new CommonResponseWelroNia { CheckWelroNiaSetup = checkWelroNiaSetupResponse, Response = response };
                        return Envelope<CommonResponseWelroNia>.Result.Ok(stockTakeResponse);
                    }
                    catch (SqlException x)
                    {
                        // SQL errors, including a command timeout, are logged with the whole
                        // exception serialized, and their message is returned prefixed so the
                        // caller can tell them from other failures.
                        await _exceptionLogService.LogExceptionError("Resync Stock Take - Database Error", "ExecuteStockTransferReSync", Newtonsoft.Json.JsonConvert.SerializeObject(x), Newtonsoft.Json.JsonConvert.SerializeObject(request));
                        return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia { CheckWelroNiaSetup = checkWelroNiaSetupResponse, Response = new ExecResponseWelroNia { DocumentMID = request.StockTransferMID, IsSuccess = false, Message = "Database operation failed: " + x.Message } });
                    }
                    catch (Exception x)
                    {
                        // Catches everything else from the call, the mapping or the audit; C#
                        // requires this general catch to follow the more specific SqlException
                        // one.
                        await _exceptionLogService.LogExceptionError("Resync Stock Take", "Handle", Newtonsoft.Json.JsonConvert.SerializeObject(x), Newtonsoft.Json.JsonConvert.SerializeObject(request));
                        return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia { CheckWelroNiaSetup = checkWelroNiaSetupResponse, Response = new ExecResponseWelroNia { DocumentMID = request.StockTransferMID, IsSuccess = false, Message = "An unexpected error occurred: " + x.Message } });
                    }
                }
            }
            catch (Exception x)
            {
                await _exceptionLogService.LogExceptionError("Resync Stock Take", "Handle", Newtonsoft.Json.JsonConvert.SerializeObject(x), Newtonsoft.Json.JsonConvert.SerializeObject(request));
                // No CheckWelroNiaSetup is attached here, since the failure may have happened
                // before or during the setup check itself.
                return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia { Response = new ExecResponseWelroNia { DocumentMID = request.StockTransferMID, IsSuccess = false, Message = x.Message } });
            }
        }
    }
}
