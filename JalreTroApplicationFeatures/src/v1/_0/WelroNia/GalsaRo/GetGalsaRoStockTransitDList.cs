/*
 * Reads every line of one stock transit document through a MediatR query and handler. The
 * validator requires a connection ID and the document's ID. The handler first checks the
 * connection's setup through IWelroNiaService. It then runs a stored procedure on the shared
 * tenant database in a separate transaction scope, collects the rows into a list and returns them
 * with the setup result and a UTC timestamp. A connection that is not set up gives Ok with an
 * empty list, a missing current connection gives BadRequest, and exceptions give ServerError.
 */
using FluentValidation;
using JalreTro.AppResources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Common;
using System.Threading.Tasks;
using System.Threading;
using System.Transactions;
using Microsoft.Data.SqlClient;
using Dapper;
using MediatR;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Application.Common.Services;
using Newtonsoft.Json;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    /// <summary>
    /// ACStockTransitMID reaches the procedure as its second argument. ConnectionID only selects
    /// the setup, whose current connection ID is what the procedure receives.
    /// </summary>
    public class GetGalsaRoStockTransitDListQuery : IRequest<Envelope<GetGalsaRoStockTransitDListResponse>>
    {
        public string ConnectionID { get; set; }
        public string ACStockTransitMID { get; set; }
    }

    /// <summary>
    /// There is no found flag. An empty list can mean no lines or a connection that is not set up;
    /// CheckWelroNiaSetup separates out the second case.
    /// </summary>
    public class GetGalsaRoStockTransitDListResponse
    {
        /// <summary>
        /// The caller reads this to tell a connection that is not set up from a document with no
        /// lines.
        /// </summary>
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        public DateTime SyncedDate { get; set; }
        /// <summary>
        /// Starts empty, so a caller never receives null here, whichever path produced the
        /// response.
        /// </summary>
        public List<GalsaRoStockTransitD> StockTransitDList { get; set; } = new List<GalsaRoStockTransitD>();
    }

    /// <summary>
    /// Dapper fills one of these per result row by matching column names to property names. Columns
    /// with no matching property are not mapped.
    /// </summary>
    public class GalsaRoStockTransitD
    {
        public string AcStockTransitMID { get; set; }
        public string AcStockTransitDID { get; set; }
        public string AcLocationFromID { get; set; }
        public string AcLocationToID { get; set; }
        /// <summary>
        /// Non-nullable, so a row with no column of this name keeps DateTime's default value.
        /// </summary>
        public DateTime DocumentDate { get; set; }
        public string AcStockID { get; set; }
        public string AcStockUOMID { get; set; }
        public string StockBarcode { get; set; }
        public decimal ItemQuantity { get; set; } = 0;
        public decimal BalanceQuantity { get; set; } = 0;
        public decimal TotalMatchQuantity { get; set; } = 0;
        public string StockDescription1 { get; set; }
        public int ItemNo { get; set; } = 0;
    }

    public class GetGalsaRoStockTransitDListQueryValidator : AbstractValidator<GetGalsaRoStockTransitDListQuery>
    {
        public GetGalsaRoStockTransitDListQueryValidator()
        {
            RuleFor(v => v.ConnectionID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
            // The resource text is formatted with a space and "MID" as its two arguments.
            RuleFor(v => v.ACStockTransitMID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_StockTransit, ' ', "MID")));

        }
    }

    /// <summary>
    /// Depends on the setup service, an exception logger called only from the inner catch, and
    /// configuration that supplies the connection string.
    /// </summary>
    public class GetGalsaRoStockTransitDListHandler : IRequestHandler<GetGalsaRoStockTransitDListQuery, Envelope<GetGalsaRoStockTransitDListResponse>>
    {
        private readonly IWelroNiaService _welroNiaService;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;
        public GetGalsaRoStockTransitDListHandler(
        IWelroNiaService welroNiaService,
        ExceptionLogService exceptionLogService,
        IConfiguration configuration
        )
        {
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }
        public async Task<Envelope<GetGalsaRoStockTransitDListResponse>> Handle(GetGalsaRoStockTransitDListQuery request, CancellationToken cancellationToken)
        {
            ObjectHelper helpers = new ObjectHelper();
            try
            {

                //Step 1 Get WelroNia Setup
                CheckWelroNiaSetupResponse welroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand()
                {
                    ConnectionID = request.ConnectionID,

                });

                // A connection that is not set up is a normal result, so this returns Ok without
                // touching the database. The response has no SyncedDate set.
                if (!welroNiaSetup.IsWelroNiaSetup)
                {
                    return Envelope<GetGalsaRoStockTransitDListResponse>.Result.Ok(new GetGalsaRoStockTransitDListResponse()
                    {
                        CheckWelroNiaSetup = welroNiaSetup,
                        StockTransitDList = new List<GalsaRoStockTransitD>()
                    });
                }

                // The procedure is keyed by CurrentConnection.AcWelroNiaConnectionID, so this must
                // be checked before the query is built.
                if (welroNiaSetup.CurrentConnection == null)
                {
                    // The second argument is passed as false, the same as in the server error
                    // results below.
                    return Envelope<GetGalsaRoStockTransitDListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }


                // Kept outside the try so the list is still in scope when the response is built
                // after the transaction.
                List<GalsaRoStockTransitD> processSTDList = new List<GalsaRoStockTransitD>();

                //Sync Transaction Data
                string connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                try
                {
                    // RequiresNew isolates this read from any caller's transaction, using
                    // ReadCommitted with a two-minute limit. Async flow lets the awaited query run
                    // inside the scope.
                    using (TransactionScope tranScope = new TransactionScope(TransactionScopeOption.RequiresNew, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(2) }, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                        {
                            sqlConnection.Open();

                            // Arguments are bound by position, so the two placeholders must follow
                            // the procedure's parameter order.
                            string sql = $@"EXEC DYM_GetStockTransitDList @ConnectionID, @AcStockTransitMID";

                            // Use DynamicParameters to hold parameters
                            var parameters = new DynamicParameters();
                            parameters.Add("@ConnectionID", welroNiaSetup.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                            parameters.Add("@AcStockTransitMID", request.ACStockTransitMID, DbType.String);

                            // QueryAsync returns every row, and an empty sequence rather than null
                            // when there are none. Dapper's commandTimeout is given in seconds.
                            IEnumerable<GalsaRoStockTransitD> spResult = (await sqlConnection.QueryAsync<GalsaRoStockTransitD>(sql, parameters, commandTimeout: 500));

                            // Each row is passed through unchanged and collected into a List, so
                            // the result is materialised before the connection closes.
                            processSTDList = spResult.Select(item =>
                            {

                                return item;
                            }).ToList();

                            sqlConnection.Close();

                            //Commit Transaction
                            tranScope.Complete();
                        }
                    }

                }
                catch (Exception ex)
                {
                    // The error is logged and returned as a server error.
                    await _exceptionLogService.LogExceptionError("GetGalsaRoStockTransitDList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    // Returning here leaves the response below to be built only after a successful
                    // query and commit.
                    return Envelope<GetGalsaRoStockTransitDListResponse>.Result.ServerError(ex.Message, false);
                }

                // For example, a document with three lines gives a three-item list, and one with
                // no lines gives an empty list. Both are returned as Ok.
                GetGalsaRoStockTransitDListResponse response = new GetGalsaRoStockTransitDListResponse()
                {
                    CheckWelroNiaSetup = welroNiaSetup,
                    StockTransitDList = processSTDList,
                    SyncedDate = DateTime.UtcNow,
                };

                return Envelope<GetGalsaRoStockTransitDListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Failures before or after the database block, such as in the setup check, end
                // here without being logged.
                return Envelope<GetGalsaRoStockTransitDListResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }
}
