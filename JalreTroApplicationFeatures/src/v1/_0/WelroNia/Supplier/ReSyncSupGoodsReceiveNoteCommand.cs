/*
 * Re-syncs one supplier goods receive note by running a stored procedure through Dapper on the
 * database named by the MultiTenantSharedDbConnection connection string. The handler first checks
 * setup through IWelroNiaService. It then opens its own SqlConnection inside a ReadCommitted
 * TransactionScope with a five-minute timeout and reads the first row the procedure returns. That
 * row becomes the response, and an audit entry is written only when the row reports IsSuccess.
 * Exceptions inside the re-sync block are logged through ExceptionLogService and returned in an Ok
 * envelope with their message. Exceptions outside that block become ServerError.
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
using System;
using System.Data;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
    public class ReSyncSupGoodsReceiveNoteCommand : IRequest<Envelope<CommonResponseWelroNia>>
    {
        public string ConnectionID { get; set; }
        public string SupGoodsReceiveNoteMID { get; set; }
    }

    public class ReSyncSupGoodsReceiveNoteHandler : IRequestHandler<ReSyncSupGoodsReceiveNoteCommand, Envelope<CommonResponseWelroNia>>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;
        private readonly IAuditService _auditService;
        /// <summary>
        /// This is a concrete service rather than an interface, and it is used only for exceptions
        /// raised inside the re-sync block.
        /// </summary>
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;

        public ReSyncSupGoodsReceiveNoteHandler(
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

        public async Task<Envelope<CommonResponseWelroNia>> Handle(ReSyncSupGoodsReceiveNoteCommand request, CancellationToken cancellationToken)
        {
            try
            {
                string userId = _httpContextAccessor.GetUserId();

                var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
                {
                    ConnectionID = request.ConnectionID
                });
                // As in the delete handler, a missing setup is an Ok envelope with IsSuccess
                // false, not an error status.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        Response = new ExecResponseWelroNia
                        {
                            DocumentMID = request.SupGoodsReceiveNoteMID,
                            IsSuccess = false,
                            Message = string.Format(Resource.Item_NotFound, Resource.WelroNia_SysSetup)
                        }
                    });
                }

                // A setup without a resolved current connection stops here, before any database
                // work.
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }

                // This starts empty and is replaced either by the procedure's row or by an error
                // response; whichever is assigned last goes to the caller.
                ExecResponseWelroNia execResponse = new ExecResponseWelroNia();

                // The target database comes from this configuration key, while the connection ID
                // only travels to the procedure as a parameter.
                string connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

                try
                {
                    // The scope timeout of five minutes equals 300 seconds, which is shorter than
                    // the 500-second command timeout given to the query below.
                    TransactionOptions txOptions = new TransactionOptions
                    {
                        IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(5)
                    };

                    //perform re-sync
                    using (var tranScope = new TransactionScope(TransactionScopeOption.Required, txOptions, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        // The connection is opened inside the scope so that SqlClient enlists it
                        // in the ambient transaction.
                        using (SqlConnection conn = new SqlConnection(connectionString))
                        {
                            conn.Open();
                            // Only the first returned row is read. Its columns are mapped by name
                            // onto ExecResponseWelroNia.
                            string sql = "EXEC WelroNia_ReSyncSupGoodsReceiveNote @ConnectionID, @SelectedDocumentMID";

                            DynamicParameters parameters = new DynamicParameters();
                            // The connection ID comes from the resolved CurrentConnection, not
                            // straight from the request; both values are sent as strings.
                            parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                            parameters.Add("@SelectedDocumentMID", request.SupGoodsReceiveNoteMID, DbType.String);

                            // Dapper maps the first row's columns onto ExecResponseWelroNia by
                            // name, and a procedure that returns no rows yields null.
                            var spResponse = await conn.QueryFirstOrDefaultAsync<ExecResponseWelroNia>(sql, parameters, commandTimeout: 500);

                            if (spResponse == null)
                            {
                                // Returning here skips Complete, so the scope rolls back whatever
                                // the procedure did, and the caller gets a generic try-again
                                // message.
                                return Envelope<CommonResponseWelroNia>.Result.ServerError(Resource.General_ErrorTryAgain, true);
                            }

                            execResponse = spResponse;

                            // A row with IsSuccess false is still returned to the caller as it is,
                            // just without an audit entry.
                            if (spResponse.IsSuccess)
                            {
                                //log Audit for tracing
                                await _auditService.LogAudit(_dbContext, "GalsaRo AcSupGoodsReceiveNoteM, D", "Resynced", request.SupGoodsReceiveNoteMID, userId, JsonConvert.SerializeObject(request));
                            }

                            conn.Close();
                            // Complete is reached whenever the procedure returned a row, whether
                            // or not it reported success, and the commit happens when the scope is
                            // disposed.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // IsSuccess is not set here and keeps whatever default ExecResponseWelroNia
                    // gives it. The exception message reaches the caller inside an Ok envelope.
                    execResponse = new ExecResponseWelroNia
                    {
                        DocumentMID = request.SupGoodsReceiveNoteMID,
                        Message = ex.Message
                    };

                    // Both the exception and the request are serialized to JSON for the log entry.
                    await _exceptionLogService.LogExceptionError("Resync Good Receive Note", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                }

                CommonResponseWelroNia response = new CommonResponseWelroNia
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    Response = execResponse
                };

                // This Ok is reached for procedure success, for procedure-reported failure and for
                // caught re-sync exceptions alike.
                return Envelope<CommonResponseWelroNia>.Result.Ok(response);
            }
            catch (Exception exp)
            {
                // This catch handles exceptions outside the inner block, such as those from
                // reading the user ID or from the setup check.
                return Envelope<CommonResponseWelroNia>.Result.ServerError(exp.Message, true);
            }
        }
    }

    public class ReSyncSupGoodsReceiveNoteCommandValidator : FluentValidation.AbstractValidator<ReSyncSupGoodsReceiveNoteCommand>
    {
        public ReSyncSupGoodsReceiveNoteCommandValidator()
        {
            // These rules match the delete validator: both IDs must be non-empty, and Stop ends
            // the checks on a property at its first failure.
            RuleFor(v => v.ConnectionID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

            RuleFor(v => v.SupGoodsReceiveNoteMID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_GReceiveN, " MID")));
        }
    }
}
