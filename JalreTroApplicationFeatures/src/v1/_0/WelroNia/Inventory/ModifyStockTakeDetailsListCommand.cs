/*
 * Overwrites the quantities of chosen stock take detail rows and records one audit row per change.
 * Handle checks the WelroNia setup and connection, and loads the master record for the connection
 * along with all its detail rows. For each requested entry it then sets the new quantity and
 * clears the pending re-stock-take flag. Updated details and their audit rows are saved in one
 * transaction, and a general audit entry holding the serialized request is written afterwards.
 * Unlike the status handler, this one never checks the master's status before changing quantities.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Domain.Entities.WelroNia;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    /// <summary>
    /// Carries the connection and master document IDs plus the detail rows to change; each
    /// StockTakeDERP supplies DocumentDID, the caller's current Quantity and the NewQuantity to
    /// store.
    /// </summary>
    public class ModifyStockTakeDetailsListCommand : IRequest<Envelope<CommonResponseWelroNia>>
    {
        public string ConnectionID { get; set; }
        public string DocumentMID { get; set; }
        public List<StockTakeDERP> StockTakeDList { get; set; }
    }

    public class ModifyStockTakeDetailsListHandler : IRequestHandler<ModifyStockTakeDetailsListCommand, Envelope<CommonResponseWelroNia>>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;
        private readonly IAuditService _auditService;
        public ModifyStockTakeDetailsListHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService, IAuditService auditService, IConfiguration configuration, ExceptionLogService exceptionLogService) 
        {
            _httpContextAccessor = httpContextAccessor;
            _dbContext = dbContext;
            _welroNiaService = welroNiaService;
            _auditService = auditService;
        }

        public async Task<Envelope<CommonResponseWelroNia>> Handle(ModifyStockTakeDetailsListCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var userId = _httpContextAccessor.GetUserId();

                var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new Features.v1_0.Shared.Functions.CheckWelroNiaSetup.CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });
                // When no setup exists the call still returns Ok, with IsSuccess false and the
                // setup state attached, so callers must read Response.IsSuccess rather than the
                // envelope status alone.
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
                // Setup present but no current connection is treated as a bad request rather than
                // a soft failure.
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_DBConnection), false);

                var existStockTakeM = await _dbContext.AcWelroNiaStockTakeM.Where(c => c.AcWelroNiaConnectionID == request.ConnectionID && c.AcWelroNiaStockTakeMID == request.DocumentMID).FirstOrDefaultAsync();
                if (existStockTakeM == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_StockTake), false);
                }

                // Detail rows are loaded untracked and matched on a lowercased master ID, so they
                // stay detached until UpdateRange attaches them below.
                var existStockTakeDList = await _dbContext.AcWelroNiaStockTakeD
                    .AsNoTracking().Where(x => x.AcWelroNiaStockTakeMID.ToLower() == request.DocumentMID.ToLower()).ToListAsync(cancellationToken);

                var updatedDList = new List<AcWelroNiaStockTakeD>();
                var updatedAuditList = new List<AcWelroNiaDetailsAuditLog>();

                foreach (var details in request.StockTakeDList)
                {
                    // Lookup here is an exact string match on DocumentDID. An ID absent from the
                    // loaded rows leaves updatedD null, so the next line throws and the catch
                    // returns a server error before anything is saved. A null StockTakeDList
                    // likewise ends in the catch.
                    var updatedD = existStockTakeDList.Where(c => c.AcWelroNiaStockTakeDID == details.DocumentDID).FirstOrDefault();
                    updatedD.Quantity = details.NewQuantity;
                    updatedD.IsPendingReStockTake = false;

                    // OldQuantity comes from the request, not the stored row, so the audit records
                    // what the caller says the value was. A DocumentDID listed twice yields two
                    // audit rows, and the shared entity keeps the later NewQuantity: 5 then 8
                    // leaves 8.
                    var updatedAudit = new AcWelroNiaDetailsAuditLog
                    {
                        AcWelroNiaDetailsAuditLogID = Guid.NewGuid().ToString().ToLower(),
                        AcWelroNiaDID = details.DocumentDID,
                        OldQuantity = details.Quantity,
                        NewQuantity = details.NewQuantity,
                        DetailsType = "STOCK TAKE",
                        AuditLogType = "E",
                        CreatedBy = userId,
                        CreatedOn = DateTime.UtcNow
                    };
                    updatedDList.Add(updatedD);
                    updatedAuditList.Add(updatedAudit);
                }

                // Async flow lets the ambient transaction follow the await. If SaveChangesAsync
                // throws, Complete is skipped and disposing the scope rolls back both the detail
                // updates and the audit rows.
                using (var transactionScope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    // UpdateRange on detached entities marks every column modified, so each whole
                    // row is written back from the values loaded above.
                    _dbContext.AcWelroNiaStockTakeD.UpdateRange(updatedDList);
                    _dbContext.AcWelroNiaDetailsAuditLogs.AddRange(updatedAuditList);

                    await _dbContext.SaveChangesAsync(cancellationToken);
                    transactionScope.Complete();
                }

                // The general audit runs after the transaction has committed, so a failure here
                // returns a server error although the quantity changes are already saved; the full
                // request is stored as JSON.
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
                return Envelope<CommonResponseWelroNia>.Result.ServerError(ex.Message, true);
            }
        }
    }
}
