/*
 * Defines a MediatR command that carries a batch of closed stock take cycle headers for one
 * connection and terminal, and the handler that writes them to that connection's SQL Server
 * database. The handler first asks IWelroNiaService whether the connection is set up, and returns
 * the service's message as an error if it is not. Otherwise it takes the service's lock for the
 * connection ID and opens a SqlConnection on the returned connection string. It then maps each
 * entry to an AcWelroNiaStockTakeCycle and inserts it through InsertStockTakeCycle inside one
 * SqlTransaction. Failures become an error envelope and are logged, so callers get an envelope
 * rather than an exception.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.WelroNia;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    /// <summary>
    /// ConnectionID drives both the setup lookup and the lock, and TerminalID is copied onto every
    /// inserted row.
    /// </summary>
    public class CreateStockTakeCycleListCommand : IRequest<Envelope<SyncResponseWelroNia>>
    {
        public string ConnectionID { get; set; }
        public string TerminalID { get; set; }
        public List<CreateStockTakeCycle> StockTakeCycleList { get; set; }
    }

    /// <summary>
    /// One stock take cycle header as sent by the terminal; DocumentMID becomes both the row key
    /// and PostMID.
    /// </summary>
    public class CreateStockTakeCycle
    {
        public string DocumentMID { get; set; }
        public DateTime DocumentDate { get; set; }
        public string LocationID { get; set; }
        public int Status { get; set; }
        public string Remark { get; set; }
        public DateTime CreatedOn { get; set; }
    }

    public class CreateStockTakeCycleListHandler : IRequestHandler<CreateStockTakeCycleListCommand, Envelope<SyncResponseWelroNia>>
    {
        IHttpContextAccessor _httpContextAccessor;

        private readonly IWelroNiaService _welroNiaService;
        private readonly IConfiguration _configuration;
        private readonly ExceptionLogService _exceptionLogService;

        public CreateStockTakeCycleListHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService, IAuditService auditService, IConfiguration configuration, ExceptionLogService exceptionLogService)
        {
            _httpContextAccessor = httpContextAccessor;
            _welroNiaService = welroNiaService;
            _configuration = configuration;
            _exceptionLogService = exceptionLogService;
        }

        public async Task<Envelope<SyncResponseWelroNia>> Handle(CreateStockTakeCycleListCommand request, CancellationToken cancellationToken)
        {
            // Fixed audit name written to CreatedBy on every row in the batch.
            var ExecUserID = "E-Store User";
            var Response = new Envelope<SyncResponseWelroNia>();

            try
            {
                ///Block Code When Connection String Is Empty
                var checkSetupDetailResult = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });
                // Stops before any lock or connection is taken, returning the setup check's own
                // message as ErrorMessage.
                if (!checkSetupDetailResult.IsWelroNiaSetup)
                {
                    Response.IsError = true;
                    Response.ErrorMessage = checkSetupDetailResult.Message;

                    return Response;
                }

                // The handle returned for this connection ID is disposed only after the
                // transaction scope and connection below are disposed, so it is held for the whole
                // insert batch.
                using (await _welroNiaService.AcquireLockAsync(request.ConnectionID))
                {
                    // Supplies AcDYMCompanyID, so every row gets the company of the configured
                    // connection rather than a value from the request.
                    var galsarobConfiguration = checkSetupDetailResult.CurrentConnection;

                    // Async flow lets the scope follow the awaits below; System.Transactions
                    // treats a zero timeout as no timeout, capped by the machine-wide maximum. If
                    // Complete is not reached, disposing the scope rolls it back.
                    using (TransactionScope transaction = new TransactionScope(TransactionScopeOption.Required,
                            new TransactionOptions { IsolationLevel = IsolationLevel.ReadUncommitted, Timeout = TimeSpan.FromSeconds(0) }, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (SqlConnection connection = new SqlConnection(checkSetupDetailResult.ConnectionString))
                        {
                            await connection.OpenAsync();

                            // All inserts share this transaction, so the batch is all or nothing:
                            // an exception before Commit leaves it uncommitted, and it is rolled
                            // back when disposed.
                            using (SqlTransaction sqlTransaction = connection.BeginTransaction())
                            {
                                try
                                {
                                    #region Stock Take Cycle List

                                    // A null StockTakeCycleList throws here and reaches the outer
                                    // catch as an error envelope; an empty list inserts nothing
                                    // and still reports success.
                                    foreach (var stockTakeCycleMItem in request.StockTakeCycleList)
                                    {
                                        ///Block Code When Document MID Is Empty
                                        if (string.IsNullOrEmpty(stockTakeCycleMItem.DocumentMID))
                                        {
                                            throw new Exception("[" + typeof(CreateStockTakeCycle).Name + "] " + $"No Document MID Found.");
                                        }

                                        // Every row is stored as closed, with ClosedDate taken
                                        // from DocumentDate and PostMID equal to the key, e.g.
                                        // DocumentMID "M1" gives ID "M1" and PostMID "M1".
                                        var newMItem = new AcWelroNiaStockTakeCycle
                                        {
                                            AcWelroNiaStockTakeCycleID = stockTakeCycleMItem.DocumentMID,
                                            IsClosed = true,
                                            ClosedDate = stockTakeCycleMItem.DocumentDate,
                                            AcDYMCompanyID = galsarobConfiguration.AcDYMCompanyID,
                                            AcWelroNiaConnectionID = request.ConnectionID,
                                            AcDYMLocationID = stockTakeCycleMItem.LocationID,
                                            AcWelroNiaTerminalID = request.TerminalID,
                                            Remark = stockTakeCycleMItem.Remark,
                                            PostMID = stockTakeCycleMItem.DocumentMID,
                                            CreatedOn = stockTakeCycleMItem.CreatedOn,
                                            CreatedBy = ExecUserID,
                                        };

                                        await InsertStockTakeCycle(connection, sqlTransaction, newMItem);
                                    }

                                    #endregion End Stock Take Cycle List

                                    // The SQL transaction is committed before the scope is
                                    // completed; both must succeed before the response can report
                                    // success.
                                    sqlTransaction.Commit();
                                    transaction.Complete();
                                }
                                catch (SqlException sqlEx)
                                {
                                    // Each case rethrows a plain Exception whose message is
                                    // prefixed with the CreateStockTakeCycle type name in
                                    // brackets; for -2, the client's time-out number, the driver
                                    // text is replaced by a fixed message for the caller.
                                    switch (sqlEx.Number)
                                    {
                                        case -2: throw new Exception("[" + typeof(CreateStockTakeCycle).Name + "] " + "Server Requests Time Out Please Contact System Administrator.");
                                        case 207: throw new Exception("[" + typeof(CreateStockTakeCycle).Name + "] " + sqlEx.Message);
                                        case 208: throw new Exception("[" + typeof(CreateStockTakeCycle).Name + "] " + sqlEx.Message);
                                        default: throw new Exception("[" + typeof(CreateStockTakeCycle).Name + "] " + $"{sqlEx.Message}");
                                    }
                                }
                                catch (Exception ex)
                                {
                                    throw ex;
                                }
                                finally
                                {
                                    // Runs on success and failure alike, before the transaction
                                    // and scope are disposed.
                                    await connection.CloseAsync();
                                }
                            }
                        }
                    }
                }

                // Reached only when every insert and both commits finished without throwing.
                Response.IsError = false;
                Response.Message = "Successfully";
            }
            catch (Exception ex)
            {
                // Any exception from the setup check, lock, connection, ID check or inserts lands
                // here. Its message becomes ErrorMessage, and the exception is stored under the
                // WelroNiaSyncBatch reference with the request and response text.
                Response.IsError = true;
                Response.ErrorMessage = ex.Message;
                var extra = $"Request: {request} Response: {Response}";
                _exceptionLogService.StoreException(exception: ex, reference: nameof(WelroNiaLogReference.WelroNiaSyncBatch), extra: extra);
            }

            return Response;
        }

        /// <summary>
        /// Inserts one AcWelroNiaStockTakeCycle row through the caller's connection and
        /// transaction, so it is committed or rolled back together with the rest of the batch.
        /// </summary>
        private async Task InsertStockTakeCycle(SqlConnection connection, SqlTransaction transaction, AcWelroNiaStockTakeCycle newMItem)
        {
            // Column order matches the parameter list; the PostMID column is filled from
            // @PostDocumentNo.
            string insertQuery = $@"INSERT INTO AcWelroNiaStockTakeCycle (AcWelroNiaStockTakeCycleID, IsClosed, ClosedDate, AcDYMCompanyID, AcWelroNiaConnectionID, AcDYMLocationID, AcWelroNiaTerminalID, Remark, PostMID, CreatedOn, CreatedBy ) 
        VALUES (@DocumentMID, @IsClosed, @ClosedDate, @CompanyID, @ConnectionID, @LocationID, @TerminalID, @Remark, @PostDocumentNo, @CreatedOn, @CreatedBy )";

            // Create the SqlCommand
            using (SqlCommand command = new SqlCommand(insertQuery, connection, transaction))
            {
                // Add SQL parameters with values
                command.Parameters.AddWithValue("@DocumentMID", newMItem.AcWelroNiaStockTakeCycleID);
                command.Parameters.AddWithValue("@IsClosed", newMItem.IsClosed);
                command.Parameters.AddWithValue("@ClosedDate", newMItem.ClosedDate);
                command.Parameters.AddWithValue("@CompanyID", newMItem.AcDYMCompanyID);
                command.Parameters.AddWithValue("@ConnectionID", newMItem.AcWelroNiaConnectionID);
                command.Parameters.AddWithValue("@LocationID", newMItem.AcDYMLocationID);
                command.Parameters.AddWithValue("@TerminalID", newMItem.AcWelroNiaTerminalID);
                // Remark is the only value mapped from null to DBNull.Value; AddWithValue given a
                // null value would leave the parameter without a value.
                command.Parameters.AddWithValue("@Remark", newMItem.Remark ?? (object)DBNull.Value);
                command.Parameters.AddWithValue("@PostDocumentNo", newMItem.PostMID);
                command.Parameters.AddWithValue("@CreatedOn", newMItem.CreatedOn);
                command.Parameters.AddWithValue("@CreatedBy", newMItem.CreatedBy);

                // Execute the SQL statement
                command.CommandTimeout = 500;
                // The 500-second CommandTimeout set above applies to this call; exceeding it
                // raises the -2 time-out that the caller maps to its fixed message.
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
