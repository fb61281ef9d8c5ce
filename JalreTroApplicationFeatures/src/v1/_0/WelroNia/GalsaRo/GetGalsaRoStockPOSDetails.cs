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
    /// NotEmpty fails on null, empty or whitespace-only strings, so all three values must carry
    /// text.
    /// </summary>
    public class GetGalsaRoStockPOSDetailsQueryValidator : AbstractValidator<GetGalsaRoStockPOSDetailsQuery>
    {
        public GetGalsaRoStockPOSDetailsQueryValidator()
        {
            RuleFor(v => v.ConnectionID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
            RuleFor(v => v.LocationID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, Resource.General_Location));
            RuleFor(v => v.Barcode).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, Resource.WelroNia_StockBarcode));
        }
    }

#if DUPLICATE_CLASS
    /// <summary>
    /// Looks up one barcode's point-of-sale row at one location. The database is read only when the
    /// connection is set up and has a current connection.
    /// </summary>
    public class GetGalsaRoStockPOSDetailsHandler : IRequestHandler<GetGalsaRoStockPOSDetailsQuery, Envelope<GetGalsaRoStockPOSDetailsResponse>>
    {
        private readonly IWelroNiaService _welroNiaService;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;
        public GetGalsaRoStockPOSDetailsHandler(
        IWelroNiaService welroNiaService,
        ExceptionLogService exceptionLogService,
        IConfiguration configuration
        )
        {
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }
        public async Task<Envelope<GetGalsaRoStockPOSDetailsResponse>> Handle(GetGalsaRoStockPOSDetailsQuery request, CancellationToken cancellationToken)
        {
            ObjectHelper helpers = new ObjectHelper();
            try
            {

                //Step 1 Get WelroNia Setup
                CheckWelroNiaSetupResponse welroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand()
                {
                    ConnectionID = request.ConnectionID,

                });

                // A connection that is not set up is a normal outcome. It is answered with Ok, so
                // callers check CheckWelroNiaSetup rather than treating it as an error.
                if (!welroNiaSetup.IsWelroNiaSetup)
                {
                    return Envelope<GetGalsaRoStockPOSDetailsResponse>.Result.Ok(new GetGalsaRoStockPOSDetailsResponse()
                    {
                        CheckWelroNiaSetup = welroNiaSetup,
                        IsStockFound = false,
                    });
                }

                // This check must come first because the procedure receives
                // CurrentConnection.AcWelroNiaConnectionID, not the ConnectionID from the request.
                if (welroNiaSetup.CurrentConnection == null)
                {
                    return Envelope<GetGalsaRoStockPOSDetailsResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));
                }


                GalsaRoStockPOSD stockPOSDetails = new GalsaRoStockPOSD();
                bool isStockFound = false;

                //Sync Transaction Data
                string connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                try
                {
                    // RequiresNew keeps this read out of any ambient transaction. Async flow must
                    // be enabled because the scope spans an await and would otherwise throw when
                    // disposed on another thread.
                    using (TransactionScope tranScope = new TransactionScope(TransactionScopeOption.RequiresNew, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(2) }, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                        {
                            sqlConnection.Open();

                            // EXEC binds arguments by position, so this order must match the
                            // procedure's parameter order.
                            string sql = $@"EXEC DYM_GetStockPOSDetailsByLocation @ConnectionID, @LocationID, @Barcode";

                            // Use DynamicParameters to hold parameters
                            var parameters = new DynamicParameters();
                            parameters.Add("@ConnectionID", welroNiaSetup.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                            parameters.Add("@LocationID", request.LocationID, DbType.String);
                            parameters.Add("@Barcode", request.Barcode, DbType.String);

                            // Only the first row is used. Zero rows give null, which then replaces
                            // the empty default in the response.
                            stockPOSDetails = await sqlConnection.QueryFirstOrDefaultAsync<GalsaRoStockPOSD>(sql, parameters);

                            if (stockPOSDetails != null)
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
                    // A failed query is logged and answered with a server error, so it is not
                    // mistaken for a missing barcode.
                    await _exceptionLogService.LogExceptionError("GetGalsaRoStockPOSDetails", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    return Envelope<GetGalsaRoStockPOSDetailsResponse>.Result.ServerError(ex.Message, false);
                }

                GetGalsaRoStockPOSDetailsResponse response = new GetGalsaRoStockPOSDetailsResponse()
                {
                    CheckWelroNiaSetup = welroNiaSetup,
                    StockPOSDetails = stockPOSDetails,
                    IsStockFound = isStockFound,
                    SyncedDate = DateTime.UtcNow,
                };

                return Envelope<GetGalsaRoStockPOSDetailsResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Any other failure, including one in the setup check, comes back as a server
                // error carrying the exception message.
                return Envelope<GetGalsaRoStockPOSDetailsResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }
#endif
}
