/*
 * Sets or clears the pending re-stock-take flag on selected detail rows of a stock take, leaving
 * quantities as they are. Handle checks the WelroNia setup and connection, then loads the master
 * record for the connection and refuses it when its status is Processing or Completed. It then
 * picks the stored details whose IDs appear in DocumentDIDList. Each picked detail gets the
 * requested flag and an audit row. Details and audit rows are saved in one transaction, after
 * which a general audit entry records the serialized request.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Enums;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities.WelroNia;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class ModifyStockTakeDetailsListStatusHandler : IRequestHandler<ModifyStockTakeDetailsListStatusCommand, Envelope<CommonResponseWelroNia>>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;
        private readonly IAuditService _auditService;
        public ModifyStockTakeDetailsListStatusHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService, IAuditService auditService)
        {
            _httpContextAccessor = httpContextAccessor;
            _dbContext = dbContext;
            _welroNiaService = welroNiaService;
            _auditService = auditService;
        }

        public async Task<Envelope<CommonResponseWelroNia>> Handle(ModifyStockTakeDetailsListStatusCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var userId = _httpContextAccessor.GetUserId();

                var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new Features.v1_0.Shared.Functions.CheckWelroNiaSetup.CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });
                // A missing setup returns Ok with IsSuccess false rather than BadRequest, so the
                // caller still receives the setup state in CheckWelroNiaSetup.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup) {
                    var checkWelroNiaSetupNoContentResponse = new CommonResponseWelroNia
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        Response = new ExecResponseWelroNia
                        {
                            DocumentMID = request.DocumentMID,
                            IsSuccess = false,
                            Message = string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_SysSetup)
                        }
                    };
                    return Envelope<CommonResponseWelroNia>.Result.Ok(checkWelroNiaSetupNoContentResponse);
                }
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_DBConnection), false);
                
                // The master must belong to the given connection; its status decides below whether
                // the flags may change.
                var existStockTakeM = await _dbContext.AcWelroNiaStockTakeM.Where(c => c.AcWelroNiaConnectionID == request.ConnectionID && c.AcWelroNiaStockTakeMID == request.DocumentMID).FirstOrDefaultAsync();
                if (existStockTakeM == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_StockTake), false);
                }
                // A processing stock take is rejected with the processing message and a completed
                // stock take with the completed message; every other status may be changed.
                if (existStockTakeM.Status == (int)StockTakeStatusEnum.Processing) 
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(AppResources.Resource.ValidationError_AssignFailed_Processing, AppResources.Resource.WelroNia_StockTake), false);
                }
                if (existStockTakeM.Status == (int)StockTakeStatusEnum.Completed)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(AppResources.Resource.ValidationError_AssignFailed_Completed, AppResources.Resource.WelroNia_StockTake), false);
                }

                // Untracked load of all details of the master, matched on the lowercased MID; the
                // entities are attached later by UpdateRange.
                var existStockTakeDList = await _dbContext.AcWelroNiaStockTakeD
                    .AsNoTracking().Where(x => x.AcWelroNiaStockTakeMID.ToLower() == request.DocumentMID.ToLower()).ToListAsync(cancellationToken);

                // Requested IDs are lowercased into a set, so duplicates or case variants such as
                // "D1" and "d1" collapse to one entry. A null entry makes ToLower throw, and the
                // catch then returns a server error.
                HashSet<string> documentDIDsToUpdateStatus = request.DocumentDIDList.Select(x => x.ToLower()).ToHashSet();
                // Only stored details whose lowercased ID is in the set are kept, and requested
                // IDs with no match are ignored without error. For example, requesting d1 and zz
                // against stored d1 and d2 changes d1 alone. If nothing matches, the save writes
                // nothing, yet the handler still reports success.
                List<AcWelroNiaStockTakeD> detailsToModifyStatus = existStockTakeDList.Where(c => c.AcWelroNiaStockTakeDID != null && documentDIDsToUpdateStatus.Contains(c.AcWelroNiaStockTakeDID.ToLower())).ToList();
                List<AcWelroNiaDetailsAuditLog> updatedAuditList = new List<AcWelroNiaDetailsAuditLog>();

                foreach (var details in detailsToModifyStatus)
                {
                    // Quantity is untouched; only the pending re-stock-take flag takes the request
                    // value.
                    details.IsPendingReStockTake = request.isPendingRestock;

                    // Old and new quantity are both the stored value, since only the flag changes;
                    // the remark marks the row as a status change.
                    var updatedAudit = new AcWelroNiaDetailsAuditLog
                    {
                        AcWelroNiaDetailsAuditLogID = Guid.NewGuid().ToString().ToLower(),
                        AcWelroNiaDID = details.AcWelroNiaStockTakeDID,
                        OldQuantity = details.Quantity,
                        NewQuantity = details.Quantity,
                        DetailsType = "STOCK TAKE",
                        Remark = "Update Restock Status",
                        AuditLogType = "E",
                        CreatedBy = userId,
                        CreatedOn = DateTime.UtcNow
                    };
                    updatedAuditList.Add(updatedAudit);
                }

                // The scope uses async flow so the transaction spans the await. Without Complete,
                // disposal rolls back both the flag updates and the audit rows.
                using (var transactionScope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    _dbContext.AcWelroNiaStockTakeD.UpdateRange(detailsToModifyStatus);
                    _dbContext.AcWelroNiaDetailsAuditLogs.AddRange(updatedAuditList);
                    await _dbContext.SaveChangesAsync(cancellationToken);
                    transactionScope.Complete();
                }

                // Runs after commit, outside the transaction, so its failure yields a server error
                // although the flag changes are saved.
                await _auditService.LogAudit(_dbContext, "AcStockTakeD, AcDAuditLog", "Modified", request.DocumentMID, userId, JsonConvert.SerializeObject(request));

                var response = new CommonResponseWelroNia
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    Response = new ExecResponseWelroNia
                    {
                        DocumentMID = request.DocumentMID,
                        IsSuccess = true,
                        Message = string.Format(AppResources.Resource.Item_Update_Successfully, AppResources.Resource.WelroNia_StockTake + "(" + request.DocumentMID + ")")
                    }
                };
                return Envelope<CommonResponseWelroNia>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Any exception, including lookup or save failures, becomes a server error
                // carrying only the exception message.
                return Envelope<CommonResponseWelroNia>.Result.ServerError(ex.Message, true);
            }
        }
    }
}
