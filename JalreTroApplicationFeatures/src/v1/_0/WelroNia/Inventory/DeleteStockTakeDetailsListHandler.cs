/*
 * Removes a chosen set of detail lines from one stock take document and keeps the rest of the
 * document consistent. The handler checks the setup and the connection, then confirms that the
 * master document belongs to the given connection. Inside one ambient transaction it loads the
 * matching detail rows, clears their earlier audit rows and deletes the details. It then renumbers
 * the remaining lines, recounts the master's total and adds one deletion audit row per removed
 * line. A general audit entry is written only after commit, and the validator below requires a
 * connection ID, a document ID and a non-empty list of detail IDs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using Microsoft.AspNetCore.Http;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using FluentValidation;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;
using JalreTro.Domain.Entities.WelroNia;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    /// <summary>
    /// Each stage can end the request early: setup check, connection check, master lookup and
    /// detail match. Anything thrown along the way is turned into a server-error envelope by the
    /// outer catch.
    /// </summary>
    public class DeleteStockTakeDetailsListHandler : IRequestHandler<DeleteStockTakeDetailsListCommand, Envelope<CommonResponseWelroNia>>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IApplicationDbContext _context;
        private readonly IWelroNiaService _welroNiaService;
        private readonly ExceptionLogService _exceptionLogService;
        private readonly IAuditService _auditService;

        public DeleteStockTakeDetailsListHandler(
            IHttpContextAccessor httpContextAccessor,
            IApplicationDbContext dbContext,
            IWelroNiaService welroNiaService,
            ExceptionLogService exceptionLogService,
            IAuditService auditService)
        {
            _httpContextAccessor = httpContextAccessor;
            _context = dbContext;
            _welroNiaService = welroNiaService;
            _exceptionLogService = exceptionLogService;
            _auditService = auditService;
        }

        public async Task<Envelope<CommonResponseWelroNia>> Handle(DeleteStockTakeDetailsListCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var userId = _httpContextAccessor.GetUserId();

                var checkWelroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
                {
                    ConnectionID = request.ConnectionID,
                });

                // An unfinished setup is reported as Ok with IsSuccess false rather than as an
                // error, so callers must read Response.IsSuccess as well as the envelope status.
                if (!checkWelroNiaSetup.IsWelroNiaSetup)
                {
                    return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetup,
                        Response = new ExecResponseWelroNia
                        {
                            DocumentMID = request.DocumentMID,
                            IsSuccess = false,
                            Message = string.Format(Resource.Item_NotFound, Resource.WelroNia_SysSetup),
                        }
                    });
                }

                if (checkWelroNiaSetup.CurrentConnection == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }

                // The master must match both the connection and the document ID, so a document ID
                // that belongs to another connection is reported as not found.
                var existStockTakeM = await _context.AcWelroNiaStockTakeM.Where(c => c.AcWelroNiaConnectionID == request.ConnectionID && c.AcWelroNiaStockTakeMID == request.DocumentMID).FirstOrDefaultAsync();
                if (existStockTakeM == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_StockTake), false);
                }

                // Get the items to delete - ensure case-insensitive comparison for DIDs
                var documentDIDsToDelete = request.DocumentDIDList.Select(x => x.ToLower()).ToHashSet();
                // Declared outside the transaction block because the success message after commit
                // reports its count. The set above drops duplicates, so "A1" and "a1" count once,
                // and a null entry in the request list makes ToLower throw, which ends as a server
                // error.
                List<AcWelroNiaStockTakeD> detailsToDelete = new List<AcWelroNiaStockTakeD>();

                try
                {
                    // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction flow
                    // across the awaits below; without it the scope would not follow async
                    // continuations.
                    using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                    {
                        // Get all details for this document first with case-insensitive comparison
                        detailsToDelete = await _context.AcWelroNiaStockTakeD
                       .Where(d =>
                           d.AcWelroNiaStockTakeMID.ToLower() == request.DocumentMID.ToLower() &&
                           documentDIDsToDelete.Contains(d.AcWelroNiaStockTakeDID.ToLower()))
                       .ToListAsync(cancellationToken);

                        // Only IDs that belong to this document are matched, and others are
                        // ignored. If none match, the scope is disposed without Complete before
                        // anything has been written.
                        if (detailsToDelete.Count == 0)
                        {
                            return Envelope<CommonResponseWelroNia>.Result.BadRequest("No matching details found to delete.", false);
                        }

                        // Build the audit entries BEFORE deleting the details
                        var auditLogsList = detailsToDelete.Select(d => new AcWelroNiaDetailsAuditLog
                        {
                            AcWelroNiaDetailsAuditLogID = Guid.NewGuid().ToString(),
                            AcWelroNiaDID = d.AcWelroNiaStockTakeDID,
                            OldQuantity = d.Quantity,
                            NewQuantity = 0,
                            DetailsType = "STOCK TAKE",
                            AuditLogType = "D", // D for Delete
                            CreatedBy = userId,
                            CreatedOn = DateTime.UtcNow
                        }).ToList();

                        // STEP 1: Delete audit logs FIRST using raw SQL to avoid foreign key constraint violation
                        var idsToDelete = string.Join(",", detailsToDelete.Select(d => $"'{d.AcWelroNiaStockTakeDID?.Replace("'", "''")}'"));
                        // Each ID is wrapped in single quotes with any embedded quote doubled, so
                        // IDs ab and c'd become 'ab','c''d'.
                        if (!string.IsNullOrEmpty(idsToDelete))
                        {
                            var deleteAuditSql = $@"
                        DELETE FROM AcWelroNiaDetailsAuditLogs 
                        WHERE AcWelroNiaDID IN ({idsToDelete})";

                            // Removes every earlier audit row for these detail IDs, whatever its
                            // detail type. The entries built above are inserted only in step 4, so
                            // this delete does not catch them.
                            await _context.Database.ExecuteSqlRawAsync(deleteAuditSql, cancellationToken);
                        }

                        // STEP 2: Now delete the details (parent records)
                        _context.AcWelroNiaStockTakeD.RemoveRange(detailsToDelete);
                        // This save must run before the renumbering SQL; otherwise the removed
                        // rows would still be in the table and would be counted and numbered.
                        await _context.SaveChangesAsync(cancellationToken);

                        // STEP 3: Update ItemNo using raw SQL (more efficient)
                        var renumberSql = @"
                    WITH RenumberedDetails AS (
                        SELECT 
                            AcWelroNiaStockTakeDID,
                            ROW_NUMBER() OVER (ORDER BY AcDYMStockID, AcDYMUOMID) AS NewItemNo
                        FROM AcWelroNiaStockTakeD
                        WHERE AcWelroNiaStockTakeMID = @p0
                    )
                    UPDATE d
                    SET d.ItemNo = rd.NewItemNo
                    FROM AcWelroNiaStockTakeD d
                    INNER JOIN RenumberedDetails rd ON d.AcWelroNiaStockTakeDID = rd.AcWelroNiaStockTakeDID";

                        // The remaining lines get ItemNo 1..n ordered by AcDYMStockID then
                        // AcDYMUOMID, not by their old ItemNo. For example, with five lines where
                        // two are deleted, the three survivors become 1, 2, 3 in that sort order.
                        await _context.Database.ExecuteSqlRawAsync(renumberSql, new object[] { request.DocumentMID });

                        // Update total item count using SQL for efficiency
                        var updateMasterSql = @"
                    UPDATE AcWelroNiaStockTakeM
                    SET TotalItem = (
                        SELECT COUNT(*) 
                        FROM AcWelroNiaStockTakeD 
                        WHERE AcWelroNiaStockTakeMID = @p0
                    )
                    WHERE AcWelroNiaStockTakeMID = @p0";

                        // TotalItem is recounted from the table rather than decremented, so it
                        // equals the remaining detail count even if it was off before; @p0 is a
                        // single parameter used twice.
                        await _context.Database.ExecuteSqlRawAsync(updateMasterSql, new object[] { request.DocumentMID });

                        // STEP 4: Add NEW audit logs for deletion
                        await _context.AcWelroNiaDetailsAuditLogs.AddRangeAsync(auditLogsList, cancellationToken);
                        // The second save inserts the deletion audit rows, each with a new GUID,
                        // the quantity read before deletion as OldQuantity and 0 as NewQuantity.
                        await _context.SaveChangesAsync(cancellationToken);

                        // Without Complete, disposing the scope rolls back the saves and SQL
                        // statements above.
                        scope.Complete();
                    }
                }
                catch (Exception ex)
                {
                    // Logs the serialized exception and request, then rethrows unchanged so the
                    // outer catch still produces a server-error envelope.
                    await _exceptionLogService.LogExceptionError("GetStockTakeList", nameof(Handle), JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    throw;
                }

                // Runs after commit and outside the scope, so a failure here returns a server
                // error even though the deletion is already saved.
                await _auditService.LogAudit(_context, "AcStockTakeD, AcDAuditLog", "Deleted", request.DocumentMID, userId, JsonConvert.SerializeObject(request));

                var response = new CommonResponseWelroNia
                {
                    CheckWelroNiaSetup = checkWelroNiaSetup,
                    Response = new ExecResponseWelroNia
                    {
                        DocumentMID = request.DocumentMID,
                        IsSuccess = true,
                        Message = $"Successfully deleted {detailsToDelete.Count} item(s)",
                    }
                };

                return Envelope<CommonResponseWelroNia>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                return Envelope<CommonResponseWelroNia>.Result.ServerError(ex.Message, true);
            }
        }
    }

    /// <summary>
    /// Only checks that the list exists and is non-empty. Its entries are not checked, so unknown
    /// IDs reach the handler and simply fail to match.
    /// </summary>
    public class DeleteStockTakeDetailsListCommandValidator : AbstractValidator<DeleteStockTakeDetailsListCommand>
    {
        public DeleteStockTakeDetailsListCommandValidator()
        {
            RuleFor(v => v.ConnectionID)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

            RuleFor(v => v.DocumentMID)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Document, " MID")));

            RuleFor(v => v.DocumentDIDList)
                .Must(v => v != null && v.Count > 0).WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format("Details List")));
        }
    }
}
