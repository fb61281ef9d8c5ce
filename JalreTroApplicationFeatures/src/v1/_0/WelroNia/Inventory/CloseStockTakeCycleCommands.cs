/*
 * Closes a stock take cycle and turns its counted lines into a stock take document. The handler
 * checks the integration setup and loads the open cycle. It marks the cycle closed with the
 * remark, the closing user and the UTC time, and saves that through the EF context inside a
 * TransactionScope. Then, on its own SqlConnection opened from the "MultiTenantSharedDbConnection"
 * connection string, it gets a post document number from a stored procedure. If no stock take
 * carries that number yet, it inserts one master row and one detail row per cycle line in a single
 * SQL transaction. An audit entry follows, and any exception returns a server error envelope with
 * the exception message.
 */
using System.Data;
using System.Transactions;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities.WelroNia;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class CloseStockTakeCycleCommand : IRequest<Envelope<CommonResponseWelroNia>>
    {
        public string ConnectionID { get; set; }
        public string TerminalID { get; set; }
        public string StockTakeCycleID { get; set; }
        /// <summary>
        /// Optional; the value is copied onto the cycle and from there onto the stock take master
        /// row.
        /// </summary>
        public string? Remark { get; set; }
    }
    public class CloseStockTakeCycleHandler : IRequestHandler<CloseStockTakeCycleCommand, Envelope<CommonResponseWelroNia>>
    {
        private readonly IHttpContextAccessor httpContextAccessor;
        private readonly IApplicationDbContext dbContext;
        private readonly IWelroNiaService welroNiaService;
        private readonly IAuditService auditService;
        private readonly IConfiguration configuration;
        public CloseStockTakeCycleHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService, IAuditService auditService, IConfiguration configuration)
        {
            this.httpContextAccessor = httpContextAccessor;
            this.dbContext = dbContext;
            this.welroNiaService = welroNiaService;
            this.auditService = auditService;
            this.configuration = configuration;
        }

        public async Task<Envelope<CommonResponseWelroNia>> Handle(CloseStockTakeCycleCommand request, CancellationToken cancellationToken)
        {
            try
            {
                string userId = httpContextAccessor.GetUserId();

                CheckWelroNiaSetupResponse checkWelroNiaSetupResponse = await welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand() { ConnectionID = request.ConnectionID });
                // Unlike the pre-close check, a store without the setup gets Ok with
                // Response.IsSuccess false and a message, so callers must read the inner flag and
                // not only the envelope status.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia()
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        Response = new ExecResponseWelroNia
                        {
                            DocumentMID = request.StockTakeCycleID,
                            IsSuccess = false,
                            Message = string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_SysSetup),
                        }
                    });
                }

                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_DBConnection), false);
                }

                // Same lookup as the pre-close check: the cycle ID is matched case-insensitively
                // and the connection ID exactly.
                AcWelroNiaStockTakeCycle? existStockTakeC = await dbContext.AcWelroNiaStockTakeCycle.Where(c => c.AcWelroNiaConnectionID == request.ConnectionID && c.AcWelroNiaStockTakeCycleID.ToLower() == request.StockTakeCycleID.ToLower()).FirstOrDefaultAsync();
                if (existStockTakeC == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_StockTakeCycle), false);
                }

                if (existStockTakeC.IsClosed == true)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(AppResources.Resource.Item_IsClosed, AppResources.Resource.WelroNia_StockTakeCycle + "[" + request.StockTakeCycleID + "]"), false);
                }

                // These assignments only change the tracked entity; nothing reaches the database
                // until SaveChangesAsync below.
                existStockTakeC.IsClosed = true;
                existStockTakeC.Remark = request.Remark;
                existStockTakeC.ClosedBy = userId;
                existStockTakeC.ModifiedBy = userId;
                existStockTakeC.ModifiedOn = DateTime.UtcNow;

                // The close is committed here, before the stock take rows are written on another
                // connection; the two steps do not share a transaction, so an error in the second
                // step leaves the cycle already closed.
                using (var transaction = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    dbContext.AcWelroNiaStockTakeCycle.Update(existStockTakeC);
                    await dbContext.SaveChangesAsync(cancellationToken);

                    // Without Complete, disposing the scope rolls back the save and the cycle
                    // stays open.
                    transaction.Complete();
                }

                // The closed cycle's counted lines become one stock take, numbered from the "STOCK TAKE" series.
                using (var connection = new SqlConnection(configuration.GetConnectionString("MultiTenantSharedDbConnection")))
                {
                    await connection.OpenAsync(cancellationToken);
                    // Every command in the helper methods gets this transaction passed in, because
                    // SqlClient refuses to run a command without its transaction on a connection
                    // that has a pending local transaction.
                    using var sqlTransaction = connection.BeginTransaction();
                    // The number is drawn inside the same SQL transaction, using the cycle's
                    // location and the connection ID.
                    string postDocumentNo = await GenerateNewPostDocumentNo(connection, sqlTransaction, request.ConnectionID, existStockTakeC.AcDYMLocationID);
                    // If the number is already on a stock take, the block is skipped and the
                    // transaction is disposed without a commit, so no stock take is written; the
                    // handler still goes on to the audit and the success response.
                    if (!await CheckPostDocumenNoExists(connection, sqlTransaction, postDocumentNo))
                    {
                        // The cycle headers are joined to their detail lines and only the details
                        // are kept. The read goes through the EF context, outside the SQL
                        // transaction, and filters by the loaded cycle's exact ID rather than the
                        // request's ID.
                        var cycleLines = await dbContext.AcWelroNiaStockTakeCycleM.Where(m => m.AcWelroNiaStockTakeCycleID == existStockTakeC.AcWelroNiaStockTakeCycleID).Join(dbContext.AcWelroNiaStockTakeCycleD, m => m.AcWelroNiaStockTakeCycleMID, d => d.AcWelroNiaStockTakeCycleMID, (m, d) => d).ToListAsync(cancellationToken);
                        // The master row reuses the cycle ID as its own ID and takes status 0, the
                        // post number, and a TotalItem equal to the number of detail lines read.
                        await InsertStockTakeMaster(connection, sqlTransaction, new AcWelroNiaStockTakeM { AcWelroNiaStockTakeMID = existStockTakeC.AcWelroNiaStockTakeCycleID, DocumentDate = DateTime.UtcNow, Status = 0, AcDYMCompanyID = existStockTakeC.AcDYMCompanyID, AcWelroNiaConnectionID = existStockTakeC.AcWelroNiaConnectionID, AcDYMLocationID = existStockTakeC.AcDYMLocationID, AcWelroNiaTerminalID = existStockTakeC.AcWelroNiaTerminalID, Remark = existStockTakeC.Remark, TotalItem = cycleLines.Count, PostMID = postDocumentNo, CreatedOn = DateTime.UtcNow, CreatedBy = userId });
                        // Detail rows reuse the cycle detail IDs, and ItemNo counts from 1: three
                        // lines get ItemNo 1, 2 and 3 under the cycle's ID.
                        for (int i = 0; i < cycleLines.Count; i++)
                            await InsertStockTakeDetail(connection, sqlTransaction, new AcWelroNiaStockTakeD { AcWelroNiaStockTakeDID = cycleLines[i].AcWelroNiaStockTakeCycleDID, AcWelroNiaStockTakeMID = existStockTakeC.AcWelroNiaStockTakeCycleID, AcDYMStockID = cycleLines[i].AcDYMStockID, AcDYMUOMID = cycleLines[i].AcDYMUOMID, Quantity = cycleLines[i].Quantity, ItemNo = i + 1, CreatedOn = DateTime.UtcNow, CreatedBy = userId });
                        // The commit comes only after the master and all detail rows are inserted;
                        // if any insert throws, the using disposes the transaction uncommitted and
                        // the catch returns a server error.
                        await sqlTransaction.CommitAsync(cancellationToken);
                    }
                }

                // Audit log if needed
                await auditService.LogAudit(dbContext, "AcStockTakeCycleClosed", "Closed", request.StockTakeCycleID, userId, JsonConvert.SerializeObject(request));

                // The success message is built from the stock take resource text, with the cycle
                // ID in parentheses.
                var response = new CommonResponseWelroNia()
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    Response = new ExecResponseWelroNia
                    {
                        DocumentMID = request.StockTakeCycleID,
                        IsSuccess = true,
                        Message = string.Format(AppResources.Resource.Item_DeleteSuccessfully, AppResources.Resource.WelroNia_StockTake + "(" + request.StockTakeCycleID + ")")
                    }
                };

                return Envelope<CommonResponseWelroNia>.Result.Ok(response);

            }
            catch (Exception ex) { return Envelope<CommonResponseWelroNia>.Result.ServerError(ex.Message, false); }
        }

        /// <summary>
        /// Calls the number-series stored procedure with doc type "STOCK TAKE". The generated
        /// number comes back through a VarChar output parameter of up to 20 characters, and it can
        /// be read only after the command has run.
        /// </summary>
        private async Task<string> GenerateNewPostDocumentNo(SqlConnection connection, SqlTransaction transaction, string connectionID, string? locationID)
        {
            using (var command = new SqlCommand("WelroNia_GenerateSysDocNo", connection, transaction))
            {
                command.CommandType = CommandType.StoredProcedure;

                command.Parameters.AddWithValue("@ConnectionID", connectionID);
                command.Parameters.AddWithValue("@LocationID", locationID);
                command.Parameters.AddWithValue("@DocType", "STOCK TAKE");

                var outputParam = new SqlParameter("@PostDocumentNo", SqlDbType.VarChar, 20) { Direction = ParameterDirection.Output };
                command.Parameters.Add(outputParam);

                await command.ExecuteNonQueryAsync();  // Execute the stored procedure

                return outputParam.Value.ToString(); // Return the generated PostDocumentNo
            }
        }

        /// <summary>
        /// Returns whether any stock take master row already has this post number. COUNT(1) is cast
        /// to int, and any count above zero counts as taken.
        /// </summary>
        private async Task<bool> CheckPostDocumenNoExists(SqlConnection connection, SqlTransaction transaction, string postDocumentID)
        {
            using (var command = new SqlCommand("SELECT COUNT(1) FROM AcWelroNiaStockTakeM WHERE PostMID = @PostDocumentNo", connection, transaction))
            {
                command.Parameters.AddWithValue("@PostDocumentNo", postDocumentID);
                int count = (int)await command.ExecuteScalarAsync();
                return count > 0;  // Returns true if PostDocumentNo exists
            }
        }

        /// <summary>
        /// Writes one stock take master row, mapping each entity field to a named SQL parameter
        /// within the caller's transaction.
        /// </summary>
        private async Task InsertStockTakeMaster(SqlConnection connection, SqlTransaction transaction, AcWelroNiaStockTakeM newMItem)
        {
            using (var command = new SqlCommand(
                @"INSERT INTO AcWelroNiaStockTakeM (AcWelroNiaStockTakeMID, DocumentDate, Status, AcDYMCompanyID, AcWelroNiaConnectionID, AcDYMLocationID, AcWelroNiaTerminalID, Remark, TotalItem, PostMID, CreatedOn, CreatedBy ) 
        VALUES (@DocumentMID, @DocumentDate, @Status, @CompanyID, @ConnectionID, @LocationID, @TerminalID, @Remark, @TotalItem, @PostDocumentNo, @CreatedOn, @CreatedBy )",
                connection, transaction))
            {
                command.Parameters.AddWithValue("@DocumentMID", newMItem.AcWelroNiaStockTakeMID);
                command.Parameters.AddWithValue("@DocumentDate", newMItem.DocumentDate);
                command.Parameters.AddWithValue("@Status", newMItem.Status);
                command.Parameters.AddWithValue("@CompanyID", newMItem.AcDYMCompanyID);
                command.Parameters.AddWithValue("@ConnectionID", newMItem.AcWelroNiaConnectionID);
                command.Parameters.AddWithValue("@LocationID", newMItem.AcDYMLocationID);
                command.Parameters.AddWithValue("@TerminalID", newMItem.AcWelroNiaTerminalID);
                // A null remark is mapped to DBNull so it is written as SQL NULL.
                command.Parameters.AddWithValue("@Remark", (object)newMItem.Remark ?? DBNull.Value);
                command.Parameters.AddWithValue("@TotalItem", newMItem.TotalItem);
                command.Parameters.AddWithValue("@PostDocumentNo", newMItem.PostMID);
                command.Parameters.AddWithValue("@CreatedOn", newMItem.CreatedOn);
                command.Parameters.AddWithValue("@CreatedBy", newMItem.CreatedBy);

                await command.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Writes one stock take detail row, linked to its master through AcWelroNiaStockTakeMID,
        /// within the caller's transaction.
        /// </summary>
        private async Task InsertStockTakeDetail(SqlConnection connection, SqlTransaction transaction, AcWelroNiaStockTakeD newDItem)
        {
            using (var command = new SqlCommand(
                @"INSERT INTO AcWelroNiaStockTakeD (AcWelroNiaStockTakeDID, AcWelroNiaStockTakeMID, AcDYMStockID, AcDYMUOMID, Quantity, ItemNo, CreatedOn, CreatedBy) 
        VALUES (@DocumentDID, @DocumentMID, @StockID, @UnitID, @Quantity, @ItemNo, @CreatedOn, @CreatedBy)",
                connection, transaction))
            {
                command.Parameters.AddWithValue("@DocumentDID", newDItem.AcWelroNiaStockTakeDID);
                command.Parameters.AddWithValue("@DocumentMID", newDItem.AcWelroNiaStockTakeMID);
                command.Parameters.AddWithValue("@StockID", newDItem.AcDYMStockID);
                command.Parameters.AddWithValue("@UnitID", newDItem.AcDYMUOMID);
                command.Parameters.AddWithValue("@Quantity", newDItem.Quantity);
                command.Parameters.AddWithValue("@ItemNo", newDItem.ItemNo);
                command.Parameters.AddWithValue("@CreatedOn", newDItem.CreatedOn);
                command.Parameters.AddWithValue("@CreatedBy", newDItem.CreatedBy);

                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
