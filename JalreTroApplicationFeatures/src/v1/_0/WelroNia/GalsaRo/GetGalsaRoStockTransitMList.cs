/*
 * Answers a MediatR query for the stock-transit header rows bound for one location, read through
 * Dapper from a stored procedure on the shared multi-tenant database. The handler first asks
 * IWelroNiaService whether setup exists for the request's ConnectionID. Without setup it returns
 * Ok with an empty list, and with setup but no current connection it returns BadRequest. Otherwise
 * it runs the procedure inside a read-committed TransactionScope and wraps the rows, the setup
 * result and a UTC sync time in an Envelope. The validator requires both request fields, and
 * GalsaRoStockTransitM is the shape Dapper maps each result row onto.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Data.SqlClient;
using System.Transactions;
using System.Data;
using Microsoft.Extensions.Configuration;
using Dapper;
using FluentValidation;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Helpers;
using System.Data.Common;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using JalreTro.Application.Common.Services;
using Newtonsoft.Json;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    /// <summary>
    /// Lists goods in transit to one location for a connection. Setup is checked before any query.
    /// A database failure inside the query block is logged and returned as a ServerError, so it is
    /// not confused with "no rows".
    /// </summary>
    public class GetGalsaRoStockTransitMListHandler : IRequestHandler<GetGalsaRoStockTransitMListQuery, Envelope<GetGalsaRoStockTransitMListResponse>>
    {
        /// <summary>
        /// Resolves setup and the current connection for a ConnectionID; it is called once per
        /// request, before any database work.
        /// </summary>
        private readonly IWelroNiaService _welroNiaService;
        /// <summary>
        /// Used only when the query block fails, to store the exception and the request serialized
        /// as JSON.
        /// </summary>
        private readonly ExceptionLogService _exceptionLogService;
        /// <summary>
        /// Supplies the MultiTenantSharedDbConnection connection string, which is read on every
        /// call.
        /// </summary>
        private readonly IConfiguration _configuration;

        public GetGalsaRoStockTransitMListHandler(IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        public async Task<Envelope<GetGalsaRoStockTransitMListResponse>> Handle(GetGalsaRoStockTransitMListQuery request, CancellationToken cancellationToken)
        {
            ObjectHelper helper = new ObjectHelper();
            try
            {
                CheckWelroNiaSetupCommand checkWelroNiaSetupCmd = new CheckWelroNiaSetupCommand()
                {
                    ConnectionID = request.ConnectionID
                };

                // Every later branch depends on this result; if the call returns null, reading
                // IsWelroNiaSetup throws and the outer catch turns that into a ServerError.
                CheckWelroNiaSetupResponse checkWelroNiaSetupRes = await _welroNiaService.CheckWelroNiaSetup(checkWelroNiaSetupCmd);

                if (!checkWelroNiaSetupRes.IsWelroNiaSetup)
                {
                    // A missing setup is not an error here, so the caller gets Ok with the setup
                    // result. SyncedDate keeps its default, DateTime.MinValue, because only the
                    // success path sets it.
                    var resp = new GetGalsaRoStockTransitMListResponse() { CheckWelroNiaSetup = checkWelroNiaSetupRes, StockTransitMList = new List<GalsaRoStockTransitM>() };
                    return Envelope<GetGalsaRoStockTransitMListResponse>.Result.Ok(resp);
                }

                // This must be checked before the query, because the procedure's ConnectionID
                // parameter is read from CurrentConnection.
                if (checkWelroNiaSetupRes.CurrentConnection == null)
                    return Envelope<GetGalsaRoStockTransitMListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                #region Process Data
                List<GalsaRoStockTransitM> processSTMList = new List<GalsaRoStockTransitM>();
                // The connection string is looked up by a fixed name and does not depend on the
                // request; only the procedure parameters change from call to call.
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                try
                {
                    // AsyncFlowOption.Enabled lets the ambient transaction carry across the await
                    // below, so the scope can still be disposed after the method resumes.
                    // ReadCommitted means the procedure reads only committed rows, and the
                    // transaction is aborted if it is still open after two minutes.
                    using (var tranScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(2) }, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (var sqlConnection = new SqlConnection(connectionString))
                        {
                            // Because the connection is opened inside the scope, it enlists in the
                            // ambient transaction.
                            sqlConnection.Open();
                            //Stored Procedure
                            string query = "EXEC DYM_GetStockTransitMList @ConnectionID, @LocationToID";
                            var parameter = new DynamicParameters();
                            // The procedure receives the connection's own AcWelroNiaConnectionID,
                            // not the ConnectionID sent in the request.
                            parameter.Add("@ConnectionID", checkWelroNiaSetupRes.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                            parameter.Add("@LocationToID", request.AcLocationToID, DbType.String);

                            // The null third argument passes no explicit transaction, so the
                            // ambient scope applies. The fourth is Dapper's command timeout in
                            // seconds, here 500.
                            var spResult = await sqlConnection.QueryAsync<GalsaRoStockTransitM>(query, parameter, null, 500);
                            // Copies the mapped rows into a List; zero rows give an empty list,
                            // and the handler still returns Ok.
                            processSTMList = spResult.Select(item => { return item; }).ToList();
                            sqlConnection.Close();
                            // Marks the scope to commit; if anything above throws first, disposing
                            // the scope rolls the transaction back.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // This logs the failure and returns a ServerError rather than an empty Ok.
                    await _exceptionLogService.LogExceptionError("GetGalsaRoStockTransitMList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    // Only the exception message reaches the caller, while the log receives the
                    // whole serialized exception. If logging itself throws, the outer catch
                    // returns that exception's message instead.
                    return Envelope<GetGalsaRoStockTransitMListResponse>.Result.ServerError(ex.Message, false);
                }
                #endregion

                // SyncedDate is taken in UTC after the rows have been read.
                GetGalsaRoStockTransitMListResponse response = new GetGalsaRoStockTransitMListResponse()
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupRes,
                    StockTransitMList = processSTMList,
                    SyncedDate = DateTime.UtcNow
                };
                return Envelope<GetGalsaRoStockTransitMListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // This catch covers failures outside the query block, such as CheckWelroNiaSetup
                // throwing. Only the message is returned.
                return Envelope<GetGalsaRoStockTransitMListResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }
    /// <summary>
    /// Carries one connection and one destination location; both strings are passed on unchanged to
    /// the setup check and the procedure.
    /// </summary>
    public class GetGalsaRoStockTransitMListQuery : IRequest<Envelope<GetGalsaRoStockTransitMListResponse>>
    {
        public string ConnectionID { get; set; }
        public string AcLocationToID { get; set; }
    }

    /// <summary>
    /// StockTransitMList starts as an empty list, so it is not null unless a caller sets it to
    /// null.
    /// </summary>
    public class GetGalsaRoStockTransitMListResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        public DateTime SyncedDate { get; set; }
        public List<GalsaRoStockTransitM> StockTransitMList { get; set; } = new List<GalsaRoStockTransitM>();
    }

    /// <summary>
    /// Dapper fills these properties from result columns with matching names; columns that match no
    /// property are ignored.
    /// </summary>
    public class GalsaRoStockTransitM
    {
        public string AcStockTransitMID { get; set; }
        public string AcLocationFromID { get; set; }        
        public string AcLocationToID { get; set; }
        public string RefDocumentNo { get; set; }
        public DateTime DocumentDate { get; set; }
        public string DocumentMID { get; set; }
    }

    //===FVALIDATION=== 
    public class GetGalsaRoStockTransitMListQueryValidator : AbstractValidator<GetGalsaRoStockTransitMListQuery>
    {
        public GetGalsaRoStockTransitMListQueryValidator()
        {
            // NotEmpty fails on null, empty or whitespace-only strings; Cascade Stop ends this
            // property's rule chain at the first failure.
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
            // Same rule as above, but the message is built from the location resource instead of
            // the connection resource, again with the " ID" argument.
            RuleFor(v => v.AcLocationToID).Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Location, " ID")));
        }
    }
}
