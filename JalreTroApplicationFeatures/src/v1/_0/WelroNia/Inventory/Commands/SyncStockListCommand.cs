/*
 * Runs the stock sync for one WelroNia connection and reports what changed. The handler first asks
 * IWelroNiaService whether setup exists and which connection is current. Only when setup exists
 * and a requested connection resolves does it open a SQL connection and execute the
 * DYM_SyncStockList procedure inside an ambient transaction. Each returned row is a count for one
 * action and barcode kind, and the rows are folded into a multi-line text message. That message is
 * returned in the Ok envelope together with the setup result. Failures of the procedure call are
 * logged before a ServerError is returned.
 */
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;

using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Dapper;

using MediatR;
using System.Data;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory.Commands
{
    public class SyncStockListCommand : IRequest<Envelope<CommonResponseWelroNia>>
    {
        public string ConnectionID { get; set; }
    }

    /// <summary>
    /// Confirms the WelroNia setup, then runs DYM_SyncStockList inside a transaction. It builds a
    /// text summary of the inserted and updated counts, split by main and sub barcodes.
    /// </summary>
    public class SyncStockListCommandHandler : IRequestHandler<SyncStockListCommand, Envelope<CommonResponseWelroNia>>
    {
        private readonly IWelroNiaService _welroNiaService;
        private readonly IConfiguration _configuration;
        private readonly ExceptionLogService _exceptionLogService;

        public SyncStockListCommandHandler(IApplicationDbContext dbContext, IWelroNiaService welroNiaService, 
                                           IConfiguration configuration, ExceptionLogService exceptionLogService)
        {
            _welroNiaService = welroNiaService;
            _configuration = configuration;
            _exceptionLogService = exceptionLogService;
        }

        public async Task<Envelope<CommonResponseWelroNia>> Handle(SyncStockListCommand request, CancellationToken cancellationToken)
        {
            var objectHelper = new ObjectHelper();

            try
            {
                var checkSetupCommand = new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID };
                var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(checkSetupCommand);

                // When setup is missing, the result is still Ok. Response is left unset, so
                // callers must read CheckWelroNiaSetup.
                if (checkWelroNiaSetupResponse.IsWelroNiaSetup == false)
                {
                    return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia { CheckWelroNiaSetup = checkWelroNiaSetupResponse });
                }

                // A named connection that the setup check could not resolve is a BadRequest. With
                // an empty ConnectionID this check is skipped, and a null current connection
                // reaches the procedure as an empty string through the parameter below.
                if (!string.IsNullOrEmpty(request.ConnectionID) && (checkWelroNiaSetupResponse.CurrentConnection == null))
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }

                string message = "Sync Stock List Success.\n";
                // The procedure runs against the shared multi-tenant database named in
                // configuration; which WelroNia connection it syncs is chosen only by the
                // @ConnectionID parameter.
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");

                try
                {
                    var txOptions = new TransactionOptions
                    {
                        IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                        Timeout = TimeSpan.FromMinutes(5)
                    };

                    // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction flow
                    // across the await of QueryAsync. The connection opened inside the scope
                    // enlists in it, and the 5-minute scope timeout bounds the whole transaction.
                    using (TransactionScope tranScope = new TransactionScope(TransactionScopeOption.Required, txOptions, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (SqlConnection con = new SqlConnection(connectionString))
                        {
                            con.Open();

                            string simpleQuery = "EXEC DYM_SyncStockList @ConnectionID";
                            var sqlParam = new DynamicParameters();

                            sqlParam.Add("@ConnectionID", checkWelroNiaSetupResponse.CurrentConnection?.AcWelroNiaConnectionID ?? "", DbType.String);

                            // Dapper maps each result row to GalsaRoSyncStockList by column name;
                            // commandTimeout is given in seconds.
                            var spResponseList = (await con.QueryAsync<GalsaRoSyncStockList>(simpleQuery, sqlParam, commandTimeout: 500)).ToList();

                            if (spResponseList.Count > 0)
                            {
                                foreach (var details in spResponseList)
                                {
                                    // Rows with a zero count, or with an ActionType other than
                                    // exactly INSERT or UPDATE, add nothing. Example: rows
                                    // (INSERT, master, 3) and (UPDATE, sub, 2) give "Sync Stock
                                    // List Success.\n3 main barcode items inserted\n2 sub barcode
                                    // items updated\n".
                                    if (details.ItemCount > 0)
                                    {
                                        if (details.ActionType == "INSERT")
                                        {
                                            if (details.IsMasterBarcode == true)
                                                message += $"{details.ItemCount} main barcode items inserted\n";
                                            else
                                                message += $"{details.ItemCount} sub barcode items inserted\n";
                                        }
                                        else if (details.ActionType == "UPDATE")
                                        {
                                            if (details.IsMasterBarcode == true)
                                                message += $"{details.ItemCount} main barcode items updated\n";
                                            else
                                                message += $"{details.ItemCount} sub barcode items updated\n";
                                        }
                                    }
                                }
                            }

                            con.Close();
                            // Complete marks the scope to commit when it is disposed. Any
                            // exception before this point leaves it uncompleted, so disposal rolls
                            // the work back.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is logged and the caller gets a ServerError carrying the
                    // exception message.
                    await _exceptionLogService.LogExceptionError("SyncStockList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    return Envelope<CommonResponseWelroNia>.Result.ServerError(ex.Message, false);
                }

                var response = new CommonResponseWelroNia
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    Response = new ExecResponseWelroNia
                    {
                        IsSuccess = true,
                        Message = message
                    }
                };

                return Envelope<CommonResponseWelroNia>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // This outer catch covers the setup check and the connection-string lookup; unlike
                // the inner one, it returns the error without logging it.
                return Envelope<CommonResponseWelroNia>.Result.ServerError(ex.Message, false);
            }
        }
    }

    /// <summary>
    /// Shape of each row returned by DYM_SyncStockList: one item count for a given action and
    /// barcode kind.
    /// </summary>
    public class GalsaRoSyncStockList
    {
        public string ActionType { get; set; }

        public bool IsMasterBarcode { get; set; }

        public int ItemCount { get; set; } = 0;
    }
}
