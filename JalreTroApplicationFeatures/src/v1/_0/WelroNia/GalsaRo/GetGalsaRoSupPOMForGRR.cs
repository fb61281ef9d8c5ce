/*
 * Reads one supplier purchase order header for goods receipt, after first asking the integration
 * service whether the given connection is set up. The query carries two IDs, and the validator
 * requires both to be non-empty. The handler's steps are in a fixed order: the setup check, then a
 * null check on the resolved connection, then a stored-procedure read inside a transaction scope,
 * then a response stamped in UTC. The four outcomes are Ok with an empty master, BadRequest for a
 * missing connection, ServerError for any exception, and Ok with the read result.
 */
using FluentValidation;
using MediatR;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using System;
using Dapper;
using System.Threading;
using System.Threading.Tasks;

using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Services;

using Microsoft.Extensions.Configuration;
using JalreTro.AppResources;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Transactions;
using Newtonsoft.Json;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    /// <summary>
    /// ConnectionID feeds only the setup check. PurchaseOrderMID is passed unchanged to the stored
    /// procedure.
    /// </summary>
    public class GetGalsaRoSupPurchaseOrderMForGRRQuery : IRequest<Envelope<GetGalsaRoSupPurchaseOrderMForGRRResponse>>
    {
        public string ConnectionID { get; set; }
        public string PurchaseOrderMID { get; set; }
    }

    public class GetGalsaRoSupPurchaseOrderMForGRRResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        /// <summary>
        /// This stays at DateTime.MinValue on the not-set-up path. It is set to UtcNow only after a
        /// read that did not throw.
        /// </summary>
        public DateTime SyncedDate { get; set; }
        public GalsaRoSupPOMForGRR SupPOMasterForGRR { get; set; } = new GalsaRoSupPOMForGRR();
        /// <summary>
        /// Callers should test IsMasterFound, not the master object. The master can be null when no
        /// row matched, or an empty default instance when setup is missing.
        /// </summary>
        public bool IsMasterFound { get; set; } = false;
    }

    public class GetGalsaRoSupPurchaseOrderMForGRRQueryValidator : AbstractValidator<GetGalsaRoSupPurchaseOrderMForGRRQuery>
    {
        public GetGalsaRoSupPurchaseOrderMForGRRQueryValidator()
        {
            // Each message formats a resource label with a suffix such as " ID" and wraps it in
            // the Item_IsRequired template.
            RuleFor(v => v.ConnectionID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
            RuleFor(v => v.PurchaseOrderMID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_PurchaseOrder, " MID")));
        }
    }

    /// <summary>
    /// Returns the purchase order header used for goods receipt. The outcomes for setup and
    /// connection follow the same order as the line-list query.
    /// </summary>
    public class GetGalsaRoSupPurchaseOrderMForGRRHandler : IRequestHandler<GetGalsaRoSupPurchaseOrderMForGRRQuery, Envelope<GetGalsaRoSupPurchaseOrderMForGRRResponse>>
    {
        private readonly IWelroNiaService welroNiaService;
        private readonly ExceptionLogService exceptionLogService;
        private readonly IConfiguration configuration;

        public GetGalsaRoSupPurchaseOrderMForGRRHandler(IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            this.welroNiaService = welroNiaService; this.exceptionLogService = exceptionLogService;
            this.configuration = configuration;
        }

        public async Task<Envelope<GetGalsaRoSupPurchaseOrderMForGRRResponse>> Handle(GetGalsaRoSupPurchaseOrderMForGRRQuery request, CancellationToken cancellationToken)
        {
            ObjectHelper objH = new ObjectHelper();

            try
            {
                // The raw request ConnectionID goes in here. Later steps use only the connection
                // this check resolves.
                var checkWelroNiaSetupResponse = await this.welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });
                // When the integration is not set up, the result is Ok with an empty master,
                // IsMasterFound false and a default SyncedDate.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    var result = new GetGalsaRoSupPurchaseOrderMForGRRResponse 
                    { 
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        SupPOMasterForGRR = new GalsaRoSupPOMForGRR()
                    };
                    return Envelope<GetGalsaRoSupPurchaseOrderMForGRRResponse>.Result.Ok(result);
                }

                // This check must come before the parameters are built, because building them
                // dereferences CurrentConnection.
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<GetGalsaRoSupPurchaseOrderMForGRRResponse>.Result.BadRequest(
                         string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), IsShowContactSupport: false);
                }

                GalsaRoSupPOMForGRR purchaseOMaster = new GalsaRoSupPOMForGRR();
                bool isMasterFound = false;
                // A missing connection string makes the open below throw, and the inner catch logs
                // that as a server error.
                var connectionString = this.configuration.GetConnectionString("MultiTenantSharedDbConnection");

                try
                {
                    // The scope aborts if the work takes longer than one minute. ReadCommitted
                    // means the read sees only committed rows.
                    var transactionOptions = new TransactionOptions
                    {
                        IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(1),
                    };

                    // Async flow is enabled because the query is awaited inside the scope, so the
                    // ambient transaction has to follow the continuation.
                    using (var tranScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (var sqlConnection = new SqlConnection(connectionString))
                        {
                            // The connection is opened inside the scope so that it enlists in the
                            // ambient transaction.
                            sqlConnection.Open();

                            // The procedure receives its arguments by position. The variable names
                            // in this text must match the names added to the parameters below
                            // character for character.
                            string sql = "EXEC DYM_GetSupPurchaseOrderMForGRR @ConnectionID, @PurcaseOrderMID";

                            DynamicParameters parameters = new DynamicParameters();
                            // The procedure gets the connection ID resolved by the setup check,
                            // not the value from the request.
                            parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                            parameters.Add("@PurcaseOrderMID", request.PurchaseOrderMID, DbType.String);

                            // Only the first row is used and any extra rows are ignored. When no
                            // row matches, the result is null and replaces the default instance.
                            purchaseOMaster = await sqlConnection.QueryFirstOrDefaultAsync<GalsaRoSupPOMForGRR>(sql, param: parameters);
                            // The flag becomes true only for a non-null row, so a missing order
                            // still returns Ok with IsMasterFound false.
                            if (purchaseOMaster != null)
                            {
                                isMasterFound = true;
                            }

                            sqlConnection.Close();
                            // If this is not reached because of an exception, disposing the scope
                            // rolls the transaction back.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception ex1)
                {
                    // A failure is logged and returned as a server error.
                    await this.exceptionLogService.LogExceptionError("GetGalsaRoSupPOM", "Handle", JsonConvert.SerializeObject(ex1), JsonConvert.SerializeObject(request));
                    // If the logging call itself throws, that exception reaches the outer catch,
                    // which returns its message unlogged.
                    return Envelope<GetGalsaRoSupPurchaseOrderMForGRRResponse>.Result.ServerError(ex1.Message, IsShowContactSupport: false);
                }

                // This path also covers "no row found". The master is null there, but SyncedDate
                // is still stamped.
                var response = new GetGalsaRoSupPurchaseOrderMForGRRResponse
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    SupPOMasterForGRR = purchaseOMaster,
                    IsMasterFound = isMasterFound,
                    SyncedDate = DateTime.UtcNow
                };

                return Envelope<GetGalsaRoSupPurchaseOrderMForGRRResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Failures from the setup check end here as ServerError without being logged,
                // unlike failures during the read.
                return Envelope<GetGalsaRoSupPurchaseOrderMForGRRResponse>.Result.ServerError(ex.Message, IsShowContactSupport: false);
            }
        }
    }
}
