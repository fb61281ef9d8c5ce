/*
 * Returns the detail lines of one supplier purchase order as a MediatR query, with a validator
 * that requires both IDs. The handler first asks the setup service about the connection: it
 * returns Ok with an empty list if the connection is not set up, and BadRequest if there is no
 * current connection. Otherwise it runs DYM_GetSupPurchaseOrderDList on the shared database inside
 * a read-committed transaction scope. It then maps the rows to GalsaRoSupPOD with Dapper and wraps
 * them, the setup response and a sync timestamp in an Envelope.
 */
using FluentValidation;
using MediatR;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using System;
using Dapper;
using System.Linq;
using System.Collections.Generic;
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
    public class GetGalsaRoSupPurchaseOrderDListQuery : IRequest<Envelope<GetGalsaRoSupPurchaseOrderDListResponse>>
    {
        public string ConnectionID { get; set; }
        public string AcSupPurchaseOrderMID { get; set; }
    }

    /// <summary>
    /// SyncedDate is set only on the successful read path, so the not-set-up result leaves it at
    /// default(DateTime), which is DateTime.MinValue; SupPODList starts empty rather than null.
    /// </summary>
    public class GetGalsaRoSupPurchaseOrderDListResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        public DateTime SyncedDate { get; set; }
        public List<GalsaRoSupPOD> SupPODList { get; set; } = new List<GalsaRoSupPOD>();
    }

    /// <summary>
    /// One detail row from the stored procedure; numbers start at 0 and strings at null, so a
    /// column the procedure omits keeps that default.
    /// </summary>
    public class GalsaRoSupPOD
    {
        public string AcSupPurchaseOrderMID { get; set; }
        public string AcSupPurchaseOrderDID { get; set; }
        public string AcLocationID { get; set; }
        public string AcStockID { get; set; }
        public string AcStockUOMID { get; set; }
        public string StockBarcode { get; set; }
        public decimal UnitPrice { get; set; } = 0;
        public decimal ItemQuantity { get; set; } = 0;
        public decimal BalanceQuantity { get; set; } = 0;
        public decimal TotalMatchQuantity { get; set; } = 0;
        public string StockDescription1 { get; set; }
        public int ItemNo { get; set; } = 0;
    }

    public class GetGalsaRoSupPurchaseOrderDListQueryValidator : AbstractValidator<GetGalsaRoSupPurchaseOrderDListQuery>
    {
        public GetGalsaRoSupPurchaseOrderDListQueryValidator()
        {
            // Both rules use NotEmpty, so null, empty or whitespace-only IDs fail; each message
            // puts a resource label plus a suffix into the Item_IsRequired template.
            RuleFor(v => v.ConnectionID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
            RuleFor(v => v.AcSupPurchaseOrderMID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_SupPOrder, " MID")));
        }
    }

    public class GetGalsaRoSupPurchaseOrderDListHandler : IRequestHandler<GetGalsaRoSupPurchaseOrderDListQuery, Envelope<GetGalsaRoSupPurchaseOrderDListResponse>>
    {
        private readonly IWelroNiaService welroNiaService;
        private readonly ExceptionLogService exceptionLogService;
        private readonly IConfiguration configuration;

        public GetGalsaRoSupPurchaseOrderDListHandler(IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            this.welroNiaService = welroNiaService; this.exceptionLogService = exceptionLogService;
            this.configuration = configuration;
        }

        public async Task<Envelope<GetGalsaRoSupPurchaseOrderDListResponse>> Handle(GetGalsaRoSupPurchaseOrderDListQuery request, CancellationToken cancellationToken)
        {
            ObjectHelper objH = new ObjectHelper();

            try
            {
                // The setup check takes the caller's ConnectionID, but the ID later passed to the
                // procedure comes from its CurrentConnection, not from the request.
                var checkWelroNiaSetupResponse = await this.welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });
                // Not being set up is not an error: the caller gets Ok with an empty list and the
                // setup response, and can read IsWelroNiaSetup itself.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    var result = new GetGalsaRoSupPurchaseOrderDListResponse 
                    { 
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        SupPODList = new List<GalsaRoSupPOD>()
                    };
                    return Envelope<GetGalsaRoSupPurchaseOrderDListResponse>.Result.Ok(result);
                }

                // Without this check, reading CurrentConnection.AcWelroNiaConnectionID below would
                // throw on null.
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<GetGalsaRoSupPurchaseOrderDListResponse>.Result.BadRequest(
                         string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), IsShowContactSupport: false);
                }

                List<GalsaRoSupPOD> processSPODList = new List<GalsaRoSupPOD>();
                // The connection string is the fixed shared one from configuration; only the
                // @ConnectionID parameter decides which connection's rows come back.
                var connectionString = this.configuration.GetConnectionString("MultiTenantSharedDbConnection");

                try
                {
                    var transactionOptions = new TransactionOptions
                    {
                        IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(2),
                    };

                    // Async flow must be enabled because QueryAsync is awaited inside the scope;
                    // without it the ambient transaction would not follow the continuation, and
                    // disposing the scope on another thread throws.
                    using (var tranScope = new TransactionScope(TransactionScopeOption.Required, transactionOptions, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (var sqlConnection = new SqlConnection(connectionString))
                        {
                            // Opening the connection inside the scope enlists it in the ambient
                            // transaction.
                            sqlConnection.Open();

                            string sql = "EXEC DYM_GetSupPurchaseOrderDList @ConnectionID, @AcSupPurchaseOrderMID";

                            DynamicParameters parameters = new DynamicParameters();
                            parameters.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                            parameters.Add("@AcSupPurchaseOrderMID", request.AcSupPurchaseOrderMID, DbType.String);

                            // Dapper maps columns to GalsaRoSupPOD properties by name. Columns
                            // with no matching property are ignored. No rows gives an empty list.
                            var spResult = await sqlConnection.QueryAsync<GalsaRoSupPOD>(sql, param: parameters, commandTimeout: 500);

                            // The identity Select leaves each item unchanged; ToList materializes
                            // the Dapper result into the list used in the response.
                            processSPODList = spResult.Select(item => { return item; }).ToList();

                            sqlConnection.Close();
                            // Complete marks the scope to commit on dispose; if anything above
                            // throws, disposal rolls back instead and the inner catch takes the
                            // exception.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception ex1)
                {
                    // A failure while reading is logged and returned as a server error.
                    await this.exceptionLogService.LogExceptionError("GetGalsaRoSupPODList", "Handle", JsonConvert.SerializeObject(ex1), JsonConvert.SerializeObject(request));
                    // Returning here means no partial list is sent; both the exception and the
                    // request are serialized to JSON for the log.
                    return Envelope<GetGalsaRoSupPurchaseOrderDListResponse>.Result.ServerError(ex1.Message, IsShowContactSupport: false);
                }

                // SyncedDate is stamped in UTC after the read.
                var response = new GetGalsaRoSupPurchaseOrderDListResponse
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    SupPODList = processSPODList,
                    SyncedDate = DateTime.UtcNow
                };

                return Envelope<GetGalsaRoSupPurchaseOrderDListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Exceptions from the setup check or from building the response end here as
                // ServerError carrying the exception message, with IsShowContactSupport false.
                return Envelope<GetGalsaRoSupPurchaseOrderDListResponse>.Result.ServerError(ex.Message, IsShowContactSupport: false);
            }
        }
    }
}
