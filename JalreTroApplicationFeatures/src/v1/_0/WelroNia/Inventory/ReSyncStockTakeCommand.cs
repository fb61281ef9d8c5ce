/*
 * Resyncs one stock take by running a stored procedure on the shared multi-tenant database, but
 * only after the given connection's setup has been confirmed. The handler asks the service for the
 * setup first. If no setup exists it returns a failed result, and if the setup has no current
 * connection it returns a bad request. Otherwise it opens a SQL connection from configuration and
 * runs the procedure with the resolved connection ID and the stock-take ID. It writes an audit
 * entry only on success and wraps the procedure's row in an OK envelope. Every caught exception is
 * logged and becomes an OK envelope with IsSuccess false, and a validator requires both request
 * fields to be non-empty.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using Microsoft.Data.SqlClient;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using System.Data;
using Newtonsoft.Json;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    #region Command and Response

    /// <summary>
    /// Request naming the connection whose setup is checked and the stock take to resync; the
    /// validator below rejects either field when empty.
    /// </summary>
    public class ReSyncStockTakeCommand : IRequest<Envelope<CommonResponseWelroNia>>
    {
        #region Properties

        public string ConnectionID { get; set; }
        public string StockTakeMID { get; set; }

        #endregion Properties
    }

    public class ReSyncStockTakeHandler : IRequestHandler<ReSyncStockTakeCommand, Envelope<CommonResponseWelroNia>>
    {
        #region Variables

        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;
        private readonly IAuditService _auditService;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;

        #endregion Variables
        #region Constructors

        public ReSyncStockTakeHandler(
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

        #endregion Constructors

        #region Methods Implementation
        /// <summary>
        /// Only a setup without a current connection produces a BadRequest envelope. Every other
        /// failure, including caught exceptions, returns Ok with IsSuccess false inside Response,
        /// so callers must read Response.IsSuccess rather than the envelope status.
        /// </summary>
        public async Task<Envelope<CommonResponseWelroNia>> Handle(ReSyncStockTakeCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // The user ID is read up front and used only as the actor of the audit entry
                // written after a successful run.
                var updateBy = _httpContextAccessor.GetUserId();

                // Check if welronia connection is available
                var checkStock = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });
                var welroNiaSetup = checkStock;

                // A missing setup is still reported as Ok, and the setup object is returned
                // alongside the failure message so the caller can see what the check found.
                if (!welroNiaSetup.IsWelroNiaSetup)
                {
                    return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                    {
                        CheckWelroNiaSetup = welroNiaSetup,
                        Response = new ExecResponseWelroNia
                        {
                            DocumentMID = request.StockTakeMID,
                            IsSuccess = false,
                            Message = string.Format(Resource.Item_NotFound, Resource.WelroNia_SysSetup)
                        }
                    });
                }

                // This check runs after IsWelroNiaSetup, so it applies only to a setup that
                // exists. Without it, reading AcWelroNiaConnectionID below would throw, and the
                // outer catch would report a bare exception message instead.
                if (welroNiaSetup.CurrentConnection == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }

                // Store procedure for ReSync Stock Take to welronia and tenant database
                var sqlTenantConnection = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

                // The using declaration disposes the connection when the method exits, including
                // the returns inside the catch blocks below.
                using var connection = new Microsoft.Data.SqlClient.SqlConnection(sqlTenantConnection);
                await connection.OpenAsync();

                var sql_dynaAcCompany = new DynamicParameters();

                // The connection ID comes from the resolved setup's AcWelroNiaConnectionID, not
                // directly from request.ConnectionID.
                sql_dynaAcCompany.Add("@ConnectionID", welroNiaSetup.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                // Both parameters are sent as strings; the stock-take ID passes through unchanged
                // from the request.
                sql_dynaAcCompany.Add("@SelectedDocumentMID", request.StockTakeMID, DbType.String);

                ExecResponseWelroNia execResponse;

                try
                {
                    // Only the first row of the procedure's result is read, and its columns are
                    // mapped by name onto ExecResponseWelroNia. The 500-second command timeout
                    // gives a long-running resync far more time than the client's default.
                    execResponse = await connection.QueryFirstOrDefaultAsync<ExecResponseWelroNia>(
                   "WelroNia_ReSyncStockTake",
                   sql_dynaAcCompany,
                   commandTimeout: 500,
                   commandType: CommandType.StoredProcedure);

                    // Handle null response
                    if (execResponse == null)
                    {
                        // An empty result set is treated as a failure, so the code below never has
                        // to handle a null response.
                        execResponse = new ExecResponseWelroNia
                        {
                            DocumentMID = request.StockTakeMID,
                            IsSuccess = false,
                            Message = "No response received from the stored procedure."
                        };
                    }

                    // The audit entry is written only when the procedure itself reports success; a
                    // failed or empty result leaves no audit record.
                    if (execResponse.IsSuccess == true)
                    {
                        // The whole request is serialized as the audit payload, keyed by the
                        // stock-take ID.
                        await _auditService.LogAudit(_dbContext, "GalsaRo AcStockTakeM, AcStockTakeD", "Resynced", request.StockTakeMID, updateBy, JsonConvert.SerializeObject(request));
                    }

                    var response = new CommonResponseWelroNia
                    {
                        CheckWelroNiaSetup = welroNiaSetup,
                        Response = execResponse
                    };

                    // If all checkings pass
                    return Envelope<CommonResponseWelroNia>.Result.Ok(response);
                }
                catch (SqlException sqlEx)
                {
                    // Handle specific SQL exceptions
                    await _exceptionLogService.LogExceptionError("Resync Stock Take - Database Error", "ExecuteStockTakeReSync", JsonConvert.SerializeObject(sqlEx), JsonConvert.SerializeObject(request));
                    // SqlException covers errors raised inside the procedure and command timeouts.
                    // This catch must come before the general one, or it would never be reached.
                    return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                    {
                        CheckWelroNiaSetup = welroNiaSetup,
                        Response = new ExecResponseWelroNia
                        {
                            DocumentMID = request.StockTakeMID,
                            IsSuccess = false,
                            Message = $"Database operation failed: {sqlEx.Message}"
                        }
                    });
                }
                catch (Exception ex)
                {
                    // Handle other exceptions
                    await _exceptionLogService.LogExceptionError("Resync Stock Take", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    // Any other exception inside the inner try lands here, such as a row that
                    // fails to map or an audit write that throws. When the audit write throws, the
                    // result reports IsSuccess false even though the procedure itself ran
                    // successfully.
                    return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                    {
                        CheckWelroNiaSetup = welroNiaSetup,
                        Response = new ExecResponseWelroNia
                        {
                            DocumentMID = request.StockTakeMID,
                            IsSuccess = false,
                            Message = $"An unexpected error occurred: {ex.Message}"
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                // Reached when the setup check or opening the connection throws.
                // CheckWelroNiaSetup is left unset because the setup may not have been resolved
                // yet.
                await _exceptionLogService.LogExceptionError("Resync Stock Take", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));

                // Unlike the inner catches, the raw exception message is returned with no prefix.
                return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                {
                    Response = new ExecResponseWelroNia
                    {
                        DocumentMID = request.StockTakeMID,
                        IsSuccess = false,
                        Message = ex.Message
                    }
                });
            }
        }

        #endregion Methods Implementation
    }

    /// <summary>
    /// Validation rules for the request. With CascadeMode.Stop and a single NotEmpty check per
    /// property, each field yields at most one error message.
    /// </summary>
    public class ReSyncStockTakeCommandValidator : AbstractValidator<ReSyncStockTakeCommand>
    {
        public ReSyncStockTakeCommandValidator()
        {
            // The message is built lazily by inserting the configuration-ID resource text,
            // followed by " ID", into the Item_IsRequired template.
            RuleFor(v => v.ConnectionID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

            // Same pattern for the stock-take ID, with " MID" appended to the stock-take resource
            // text.
            RuleFor(v => v.StockTakeMID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_StockTake, " MID")));
        }
    }

    #endregion Command and Response
}
