/*
 * Looks up one stock item's point-of-sale details by barcode and location through a MediatR
 * request handler. Handle first asks the WelroNia service whether setup exists for the request's
 * connection. If it does not, Handle answers Ok with IsStockFound false. If setup exists but there
 * is no current connection, it answers BadRequest. Otherwise it runs DYM_GetStockPOSDetails
 * through Dapper on the "MultiTenantSharedDbConnection" database inside a read-committed
 * TransactionScope, and maps the first row, if there is one, into the response. Database failures
 * are logged through ExceptionLogService before a ServerError is returned; other exceptions become
 * a ServerError without logging.
 */
using MediatR;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Extensions;    
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;   
using Dapper;    
using Microsoft.Data.SqlClient;
using System.Transactions;
     

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    public class GetGalsaRoStockPOSDetailsHandler : IRequestHandler<GetGalsaRoStockPOSDetailsQuery, Envelope<GetGalsaRoStockPOSDetailsResponse>>
    {
        private readonly IWelroNiaService _welroNiaService;
        private ExceptionLogService _exceptionLogService;
        /// <summary>
        /// Supplies the connection string for the stock database. The WelroNia service separately
        /// resolves which WelroNia connection is used.
        /// </summary>
        private readonly IConfiguration _configuration;

        public GetGalsaRoStockPOSDetailsHandler( IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        /// <summary>
        /// Returns one of four results: Ok when not set up, BadRequest when there is no current
        /// connection, ServerError on any exception, or Ok with the looked-up details. In both Ok
        /// cases the setup check result goes back to the caller.
        /// </summary>
        public async Task<Envelope<GetGalsaRoStockPOSDetailsResponse>> Handle(GetGalsaRoStockPOSDetailsQuery request, CancellationToken cancellationToken)
        {
            ObjectHelper objectHelper = new ObjectHelper(); 
            try
            {
                var checkWelroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand()
                {
                    ConnectionID = request.ConnectionID
                });

                // Missing setup is not an error here. The response keeps its default empty
                // StockDetails, and IsStockFound tells the caller nothing was looked up.
                if (!checkWelroNiaSetup.IsWelroNiaSetup)
                {
                    return Envelope<GetGalsaRoStockPOSDetailsResponse>.Result.Ok(new GetGalsaRoStockPOSDetailsResponse
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetup,
                        IsStockFound = false
                    });
                }

                // Without a current connection there is no AcWelroNiaConnectionID for the
                // procedure, so this is a bad request.
                if(checkWelroNiaSetup.CurrentConnection == null)
                {
                    return Envelope<GetGalsaRoStockPOSDetailsResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                } 

                // Starts as an empty object with zero prices so that a barcode with no matching
                // row still returns non-null details, with IsStockFound left false.
                GalsaRoStockPOSDetails stockDetails = new GalsaRoStockPOSDetails();
                bool isStockFound = false;

                //Start - get stock 
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                // Database errors are logged here. The caller then gets a ServerError carrying
                // only the message.
                try
                {
                    // AsyncFlowOption.Enabled lets the ambient transaction follow the await below.
                    // The connection opened inside the scope enlists in it. The scope allows 3
                    // minutes, longer than the 120-second command timeout.
                    using (var tranScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(3) }, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (var sqlConnection = new SqlConnection(connectionString))
                        {
                            sqlConnection.Open();

                            // EXEC passes the arguments by position, so the order here must match
                            // the procedure's own parameter order. DynamicParameters binds only by
                            // name.
                            var sql = $"EXEC DYM_GetStockPOSDetails @ConnectionID, @StockBarcode, @AcLocationID";
                            var parameters = new DynamicParameters();
                            // The procedure gets the AcWelroNiaConnectionID resolved by the setup
                            // check, not the raw ConnectionID from the request.
                            parameters.Add("@ConnectionID", checkWelroNiaSetup.CurrentConnection.AcWelroNiaConnectionID, System.Data.DbType.String);
                            parameters.Add("@StockBarcode", request.Barcode, System.Data.DbType.String);
                            parameters.Add("@AcLocationID", request.LocationID, System.Data.DbType.String);
                           

                            // Only the first row is read and any further rows are ignored. The
                            // transaction argument is null because the ambient scope is used, and
                            // 120 is the command timeout in seconds.
                            var galsaroStockDetails = await sqlConnection.QueryFirstOrDefaultAsync<CommonStockDetailsResponseGalsaro>(sql, parameters, null, 120);

                            if (galsaroStockDetails != null)
                            {
                                stockDetails = GalsaRoStockPOSDetails.MapFromEntity(galsaroStockDetails);
                                isStockFound = true;
                            }

                            sqlConnection.Close();
                            // Complete runs only after a successful read. If an exception leaves
                            // the block first, disposing the scope ends it without completing.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception exSql)
                {
                    // The labels "GetGalsaRoStockDetailsByBarcode" and "Handle" identify this log
                    // entry, which stores the full exception and request as JSON.
                    await _exceptionLogService.LogExceptionError("GetGalsaRoStockDetailsByBarcode", "Handle", Newtonsoft.Json.JsonConvert.SerializeObject(exSql), Newtonsoft.Json.JsonConvert.SerializeObject(request)); 
                    return Envelope<GetGalsaRoStockPOSDetailsResponse>.Result.ServerError(exSql.Message, false);
                } 

         
 
                var response = new GetGalsaRoStockPOSDetailsResponse
                {
                    CheckWelroNiaSetup = checkWelroNiaSetup,
                    StockDetails = stockDetails,
                    IsStockFound = isStockFound  
                };
                return Envelope<GetGalsaRoStockPOSDetailsResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Catches failures in the setup check, as well as any exception thrown by the
                // logging call in the inner catch. None of these are logged, and only the message
                // is returned.
                return Envelope<GetGalsaRoStockPOSDetailsResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }
}
