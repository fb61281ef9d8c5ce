/*
 * Re-synchronises one customer delivery order by running the stored procedure
 * WelroNia_ReSyncCusDeliveryOrder on the shared multi-tenant database through Dapper. The
 * validator requires a non-empty ConnectionID and CusDeliveryOrderMID. The handler checks the
 * connection's setup, then opens a SqlConnection inside a ReadCommitted transaction scope and maps
 * the first row the procedure returns onto ExecResponseWelroNia. It commits only when that row
 * exists and no exception is raised. A reported success also writes an audit entry before the
 * commit. Errors inside the scope are turned into a failed response body, while errors outside it
 * are logged and returned as a server error.
 */
using FluentValidation;
using FluentValidation.Results;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.WelroNia;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using Microsoft.Extensions.Configuration;
using Dapper;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using JalreTro.Application.Common.Services;

namespace JalreTro.Application.Features.v1._0.WelroNia.Customer
{
    /// <summary>
    /// ConnectionID is used only to check the setup, while CusDeliveryOrderMID is passed to the
    /// stored procedure as the selected document.
    /// </summary>
    public class ReSyncCusDeliveryOrderCommand : IRequest<Envelope<CommonResponseWelroNia>>
    {
        public string ConnectionID { get; set; }
        public string CusDeliveryOrderMID { get; set; }
    }

    public class ReSyncCusDeliveryOrderCommandValidator : AbstractValidator<ReSyncCusDeliveryOrderCommand>
    {
        /// <summary>
        /// These are the same two required-field rules, with the same messages, as the delete
        /// command's validator.
        /// </summary>
        public ReSyncCusDeliveryOrderCommandValidator()
        {
            RuleFor(v => v.ConnectionID)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));
            RuleFor(v => v.CusDeliveryOrderMID)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_DeliveryOrder, " MID")));
        }
    }

    public class ReSyncCusDeliveryOrderHandler : IRequestHandler<ReSyncCusDeliveryOrderCommand, Envelope<CommonResponseWelroNia>>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;
        private readonly IAuditService _auditService;
        /// <summary>
        /// The exception log service is used only by the outer catch, so errors caught inside the
        /// transaction block are not logged through it.
        /// </summary>
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;

        public ReSyncCusDeliveryOrderHandler(
            IHttpContextAccessor httpContextAccessor,
            IApplicationDbContext dbContext,
            IWelroNiaService welroNiaService,
            IAuditService auditService,
            ExceptionLogService exceptionLogService,
            IConfiguration configuration
        )
        {
            _httpContextAccessor = httpContextAccessor;
            _dbContext = dbContext;
            _welroNiaService = welroNiaService;
            _auditService = auditService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        public async Task<Envelope<CommonResponseWelroNia>> Handle(ReSyncCusDeliveryOrderCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // The user id is captured up front and used only when the procedure reports
                // success.
                var userId = _httpContextAccessor.GetUserId();
                var checkWelroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
                {
                    ConnectionID = request.ConnectionID
                });

                // As with delete, a missing setup returns Ok with IsSuccess false rather than an
                // error status.
                if (!checkWelroNiaSetup.IsWelroNiaSetup)
                {
                    return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetup,
                        Response = new ExecResponseWelroNia
                        {
                            DocumentMID = request.CusDeliveryOrderMID,
                            IsSuccess = false,
                            Message = string.Format(Resource.Item_NotFound, Resource.WelroNia_SysSetup)
                        }
                    });
                }

                if (checkWelroNiaSetup.CurrentConnection == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));
                }

                // This initial value is always replaced, either by the procedure's row or by the
                // inner catch, before it is returned.
                var execResponse = new ExecResponseWelroNia();
                // The procedure runs on the connection string named MultiTenantSharedDbConnection,
                // not through _dbContext's connection.
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                // The scope uses Required, so it joins an ambient transaction if one exists; its
                // timeout caps that transaction at five minutes.
                using (var tranScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions()
                {
                    IsolationLevel = IsolationLevel.ReadCommitted,
                    Timeout = TimeSpan.FromMinutes(5)
                }, TransactionScopeAsyncFlowOption.Enabled))
                {
                    //Transaction start
                    using (var sqlConnection = new SqlConnection(connectionString))
                    {
                        try
                        {
                            // Opening the connection inside the scope enlists it in the ambient
                            // transaction, so the procedure's work commits only when Complete is
                            // called.
                            sqlConnection.Open();

                            var sql = "EXEC WelroNia_ReSyncCusDeliveryOrder @ConnectionID, @SelectedDocumentMID";
                            var parameters = new DynamicParameters();
                            // The procedure receives the ID from the resolved current connection,
                            // not the raw request value.
                            parameters.Add("@ConnectionID", checkWelroNiaSetup.CurrentConnection.AcWelroNiaConnectionID, System.Data.DbType.String);
                            parameters.Add("@SelectedDocumentMID", request.CusDeliveryOrderMID, System.Data.DbType.String);

                            // The first row the procedure returns is mapped onto
                            // ExecResponseWelroNia by column name. commandTimeout is in seconds,
                            // so 500 allows about 8 minutes 20 seconds.
                            var spResponse = await sqlConnection.QueryFirstOrDefaultAsync<ExecResponseWelroNia>(sql, parameters, commandTimeout: 500);
                            // A procedure that returns no row yields a server error, and leaving
                            // the using block here without Complete rolls back the transaction.
                            if (spResponse == null)
                            {
                                return Envelope<CommonResponseWelroNia>.Result.ServerError(Resource.General_ErrorTryAgain, true);
                            }

                            execResponse = spResponse;
                            // The audit is written only when the procedure reports success, and
                            // before Complete, so it shares the scope's outcome.
                            if (spResponse.IsSuccess)
                            {
                                await _auditService.LogAudit(_dbContext, "GalsaRo AcCusDeliveryOrderM, D", "Resynced", request.CusDeliveryOrderMID, userId, JsonConvert.SerializeObject(request));
                            }

                            sqlConnection.Close();
                            // Complete is called whether IsSuccess is true or false, so any work
                            // the procedure did while reporting failure is still committed.
                            tranScope.Complete();
                        }
                        catch (Exception ex)
                        {
                            // IsSuccess keeps its default of false here. Complete was not reached,
                            // so the scope rolls back and the exception message goes to the caller
                            // in the body.
                            execResponse = new ExecResponseWelroNia { DocumentMID = request.CusDeliveryOrderMID, Message = ex.Message };
                        }
                    }
                    //Transaction End
                }

                var response = new CommonResponseWelroNia
                {
                    CheckWelroNiaSetup = checkWelroNiaSetup,
                    Response = execResponse
                };
                // This Ok result covers success, a failure reported by the procedure, and an
                // exception caught inside the scope; Response.IsSuccess tells them apart.
                return Envelope<CommonResponseWelroNia>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // This catches errors outside the inner try, such as the setup check or failures
                // raised while the scope is disposed. Both the exception and the request are
                // serialized into the log.
                await _exceptionLogService.LogExceptionError("Resync Delivery Order", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                return Envelope<CommonResponseWelroNia>.Result.ServerError(ex.Message, true);
            }
        }
    }
}
