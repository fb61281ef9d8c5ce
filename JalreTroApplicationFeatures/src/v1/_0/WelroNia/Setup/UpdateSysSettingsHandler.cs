/*
 * Applies an UpdateSysSettingsCommand to the stored system settings row. Handle checks in order
 * that the connection exists, that no other settings row already belongs to that connection, and
 * that the row named by SysSettingID exists, returning BadRequest at the first failure. It then
 * copies the request values onto the detached row and saves it inside a transaction scope. It
 * returns Ok with the ID, or ServerError with the exception message if anything throws.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup;

public class UpdateSysSettingsHandler : IRequestHandler<UpdateSysSettingsCommand, Envelope<CommonResponse>> {
    private readonly IApplicationDbContext _dbContext;
    public UpdateSysSettingsHandler(IApplicationDbContext dbContext) => _dbContext = dbContext;
    public async Task<Envelope<CommonResponse>> Handle(UpdateSysSettingsCommand request, CancellationToken cancellationToken) {
        try {
            var connection = await _dbContext.AcWelroNiaConnections.AsNoTracking().Where(c => c.AcWelroNiaConnectionID == request.ConnectionID).FirstOrDefaultAsync();
            if (connection == null) {
                return Envelope<CommonResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));
            }
            // This check keeps one settings row per connection: any row with a different ID on the
            // requested connection blocks the update. For example, with row A on connection X and
            // row B on Y, a request for A with ConnectionID Y finds B and is rejected.
            var sysSettings = await _dbContext.AcWelroNiaSysSettings.AsNoTracking().Where(c => c.AcWelroNiaSysSettingID != request.SysSettingID && c.AcWelroNiaConnectionID == request.ConnectionID).FirstOrDefaultAsync();
            if (sysSettings != null) {
                return Envelope<CommonResponse>.Result.BadRequest(string.Format(Resource.Item_IsExist, string.Format(Resource.Item_ContainA, Resource.WelroNia_SysSettings, Resource.WelroNia_DBConnection + " " + request.ConnectionID)));
            }
            // The row is loaded without tracking, so the context does not see the changes below
            // until Update attaches the entity.
            var updateSysSettings = await _dbContext.AcWelroNiaSysSettings.AsNoTracking().Where(c => c.AcWelroNiaSysSettingID == request.SysSettingID).FirstOrDefaultAsync();
            if (updateSysSettings == null) {
                return Envelope<CommonResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, string.Format(Resource.Item_ContainA, Resource.WelroNia_SysSettings, Resource.WelroNia_DBConnection + " " + request.ConnectionID)));
            }
            updateSysSettings.SupPOReqUDGroup = request.SupPOReqUDGroup;
            updateSysSettings.SupPOReqUDGClosingTime = request.SupPOReqUDGClosingTime;
            updateSysSettings.IsEnableSupPOReqUDGClosingTime = request.IsEnableSupPOReqUDGClosingTime;
            updateSysSettings.StockTakeUDGroup = request.StockTakeUDGroup;
            updateSysSettings.StockTakeUDGClosingTime = request.StockTakeUDGClosingTime;
            updateSysSettings.IsEnableStockTakeUDGClosingTime = request.IsEnableStockTakeUDGClosingTime;
            updateSysSettings.IsStockTakePostAsHold = request.IsStockTakePostAsHold;
            updateSysSettings.IsCombineMultiStockBarcode = request.IsCombineMultiStockBarcode;
            updateSysSettings.IsEnforceGReceiveRToGReceiveN = request.IsEnforceGReceiveRToGReceiveN;
            // The connection itself can change here; the duplicate check above is what stops the
            // row from moving onto a connection that already has settings.
            updateSysSettings.AcWelroNiaConnectionID = request.ConnectionID;
            updateSysSettings.IsEnableStockTakeProcess = request.IsEnableStockTakeProcess;
            updateSysSettings.IsStockTakeProcessAsHold = request.IsStockTakeProcessAsHold;
            updateSysSettings.IsStockTakeProcessMultiUOMOnly = request.IsStockTakeProcessMultiUOMOnly;
            updateSysSettings.StockAdjustmentClosingTime = request.StockAdjustmentClosingTime;
            updateSysSettings.StockTransferClosingTime = request.StockTransferClosingTime;
            updateSysSettings.StockTransitClosingTime = request.StockTransitClosingTime;
            updateSysSettings.IsEnableStockAdjustmentClosingTime = request.IsEnableStockAdjustmentClosingTime;
            updateSysSettings.IsEnableStockTransferClosingTime = request.IsEnableStockTransferClosingTime;
            updateSysSettings.IsEnableStockTransitClosingTime = request.IsEnableStockTransitClosingTime; 
            updateSysSettings.IsEnableStockTakeCycleProcess = request.IsEnableStockTakeCycleProcess;
            updateSysSettings.IsStockTakeCycleProcessAsHold = request.IsStockTakeCycleProcessAsHold;
            updateSysSettings.IsStockTakeCycleProcessMultiUOMOnly = request.IsStockTakeCycleProcessMultiUOMOnly;
            // Async flow must be enabled for the ambient transaction to follow the awaited save;
            // if Complete is not reached, disposing the scope rolls the save back.
            using (var transaction = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled)) {
                // Update marks every property of the detached entity as modified, so every column
                // is written, including the ones the request leaves at their loaded values.
                _dbContext.AcWelroNiaSysSettings.Update(updateSysSettings);
                await _dbContext.SaveChangesAsync(cancellationToken);
                transaction.Complete();
            }
            var response = new CommonResponse() {
                Id = request.SysSettingID,
                Message = string.Format(Resource.Item_Update_Successfully, Resource.WelroNia_SysSettings + " " + request.SysSettingID)
            };
            return Envelope<CommonResponse>.Result.Ok(response);
        } catch (Exception e) {
            return Envelope<CommonResponse>.Result.ServerError(e.Message);
        }
    }
}
