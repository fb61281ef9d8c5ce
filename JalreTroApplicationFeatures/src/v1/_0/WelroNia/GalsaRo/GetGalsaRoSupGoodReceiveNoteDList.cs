/*
 * Answers a MediatR query for the detail lines of one supplier goods-received note, using a stored
 * procedure on the shared multi-tenant database and Dapper to map the rows. Control passes through
 * a setup check, which returns an empty Ok when there is no setup and BadRequest when there is no
 * current connection. It then runs the procedure inside a read-committed TransactionScope and
 * builds the Envelope from the rows, the setup result and a UTC sync time. Failures in the query
 * block are logged before a ServerError is returned, and failures elsewhere are returned directly.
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
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;


namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    /// <summary>
    /// Returns the detail lines of one supplier goods-received note. Setup is checked first. A
    /// failed query is logged and answered with a ServerError, so an Ok with an empty list means
    /// the note has no lines.
    /// </summary>
    public class GetGalsaRoSupGoodReceiveNoteDListHandler : IRequestHandler<GetGalsaRoSupGoodReceiveNoteDListQuery, Envelope<GetGalsaRoSupGoodReceiveNoteDListResponse>>
    {
        private readonly IWelroNiaService _welroNiaService;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IConfiguration _configuration;

        public GetGalsaRoSupGoodReceiveNoteDListHandler(IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        public async Task<Envelope<GetGalsaRoSupGoodReceiveNoteDListResponse>> Handle(GetGalsaRoSupGoodReceiveNoteDListQuery request, CancellationToken cancellationToken)
        {
            ObjectHelper helper = new ObjectHelper();
            try
            {
                CheckWelroNiaSetupCommand checkWelroNiaSetupCmd = new CheckWelroNiaSetupCommand()
                {
                    ConnectionID = request.ConnectionID
                };

                // Every later branch depends on this result; a null result would throw on the next
                // line and end up in the outer catch as a ServerError.
                CheckWelroNiaSetupResponse checkWelroNiaSetupRes = await _welroNiaService.CheckWelroNiaSetup(checkWelroNiaSetupCmd);

                if (!checkWelroNiaSetupRes.IsWelroNiaSetup)
                {
                    // Without setup the caller gets Ok and no lines, and SyncedDate stays at
                    // DateTime.MinValue because only the success path sets it.
                    var resp = new GetGalsaRoSupGoodReceiveNoteDListResponse() { CheckWelroNiaSetup = checkWelroNiaSetupRes, SupGReceiveNDList = new List<GalsaRoSupGReceiveND>() };
                    return Envelope<GetGalsaRoSupGoodReceiveNoteDListResponse>.Result.Ok(resp);
                }

                // The query needs CurrentConnection for its first parameter, so a setup without a
                // current connection stops here with BadRequest.
                if (checkWelroNiaSetupRes.CurrentConnection == null)
                    return Envelope<GetGalsaRoSupGoodReceiveNoteDListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                #region Process Data
                List<GalsaRoSupGReceiveND> processGReceiveNDList = new List<GalsaRoSupGReceiveND>();
                // The connection string is looked up by a fixed name and does not vary with the
                // request; the note and the connection are chosen by the procedure parameters.
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                try
                {
                    // Async flow is enabled so the ambient transaction follows the await below.
                    // Reads see committed rows only, and the transaction is aborted if it is still
                    // open after two minutes.
                    using (var tranScope = new TransactionScope(TransactionScopeOption.Required, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(2) }, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (var sqlConnection = new SqlConnection(connectionString))
                        {
                            // Opening inside the scope enlists this connection in the ambient
                            // transaction.
                            sqlConnection.Open();
                            //Stored Procedure
                            string query = "EXEC DYM_GetSupGoodReceiveNoteDList @ConnectionID, @AcSupGoodReceiveNoteMID";
                            var parameter = new DynamicParameters();
                            // The procedure takes AcWelroNiaConnectionID from the current
                            // connection, not the request's ConnectionID.
                            parameter.Add("@ConnectionID", checkWelroNiaSetupRes.CurrentConnection.AcWelroNiaConnectionID, DbType.String);
                            parameter.Add("@AcSupGoodReceiveNoteMID", request.AcSupGoodReceiveNoteMID, DbType.String);

                            // The third argument, null, passes no explicit transaction, so the
                            // ambient scope is used. The fourth, 500, is Dapper's command timeout
                            // in seconds.
                            var spResult = await sqlConnection.QueryAsync<GalsaRoSupGReceiveND>(query, parameter, null, 500);
                            // Copies the mapped rows into a List; a note with no lines yields an
                            // empty list, which is still returned as Ok.
                            processGReceiveNDList = spResult.Select(item => { return item; }).ToList();
                            sqlConnection.Close();
                            // Marks the scope to commit; if anything above throws first, disposing
                            // the scope rolls the transaction back.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Entries for this handler are logged under this name. A ServerError is
                    // then returned.
                    await _exceptionLogService.LogExceptionError("GetGalsaRoSupGReceiveNDList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    // The caller receives only the message, while the log keeps the serialized
                    // exception and request. If logging throws, the outer catch handles that
                    // exception.
                    return Envelope<GetGalsaRoSupGoodReceiveNoteDListResponse>.Result.ServerError(ex.Message, false);
                }
                #endregion

                // SyncedDate is stamped in UTC once the rows have been read.
                GetGalsaRoSupGoodReceiveNoteDListResponse response = new GetGalsaRoSupGoodReceiveNoteDListResponse()
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupRes,
                    SupGReceiveNDList = processGReceiveNDList,
                    SyncedDate = DateTime.UtcNow
                };
                return Envelope<GetGalsaRoSupGoodReceiveNoteDListResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Catches failures outside the inner block, such as the setup check throwing, and
                // returns only their message.
                return Envelope<GetGalsaRoSupGoodReceiveNoteDListResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }
    public class GetGalsaRoSupGoodReceiveNoteDListQuery : IRequest<Envelope<GetGalsaRoSupGoodReceiveNoteDListResponse>>
    {
        public string ConnectionID { get; set; }
        public string AcSupGoodReceiveNoteMID { get; set; }
    }

    public class GetGalsaRoSupGoodReceiveNoteDListResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        public DateTime SyncedDate { get; set; }
        /// <summary>
        /// SupGReceiveNDList starts as an empty list, so it is not null unless a caller assigns
        /// null.
        /// </summary>
        public List<GalsaRoSupGReceiveND> SupGReceiveNDList { get; set; } = new List<GalsaRoSupGReceiveND>();
    }

    /// <summary>
    /// Dapper fills each instance from one result row, matching columns to properties by name.
    /// </summary>
    public class GalsaRoSupGReceiveND
    {
        public string AcSupGoodsReceiveNoteMID { get; set; }
        public string AcSupGoodsReceiveNoteDID { get; set; }
        /// <summary>
        /// If the result has no ItemNo column, the property keeps 0.
        /// </summary>
        public int ItemNo { get; set; } = 0;
        public string AcLocationID { get; set; }
        public DateTime DocumentDate { get; set; }
        public string AcStockID { get; set; }
        public string AcStockUOMID { get; set; }
        public string StockBarcode { get; set; }
        /// <summary>
        /// If the result lacks any of these quantity columns, that property stays at 0.
        /// </summary>
        public decimal ItemQuantity { get; set; } = 0;
        public decimal BalanceQuantity { get; set; } = 0;
        public decimal TotalMatchQuantity { get; set; } = 0;
        public string StockDescription1 { get; set; }
    }
}
