/*
 * Answers a MediatR query for the stock units of measure available to one connection, read by a
 * single-parameter stored procedure on the shared database through Dapper. Control passes from the
 * setup check, which decides between an empty Ok, a BadRequest and the query, into a
 * read-committed TransactionScope that runs the procedure. The response carries the setup result,
 * the mapped rows and a UTC sync time. The validator requires only ConnectionID.
 */
using Dapper;
using FluentValidation;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;

using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;

using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Transactions;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    /// <summary>
    /// Lists units of measure for a connection. The flow matches the other lookups: setup check,
    /// then procedure call. A database failure is logged and answered with ServerError.
    /// </summary>
    public class GetGalsaRoStockUOMListHandler : IRequestHandler<GetGalsaRoStockUOMListQuery, Envelope<GetGalsaRoStockUOMListResponse>>
    {
        /// <summary>
        /// Called once per request to learn whether setup exists and which connection is current.
        /// </summary>
        private readonly IWelroNiaService _welroNiaService;
        /// <summary>
        /// Receives the exception and the request, both serialized as JSON, only when the database
        /// block fails.
        /// </summary>
        private readonly ExceptionLogService _exceptionLogService;
        /// <summary>
        /// Supplies the shared database connection string by name.
        /// </summary>
        private readonly IConfiguration _configuration;

        public GetGalsaRoStockUOMListHandler(IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        public async Task<Envelope<GetGalsaRoStockUOMListResponse>> Handle(GetGalsaRoStockUOMListQuery request, CancellationToken cancellationToken)
        {
            ObjectHelper helper = new ObjectHelper();
            try
            {
                CheckWelroNiaSetupCommand checkWelroNiaSetupCmd = new CheckWelroNiaSetupCommand()
                {
                    ConnectionID = request.ConnectionID
                };

                // If this returns null, reading IsWelroNiaSetup below throws, and the outer catch
                // answers with a ServerError.
                CheckWelroNiaSetupResponse checkWelroNiaSetupRes = await _welroNiaService.CheckWelroNiaSetup(checkWelroNiaSetupCmd);

                if (!checkWelroNiaSetupRes.IsWelroNiaSetup)
                {
                    // SyncedDate is left at DateTime.MinValue on this path, because only the
                    // success path assigns it.
                    var resp = new GetGalsaRoStockUOMListResponse() { CheckWelroNiaSetup = checkWelroNiaSetupRes, StockUOMList = new List<GalsaRoStockUOM>() };
                    return Envelope<GetGalsaRoStockUOMListResponse>.Result.Ok(resp);
                }

                // There is a setup but no current connection, so there is no
                // AcWelroNiaConnectionID to query with; the result is BadRequest.
                if (checkWelroNiaSetupRes.CurrentConnection == null)
                    return Envelope<GetGalsaRoStockUOMListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                #region Process Data
                List<GalsaRoStockUOM> processSUOMList = new List<GalsaRoStockUOM>();
                // The lookup is the same for every request; the connection is told apart only by
                // the procedure parameter.
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                try
                {
                    // Async flow is enabled so the ambient transaction survives the await. The
                    // scope reads committed data only and aborts after two minutes.
                    using (var tranScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(2) }, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (var sqlConnection = new SqlConnection(connectionString))
                        {
                            // Opening the connection inside the scope enlists it in the ambient
                            // transaction.
                            sqlConnection.Open();
                            //Stored Procedure
                            string query = "EXEC DYM_GetStockUOMList @ConnectionID";
                            var parameter = new DynamicParameters();
                            parameter.Add("@ConnectionID", checkWelroNiaSetupRes.CurrentConnection.AcWelroNiaConnectionID, DbType.String);

                            // The null argument passes no explicit transaction, so the ambient
                            // scope is used, and 500 is Dapper's command timeout in seconds.
                            var spResult = await sqlConnection.QueryAsync<GalsaRoStockUOM>(query, parameter, null, 500);
                            // Copies the rows into a List; a procedure that returns no rows gives
                            // an empty list and an Ok result.
                            processSUOMList = spResult.Select(item => { return item; }).ToList();
                            sqlConnection.Close();
                            // Marks the scope to commit; an exception before this point makes
                            // disposal roll the transaction back.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // After logging, the failure is returned as ServerError.
                    await _exceptionLogService.LogExceptionError("GetGalsaRoStockUOMList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    // Only ex.Message goes back to the caller. If the logging call throws, its
                    // exception falls to the outer catch.
                    return Envelope<GetGalsaRoStockUOMListResponse>.Result.ServerError(ex.Message, false);
                }
                #endregion

                // SyncedDate records, in UTC, the time the rows were read.
                GetGalsaRoStockUOMListResponse response = new GetGalsaRoStockUOMListResponse()
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupRes,
                    StockUOMList = processSUOMList,
                    SyncedDate = DateTime.UtcNow
                };
                return Envelope<GetGalsaRoStockUOMListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Reached for failures outside the inner block, such as the setup check or the
                // logging call throwing.
                return Envelope<GetGalsaRoStockUOMListResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }
    /// <summary>
    /// The only input is the connection; the procedure receives the resolved
    /// AcWelroNiaConnectionID, not this value.
    /// </summary>
    public class GetGalsaRoStockUOMListQuery : IRequest<Envelope<GetGalsaRoStockUOMListResponse>>
    {
        public string ConnectionID { get; set; }
    }

    /// <summary>
    /// StockUOMList starts as an empty list, so it is not null unless a caller assigns null.
    /// </summary>
    public class GetGalsaRoStockUOMListResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        public DateTime SyncedDate { get; set; }
        public List<GalsaRoStockUOM> StockUOMList { get; set; } = new List<GalsaRoStockUOM>();
    }

    /// <summary>
    /// Dapper maps each result row onto these two properties by column name; a missing column
    /// leaves its property null.
    /// </summary>
    public class GalsaRoStockUOM
    {
        public string AcStockUOMID { get; set; }
        public string AcStockUOMDesc { get; set; }
    }

    //===FVALIDATION=== 
    public class GetGalsaRoStockUOMListQueryValidator : AbstractValidator<GetGalsaRoStockUOMListQuery>
    {
        public GetGalsaRoStockUOMListQueryValidator()
        {
            // NotEmpty rejects null, empty and whitespace-only strings; Cascade Stop ends the
            // chain at the first failure.
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
        }
    }
}
