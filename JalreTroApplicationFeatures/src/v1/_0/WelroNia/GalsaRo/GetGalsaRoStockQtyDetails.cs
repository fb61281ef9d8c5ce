/*
 * Looks up one stock quantity row for a stock item and unit of measure at one location, answered
 * through a MediatR query and handler. The validator requires every request value. The handler
 * asks IWelroNiaService whether the connection is set up, then runs a stored procedure on the
 * shared tenant database inside its own transaction scope. It wraps the row, a found flag and a
 * UTC timestamp in an Envelope. A connection that is not set up is answered with Ok, a setup with
 * no current connection with BadRequest, and exceptions with ServerError.
 */
using FluentValidation;
using JalreTro.AppResources;
using System;
using System.Data;
using System.Data.Common;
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
    /// The validator requires all four values. LocationID, AcStockID and AcStockUOMID reach the
    /// procedure as given. ConnectionID is not sent to the procedure; it only selects the setup,
    /// whose current connection ID is sent instead.
    /// </summary>
    public class GetGalsaRoStockQtyDetailsQuery : IRequest<Envelope<GetGalsaRoStockQtyDetailsResponse>>
    {
        public string ConnectionID { get; set; }
        public string LocationID { get; set; }
        public string AcStockID { get; set; }
        public string AcStockUOMID { get; set; }
    }

    /// <summary>
    /// SyncedDate is set only on the path that reaches the database. The not-set-up answer leaves
    /// it at DateTime's default value.
    /// </summary>
    public class GetGalsaRoStockQtyDetailsResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        public DateTime SyncedDate { get; set; }
        /// <summary>
        /// This empty object remains only in the not-set-up answer. After a query it is replaced by
        /// the row, or by null when no row comes back, so callers should test IsStockFound before
        /// reading it.
        /// </summary>
        public GalsaRoStockQtyD StockQtyDetails { get; set; } = new GalsaRoStockQtyD();
        public bool IsStockFound { get; set; } = false;
    }

    /// <summary>
    /// Dapper fills these properties by matching result column names, so a renamed property needs a
    /// procedure column of the same name.
    /// </summary>
    public class GalsaRoStockQtyD
    {
        public string AcStockID { get; set; }
        public string AcStockUOMID { get; set; }
        public string StockBarcode { get; set; }
        public string StockDescription1 { get; set; }
        public string StockImage { get; set; }
        public string StockISBN { get; set; }
        /// <summary>
        /// The zero defaults remain whenever the result has no column with the matching name.
        /// </summary>
        public decimal BalanceQuantity { get; set; } = 0;
        public decimal SalesQuantity { get; set; } = 0;
        public decimal IncomingQuantity { get; set; } = 0;
    }

    public class GetGalsaRoStockQtyDetailsQueryValidator : AbstractValidator<GetGalsaRoStockQtyDetailsQuery>
    {
        public GetGalsaRoStockQtyDetailsQueryValidator()
        {
            RuleFor(v => v.ConnectionID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
            RuleFor(v => v.LocationID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, Resource.General_Location));
            // string.Format given only a format string returns that string unchanged, so these two
            // labels are literal text, not resources.
            RuleFor(v => v.AcStockUOMID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format("UOM ID")));
            RuleFor(v => v.AcStockID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format("Stock ID")));

        }
    }

    /// <summary>
    /// Uses the setup service, an exception logger that only the inner catch calls, and
    /// configuration that supplies the connection string.
    /// </summary>
    public class GetGalsaRoStockQtyDetailsHandler : IRequestHandler<GetGalsaRoStockQtyDetailsQuery, Envelope<GetGalsaRoStockQtyDetailsResponse>>
    {
        private readonly IWelroNiaService _welroNiaService;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;
        public GetGalsaRoStockQtyDetailsHandler(
        IWelroNiaService welroNiaService,
        ExceptionLogService exceptionLogService,
        IConfiguration configuration
        )
        {
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }
        public async Task<Envelope<GetGalsaRoStockQtyDetailsResponse>> Handle(GetGalsaRoStockQtyDetailsQuery request, CancellationToken cancellationToken)
        {
            ObjectHelper helpers = new ObjectHelper();
            try
            {

                //Step 1 Get WelroNia Setup
                CheckWelroNiaSetupResponse welroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand()
                {
                    ConnectionID = request.ConnectionID,

                });

                // No query runs in this case. The response keeps its empty StockQtyDetails and
                // reports IsStockFound as false.
                if (!welroNiaSetup.IsWelroNiaSetup)
                {
                    return Envelope<GetGalsaRoStockQtyDetailsResponse>.Result.Ok(new GetGalsaRoStockQtyDetailsResponse()
                    {
                        CheckWelroNiaSetup = welroNiaSetup,
                        IsStockFound = false,
                    });
                }

                // The procedure takes CurrentConnection.AcWelroNiaConnectionID, so a setup without
                // a current connection cannot be queried.
                if (welroNiaSetup.CurrentConnection == null)
                {
                    return Envelope<GetGalsaRoStockQtyDetailsResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }


                GalsaRoStockQtyD stockQtyDetails = new GalsaRoStockQtyD();
                bool isStockFound = false;

                //Sync Transaction Data
                string connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                try
                {
                    // RequiresNew keeps the read out of any caller's transaction, with
                    // ReadCommitted isolation and a two-minute limit. Async flow is enabled
                    // because the query is awaited inside the scope.
                    using (TransactionScope tranScope = new TransactionScope(TransactionScopeOption.RequiresNew, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(2) }, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                        {
                            sqlConnection.Open();

                            // EXEC binds arguments by position, so these four placeholders must
                            // stay in the procedure's parameter order. The names added below only
                            // tie values to the placeholders.
                            string sql = $@"EXEC DYM_GetStockQtyDetailsByLocation @ConnectionID, @LocationID, @AcStockID, @AcStockUOMID";

                            // Use DynamicParameters to hold parameters
                            var parameters = new DynamicParameters();
                            parameters.Add("@ConnectionID", welroNiaSetup.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                            parameters.Add("@LocationID", request.LocationID, DbType.String);
                            parameters.Add("@AcStockID", request.AcStockID, DbType.String);
                            parameters.Add("@AcStockUOMID", request.AcStockUOMID, DbType.String);

                            // Only the first row is kept. If two rows come back for the same stock
                            // and unit, the second is dropped; zero rows give null.
                            stockQtyDetails = await sqlConnection.QueryFirstOrDefaultAsync<GalsaRoStockQtyD>(sql, parameters);
                            if (stockQtyDetails != null)
                            {
                                isStockFound = true;
                            }

                            sqlConnection.Close();

                            //Commit Transaction
                            tranScope.Complete();
                        }
                    }

                }
                catch (Exception ex)
                {
                    // The error is logged and returned as a server error.
                    await _exceptionLogService.LogExceptionError("GetGalsaRoStockQtyDetails", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    // Returning here means the response below is built only when the query and
                    // commit succeed.
                    return Envelope<GetGalsaRoStockQtyDetailsResponse>.Result.ServerError(ex.Message, false);
                }

                // For example, when a row comes back the response carries it with IsStockFound
                // true. When none comes back it carries null with IsStockFound false, and both are
                // still Ok.
                GetGalsaRoStockQtyDetailsResponse response = new GetGalsaRoStockQtyDetailsResponse()
                {
                    CheckWelroNiaSetup = welroNiaSetup,
                    StockQtyDetails = stockQtyDetails,
                    IsStockFound = isStockFound,
                    SyncedDate = DateTime.UtcNow,
                };

                return Envelope<GetGalsaRoStockQtyDetailsResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Failures outside the database block, such as in the setup check, arrive here and
                // are not logged, unlike those in the inner catch.
                return Envelope<GetGalsaRoStockQtyDetailsResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }
}
