/*
 * Completes one stock take master record. Handle checks the setup for the connection through
 * IWelroNiaService, loads the master by connection and MID, and refuses it when it is missing,
 * already completed or has any detail line still awaiting a restock take. It then sets the status
 * to Completed, gives the record a post number from a stored procedure if it has none, saves
 * through the DbContext inside a TransactionScope, writes an audit entry and returns a success
 * envelope. The insert helpers write master and detail rows with plain SQL on a connection and
 * transaction the caller supplies.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Enums;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Domain.Entities.WelroNia;
using System;
using System.Data;
using System.Linq;
using System.Net.Http;
using System.Security.Claims;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

/// <summary>
/// Request naming the connection and the stock take master to complete;
/// CompleteStockTakeCommandValidator requires both to be non-empty.
/// </summary>
public class CompleteStockTakeCommand : IRequest<Envelope<CommonResponseWelroNia>>
{
    public string ConnectionID { get; set; } = null!;
    public string StockTakeMID { get; set; } = null!;
}

public class CompleteStockTakeHandler : IRequestHandler<CompleteStockTakeCommand, Envelope<CommonResponseWelroNia>>
{
    IHttpContextAccessor _httpContextAccessor;
    IApplicationDbContext _dbContext;
    IWelroNiaService _welroNiaService;
    IAuditService _auditService;
    IConfiguration _configuration;
    /// <summary>
    /// Dependencies are injected; the configuration is read only for the
    /// MultiTenantSharedDbConnection string used when numbering.
    /// </summary>
    public CompleteStockTakeHandler(IHttpContextAccessor httpContextAccessor,
                IApplicationDbContext dbContext,
                IWelroNiaService welroNiaService,
                IAuditService auditService,
                IConfiguration configuration)
    {
        _httpContextAccessor = httpContextAccessor;
        _dbContext = dbContext;
        _welroNiaService = welroNiaService;
        _auditService = auditService;
        _configuration = configuration;
    }

    public async Task<Envelope<CommonResponseWelroNia>> Handle(CompleteStockTakeCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // The user ID is read before any checks but is used only for the audit entry after the
            // save.
            string userId = _httpContextAccessor.GetUserId();

            // Step 1 : Check ERP WelroNia Setting
            var setupResult = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });
            // A missing setup is reported as an Ok envelope with IsSuccess false, so the caller
            // still gets the setup result in CheckWelroNiaSetup rather than a bare error.
            if (!setupResult.IsWelroNiaSetup)
            {
                var response = new CommonResponseWelroNia
                {
                    CheckWelroNiaSetup = setupResult,
                    Response = new ExecResponseWelroNia
                    {
                        DocumentMID = request.StockTakeMID,
                        IsSuccess = false,
                        Message = string.Format(Resource.Item_NotFound, Resource.WelroNia_SysSetup)
                    }
                };
                return Envelope<CommonResponseWelroNia>.Result.Ok(response);
            }

            // When the setup is present but has no current connection, the handler returns a
            // BadRequest and no setup details.
            if (setupResult.CurrentConnection == null)
            {
                return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
            }
            // The connection ID must match exactly, while the MID is compared after ToLower on
            // both sides, so a request for "st-001" finds "ST-001"; if several rows match, only
            // the first is used.
            var existStockTake = await _dbContext.AcWelroNiaStockTakeM
                            .Where(c => c.AcWelroNiaConnectionID == request.ConnectionID &&
                                    c.AcWelroNiaStockTakeMID.ToLower() == request.StockTakeMID.ToLower())
                            .FirstOrDefaultAsync();
            if (existStockTake == null)
            {
                return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_StockTake), false);
            }

            //check if already Completed
            if (existStockTake.Status == (int)StockTakeStatusEnum.Completed)
            {
                // A second completion is rejected; the message puts the MID in square brackets
                // after the stock take label, for example "...[ST-001]".
                return Envelope<CommonResponseWelroNia>.Result
                    .BadRequest(string.Format(Resource.Item_IsCompleted, Resource.WelroNia_StockTake + "[" + request.StockTakeMID + "]"), false);
            }

            //check if any detail is still pending restock take
            int existStockTakeDPendingCount = await _dbContext.AcWelroNiaStockTakeD.CountAsync(x => x.AcWelroNiaStockTakeMID.ToLower() == request.StockTakeMID.ToLower() && x.IsPendingReStockTake == true);
            // Details are matched on the MID alone, case-insensitively; a single line flagged
            // IsPendingReStockTake blocks completion and nothing is changed.
            if (existStockTakeDPendingCount > 0)
            {
                return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.ValidationError_CompleteFailed_HasPendingRestock, Resource.WelroNia_StockTake + "[" + request.StockTakeMID + "]"), false);
            }

            //update stock take status to `Completed`
            existStockTake.Status = (int)StockTakeStatusEnum.Completed;

            // A completed stock take not numbered yet takes its number from the "STOCK TAKE" series.
            if (string.IsNullOrEmpty(existStockTake.PostMID))
            {
                // The status set above lives only in the tracked entity until SaveChangesAsync
                // below, so a post number assigned here is saved in the same update. Numbering
                // runs on a separate ADO.NET connection, not through the DbContext.
                using var connection = new SqlConnection(_configuration.GetConnectionString("MultiTenantSharedDbConnection"));
                await connection.OpenAsync(cancellationToken);
                // The stored procedure and the duplicate check share this transaction, which is
                // committed only when the number is unused. Otherwise it is rolled back when
                // disposed, PostMID stays empty and the stock take is still completed without a
                // number.
                using var transaction = connection.BeginTransaction();
                // The number series is chosen by the connection, the stock take's location and the
                // fixed document type that GenerateNewPostDocumentNo passes.
                string postDocumentNo = await GenerateNewPostDocumentNo(connection, transaction, request.ConnectionID, existStockTake.AcDYMLocationID);
                if (!await CheckPostDocumenNoExists(connection, transaction, postDocumentNo))
                {
                    existStockTake.PostMID = postDocumentNo;
                    await transaction.CommitAsync(cancellationToken);
                }
            }

            // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction follow the
            // await in SaveChangesAsync; without Complete the scope rolls the save back when
            // disposed.
            using (var tx = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                //update master
                _dbContext.AcWelroNiaStockTakeM.Update(existStockTake);
                await _dbContext.SaveChangesAsync(cancellationToken);

                tx.Complete();
            }

            // Audit trail
            await _auditService.LogAudit(
                       _dbContext,
                       "AcStockTakeM",
                       "Completed",
                       request.StockTakeMID,
                       userId,
                       JsonConvert.SerializeObject(request));

            // The audit call above runs after the scope has committed, so if it throws, the catch
            // returns ServerError although the stock take is already stored as completed. The
            // success message wraps the MID in round brackets.
            var result = new CommonResponseWelroNia
            {
                CheckWelroNiaSetup = setupResult,
                Response = new ExecResponseWelroNia
                {
                    DocumentMID = request.StockTakeMID,
                    IsSuccess = true,
                    Message = string.Format(Resource.Item_Complete_Successfully, Resource.WelroNia_StockTake + "(" + request.StockTakeMID + ")")
                }
            };

            return Envelope<CommonResponseWelroNia>.Result.Ok(result);
        }
        catch (Exception ex)
        {
            // Any exception from the checks, the numbering, the save or the audit ends here, and
            // only its message is returned in a ServerError envelope.
            return Envelope<CommonResponseWelroNia>.Result.ServerError(ex.Message, false);
        }
    }


    async Task<string> GenerateNewPostDocumentNo(SqlConnection connection, SqlTransaction transaction, string connectionID, string locationID)
    {
        using (SqlCommand command = new SqlCommand("WelroNia_GenerateSysDocNo", connection, transaction))
        {
            command.CommandType = CommandType.StoredProcedure;
            command.Parameters.AddWithValue("@ConnectionID", connectionID);
            command.Parameters.AddWithValue("@LocationID", locationID);
            command.Parameters.AddWithValue("@DocType", "STOCK TAKE");

            // The output parameter is declared as VarChar of size 20, so at most 20 characters
            // come back.
            SqlParameter outputParam = new SqlParameter("@PostDocumentNo", SqlDbType.VarChar, 20) { Direction = ParameterDirection.Output };
            command.Parameters.Add(outputParam);

            await command.ExecuteNonQueryAsync();
            // The output value is filled only after execution; if the procedure leaves it as
            // DBNull, ToString returns an empty string.
            return outputParam.Value.ToString();
        }
    }

    /// <summary>
    /// Returns true when at least one stock take master already holds this PostMID; COUNT yields an
    /// int, so the scalar result is cast directly. It runs inside the caller's transaction.
    /// </summary>
    async Task<bool> CheckPostDocumenNoExists(SqlConnection connection, SqlTransaction transaction, string postDocumentID)
    {
        using (SqlCommand command = new SqlCommand("SELECT COUNT(1) FROM AcWelroNiaStockTakeM WHERE PostMID = @PostDocumentNo", connection, transaction))
        {
            command.Parameters.AddWithValue("@PostDocumentNo", postDocumentID);
            int count = (int)await command.ExecuteScalarAsync();
            return count > 0;
        }
    }
    /// <summary>
    /// Writes one stock take master row from the entity with parameterised SQL inside the caller's
    /// transaction. Remark is sent as DBNull.Value when null, because a parameter whose value is
    /// null counts as not supplied.
    /// </summary>
    async Task InsertStockTakeMaster(SqlConnection connection, SqlTransaction transaction, AcWelroNiaStockTakeM newMItem)
    {
        using (SqlCommand command = new SqlCommand(@"INSERT INTO AcWelroNiaStockTakeM (AcWelroNiaStockTakeMID, DocumentDate, Status, AcDYMCompanyID, AcWelroNiaConnectionID, AcDYMLocationID, AcWelroNiaTerminalID, Remark, TotalItem, PostMID, CreatedOn, CreatedBy ) 
        VALUES (@DocumentMID, @DocumentDate, @Status, @CompanyID, @ConnectionID, @LocationID, @TerminalID, @Remark, @TotalItem, @PostDocumentNo, @CreatedOn, @CreatedBy )", connection, transaction))
        {
            command.Parameters.AddWithValue("@DocumentMID", newMItem.AcWelroNiaStockTakeMID);
            command.Parameters.AddWithValue("@DocumentDate", newMItem.DocumentDate);
            command.Parameters.AddWithValue("@Status", newMItem.Status);
            command.Parameters.AddWithValue("@CompanyID", newMItem.AcDYMCompanyID);
            command.Parameters.AddWithValue("@ConnectionID", newMItem.AcWelroNiaConnectionID);
            command.Parameters.AddWithValue("@LocationID", newMItem.AcDYMLocationID);
            command.Parameters.AddWithValue("@TerminalID", newMItem.AcWelroNiaTerminalID);
            command.Parameters.AddWithValue("@Remark", newMItem.Remark ?? (object)DBNull.Value);
            command.Parameters.AddWithValue("@TotalItem", newMItem.TotalItem);
            command.Parameters.AddWithValue("@PostDocumentNo", newMItem.PostMID);
            command.Parameters.AddWithValue("@CreatedOn", newMItem.CreatedOn);
            command.Parameters.AddWithValue("@CreatedBy", newMItem.CreatedBy);

            await command.ExecuteNonQueryAsync();
        }
    }

    /// <summary>
    /// Writes one detail row, linked to its master through AcWelroNiaStockTakeMID, with stock,
    /// unit, quantity and item number, on the caller's connection and transaction.
    /// </summary>
    async Task InsertStockTakeDetail(SqlConnection connection, SqlTransaction transaction, AcWelroNiaStockTakeD newDItem)
    {
        using (SqlCommand command = new SqlCommand(@"INSERT INTO AcWelroNiaStockTakeD (AcWelroNiaStockTakeDID, AcWelroNiaStockTakeMID, AcDYMStockID, AcDYMUOMID, Quantity, ItemNo, CreatedOn, CreatedBy) 
        VALUES (@DocumentDID, @DocumentMID, @StockID, @UnitID, @Quantity, @ItemNo, @CreatedOn, @CreatedBy)", connection, transaction))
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
