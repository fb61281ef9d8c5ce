/*
 * Re-synchronises one supplier goods-receive record by running a stored procedure on the shared
 * multi-tenant database and returning the procedure's own result row. After the same setup and
 * connection checks as the delete, the handler opens a SqlConnection through Dapper inside a
 * five-minute read-committed transaction scope. It calls the procedure with the connection ID from
 * the setup result and the requested MID, and writes an audit entry only when the procedure
 * reports success. Failures in that block are logged and folded into an Ok envelope carrying the
 * exception message, while errors before it become a ServerError envelope.
 */
using Dapper;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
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
using System.Data;
using System.Transactions;
using Microsoft.Data.SqlClient;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
    /// <summary>
    /// Command class
    /// </summary>
    public class ReSyncSupGoodsReceiveRecordCommand : IRequest<Envelope<CommonResponseWelroNia>>
    {
        public string ConnectionID { get; set; }
        public string SupGoodsReceiveRecordMID { get; set; }
    }

    /// <summary>
    /// Handler class
    /// </summary>
    public class ReSyncSupGoodsReceiveRecordHandler : IRequestHandler<ReSyncSupGoodsReceiveRecordCommand, Envelope<CommonResponseWelroNia>>
    {
        private readonly IHttpContextAccessor _contextAccessor;
        private readonly IApplicationDbContext _context;
        private readonly IWelroNiaService __welroNiaService;
        private readonly IAuditService _auditService;
        /// <summary>
        /// Used only by the inner catch, to record the exception together with the serialized
        /// request.
        /// </summary>
        private readonly ExceptionLogService _exceptionLogService;
        /// <summary>
        /// Supplies the MultiTenantSharedDbConnection connection string. The procedure runs over
        /// that connection, not through _context.
        /// </summary>
        private readonly IConfiguration _configuration;

        public ReSyncSupGoodsReceiveRecordHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService, IAuditService auditService, ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            _contextAccessor = httpContextAccessor;
            _context = dbContext;
            __welroNiaService = welroNiaService;
            _auditService = auditService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        public async Task<Envelope<CommonResponseWelroNia>> Handle(ReSyncSupGoodsReceiveRecordCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var userId = _contextAccessor.GetUserId();

                //Get WelroNia Setup
                var isWelroNiaSetup = await __welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });
                if (!isWelroNiaSetup.IsWelroNiaSetup)
                {
                    return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                    {
                        CheckWelroNiaSetup = isWelroNiaSetup,
                        Response = new ExecResponseWelroNia
                        {
                            DocumentMID = request.SupGoodsReceiveRecordMID,
                            IsSuccess = false,
                            Message = String.Format(Resource.Item_NotFound, Resource.WelroNia_SysSetup),
                        },
                    });
                }

                if (isWelroNiaSetup.CurrentConnection == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(String.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }

                // Every path that reaches the response below overwrites this value, either with
                // the procedure's row or with the error built in the catch.
                var execResponse = new ExecResponseWelroNia();

                var multiTenantSharedDbConnection = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

                try
                {
                    // The scope is required, read-committed and times out after five minutes, and
                    // async flow keeps it alive across the awaits inside. The SqlConnection is
                    // opened within the scope so that it can enlist in the ambient transaction.
                    using (TransactionScope tranScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(5) }, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (SqlConnection sqlConnection = new SqlConnection(multiTenantSharedDbConnection))
                        {
                            sqlConnection.Open();

                            string getSupGoodsReceiveRecordSql = "EXEC WelroNia_ReSyncSupGoodsReceiveRecord @ConnectionID, @SelectedDocumentMID";

                            var supGoodsReceiveRecordParameters = new DynamicParameters();
                            // The connection ID is taken from the setup result, not from the
                            // request, so the procedure receives the ID as the setup check
                            // resolved it.
                            supGoodsReceiveRecordParameters.Add("@ConnectionID", isWelroNiaSetup.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                            supGoodsReceiveRecordParameters.Add("@SelectedDocumentMID", request.SupGoodsReceiveRecordMID, DbType.String);

                            // commandTimeout is in seconds, so 500 gives the procedure 8 minutes
                            // 20 seconds, which is longer than the scope's five-minute timeout.
                            var spResponse = await sqlConnection.QueryFirstOrDefaultAsync<ExecResponseWelroNia>(getSupGoodsReceiveRecordSql, supGoodsReceiveRecordParameters, commandTimeout: 500) ?? null;
                            // With no result row, returning from inside the using blocks disposes
                            // the scope without Complete, so whatever the procedure changed is
                            // rolled back.
                            if (spResponse == null)
                            {
                                return Envelope<CommonResponseWelroNia>.Result.ServerError(Resource.General_ErrorTryAgain, true);
                            }

                            execResponse = spResponse;

                            // The audit goes through _context inside this scope. A
                            // procedure-reported failure skips the audit but is still returned as
                            // Ok, carrying its own IsSuccess and message.
                            if (spResponse.IsSuccess == true)
                            {
                                await _auditService.LogAudit(_context, "GalsaRo AcSupGoodsReceiveRecordM, D", "Resynced", request.SupGoodsReceiveRecordMID, userId, JsonConvert.SerializeObject(request));
                            }

                            sqlConnection.Close();
                            // Complete is reached for success and for a procedure-reported failure
                            // alike, so both commit.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // IsSuccess is left unset here. The DocumentMID and the exception message
                    // identify the record that failed.
                    execResponse = new ExecResponseWelroNia
                    {
                        DocumentMID = request.SupGoodsReceiveRecordMID,
                        Message = ex.Message
                    };

                    // The using blocks have already disposed the scope, so this log write is not
                    // part of the rolled-back transaction.
                    await _exceptionLogService.LogExceptionError("Resync Good Receive Record", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                }

                var response = new CommonResponseWelroNia
                {
                    CheckWelroNiaSetup = isWelroNiaSetup,
                    Response = execResponse,
                };

                return Envelope<CommonResponseWelroNia>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Reached for errors outside the inner try, such as the user lookup, the setup
                // check or the exception logging itself.
                return Envelope<CommonResponseWelroNia>.Result.ServerError(ex.Message, true);
            }
        }
    }

    /// <summary>
    /// Validator class
    /// </summary>
    public class ReSyncSupGoodsReceiveRecordCommandValidator : AbstractValidator<ReSyncSupGoodsReceiveRecordCommand>
    {
        public ReSyncSupGoodsReceiveRecordCommandValidator()
        {
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
                                          .NotEmpty().WithMessage(m => String.Format(Resource.Item_IsRequired, String.Format(Resource.Company_GalsaroConfigurationID, " ID")));

            RuleFor(v => v.SupGoodsReceiveRecordMID).Cascade(CascadeMode.Stop)
                                          .NotEmpty().WithMessage(m => String.Format(Resource.Item_IsRequired, String.Format(Resource.WelroNia_GReceiveN, " MID")));
        }
    }
}
