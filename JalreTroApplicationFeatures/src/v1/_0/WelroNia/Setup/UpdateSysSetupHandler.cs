/*
 * Updates one database connection and its system settings row from a single command in one
 * transaction. It returns an envelope holding a success message, a bad-request message or, on any
 * exception, a server error. The handler checks, in order, that the configuration exists, that no
 * other connection already pairs that configuration with the same company, that the connection
 * exists, that a database name can be read from the configuration's connection string, and that
 * the settings row exists. The first failing check returns before anything is written. Both
 * entities are loaded untracked, changed in memory, then attached and saved together.
 */
#nullable disable
using MediatR;
using JalreTro.Domain.Entities.WelroNia;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using System.Transactions;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Helpers;
using System.Diagnostics;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup;
/// <summary>
/// Properties left out of a request keep these initializers, and the handler copies every setting
/// across. Omitted flags and groups are therefore written as their defaults, so StockTakeUDGroup
/// becomes "UDG2".
/// </summary>
public class UpdateSysSetupCommand : IRequest<Envelope<CommonResponse>>
{
    public string ConnectionID { get; set; }
    public string GalsaRoConfigurationID { get; set; }
    public string CompanyID { get; set; }
    public bool IsStockTakePostAsHold { get; set; } = true;
    public bool IsCombineMultiStockBarcode { get; set; } = false;
    public bool IsEnforceGReceiveRToGReceiveN { get; set; } = false;
    public bool Enabled { get; set; } = true;
    public string StockTakeUDGroup { get; set; } = "UDG2";
    public string SupPOReqUDGroup { get; set; } = "UDG1";
    public string ConnectionConcurrencyStamp { get; set; }
    public string SysSettingsConcurrencyStamp { get; set; }
    public bool IsStockTakeProcessAsHold { get; set; } = false;
    public bool IsEnableStockTakeProcess { get; set; } = false;
    public bool IsStockTakeProcessMultiUOMOnly { get; set; } = false;
    public string StockTakeUDGClosingTime { get; set; } = "11:00 AM";
    public string SupPOReqUDGClosingTime { get; set; } = "11:00 AM";
    public bool IsEnableStockTakeUDGClosingTime { get; set; } = false;
    public bool IsEnableSupPOReqUDGClosingTime { get; set; } = false;

    public string StockTransferClosingTime { get; set; } = "11:00 AM";
    public bool IsEnableStockTransferClosingTime { get; set; } = false;

    public string StockTransitClosingTime { get; set; } = "11:00 AM";
    public bool IsEnableStockTransitClosingTime { get; set; } = false;

    public string StockAdjustmentClosingTime { get; set; } = "11:00 AM";
    public bool IsEnableStockAdjustmentClosingTime { get; set; } = false;
    public bool IsStockTakeCycleProcessAsHold { get; set; } = false;
    public bool IsEnableStockTakeCycleProcess { get; set; } = false;
    public bool IsStockTakeCycleProcessMultiUOMOnly { get; set; } = false;
}

public class UpdateSysSetupHandler : IRequestHandler<UpdateSysSetupCommand, Envelope<CommonResponse>>
{
    /// <summary>
    /// This field is hidden from debugger windows. The handler only queries and saves through this
    /// context and never disposes it.
    /// </summary>
    [DebuggerBrowsable(DebuggerBrowsableState.Never)]
    private readonly IApplicationDbContext dbContext;

    public UpdateSysSetupHandler(IApplicationDbContext dbContext) => this.dbContext = dbContext;

    public async Task<Envelope<CommonResponse>> Handle(UpdateSysSetupCommand request, CancellationToken cancellationToken)
    {
        try
        {
            var objectHelper = new ObjectHelper();

            // The stored ID is converted to text so it can be compared with the string in the
            // request. When nothing matches, the handler returns a bad request.
            var galsaroConfiguration = await dbContext.AcGalsaroConfigurations.Where(c => c.ID.ToString() == request.GalsaRoConfigurationID).AsNoTracking().FirstOrDefaultAsync();
            if (galsaroConfiguration == null)
                return Envelope<CommonResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.Company_GalsaroConfigurationID), false);

            // Looks for a different connection already bound to the same configuration and
            // company, comparing company IDs without regard to case. For example, editing "C1"
            // with configuration "5" and company "abc" fails if "C2" has configuration "5" and
            // company "ABC". "C1" itself is excluded, so it may keep its own pair.
            var connection = await dbContext.AcWelroNiaConnections.Where(c => c.AcWelroNiaConnectionID != request.ConnectionID && c.AcGalsaroConfigurationID == request.GalsaRoConfigurationID && c.AcDYMCompanyID.ToUpper() == request.CompanyID.ToUpper()).AsNoTracking().FirstOrDefaultAsync();
            if (connection != null)
            {
                return Envelope<CommonResponse>.Result.BadRequest(
                    string.Format(Resource.Item_IsExist,
                    string.Format(Resource.Item_ContainA, Resource.WelroNia_DBConnection, $"{Resource.Company_GalsaroConfigurationID} {request.GalsaRoConfigurationID}, {Resource.Company_CompanyID} {request.CompanyID}")), false);
            }

            var updateConnection = await dbContext.AcWelroNiaConnections.Where(c => c.AcWelroNiaConnectionID == request.ConnectionID).AsNoTracking().FirstOrDefaultAsync();
            if (updateConnection == null)
                return Envelope<CommonResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection + " " + request.ConnectionID), false);

            // The configuration's connection string is held Base64-encoded. The database name read
            // from the decoded text is what gets copied into GalsaroName below.
            string decodedGalsaroConStr = EncryptionService.DecodeFromBase64(galsaroConfiguration.GalsaroConStr);
            string databaseName = objectHelper.getDatabaseNameFromGalsaroConStr(decodedGalsaroConStr);
            if (string.IsNullOrEmpty(databaseName))
                return Envelope<CommonResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.Company_Database_Name), false);

            updateConnection.GalsaroName = databaseName;
            updateConnection.Enabled = request.Enabled;
            updateConnection.AcGalsaroConfigurationID = request.GalsaRoConfigurationID;
            updateConnection.AcDYMCompanyID = request.CompanyID;
            // The concurrency stamp is taken from the request as sent, not generated here.
            updateConnection.ConcurrencyStamp = request.ConnectionConcurrencyStamp;

            // The settings row is found by connection ID, not by a settings ID. The connection
            // changes above are still only in memory, so returning here writes nothing.
            var updateSysSettings = await dbContext.AcWelroNiaSysSettings.Where(c => c.AcWelroNiaConnectionID == request.ConnectionID).AsNoTracking().FirstOrDefaultAsync();
            if (updateSysSettings == null)
                return Envelope<CommonResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_SysSettings + " " + request.ConnectionID), false);

            updateSysSettings.IsStockTakePostAsHold = request.IsStockTakePostAsHold;
            updateSysSettings.IsCombineMultiStockBarcode = request.IsCombineMultiStockBarcode;
            updateSysSettings.IsEnforceGReceiveRToGReceiveN = request.IsEnforceGReceiveRToGReceiveN;
            updateSysSettings.IsEnableStockTakeProcess = request.IsEnableStockTakeProcess;
            updateSysSettings.IsStockTakeProcessAsHold = request.IsStockTakeProcessAsHold;
            updateSysSettings.IsStockTakeProcessMultiUOMOnly = request.IsStockTakeProcessMultiUOMOnly;
            updateSysSettings.StockTakeUDGroup = request.StockTakeUDGroup;
            updateSysSettings.StockTakeUDGClosingTime = request.StockTakeUDGClosingTime;
            updateSysSettings.IsEnableStockTakeUDGClosingTime = request.IsEnableStockTakeUDGClosingTime;
            updateSysSettings.SupPOReqUDGroup = request.SupPOReqUDGroup;
            updateSysSettings.SupPOReqUDGClosingTime = request.SupPOReqUDGClosingTime;
            updateSysSettings.IsEnableSupPOReqUDGClosingTime = request.IsEnableSupPOReqUDGClosingTime;
            updateSysSettings.ConcurrencyStamp = request.SysSettingsConcurrencyStamp;
            updateSysSettings.StockAdjustmentClosingTime = request.StockAdjustmentClosingTime;
            updateSysSettings.IsEnableStockAdjustmentClosingTime = request.IsEnableStockAdjustmentClosingTime;

            updateSysSettings.StockTransferClosingTime = request.StockTransferClosingTime;
            updateSysSettings.IsEnableStockTransferClosingTime = request.IsEnableStockTransferClosingTime;

            updateSysSettings.StockTransitClosingTime = request.StockTransitClosingTime;
            updateSysSettings.IsEnableStockTransitClosingTime = request.IsEnableStockTransitClosingTime;
            updateSysSettings.IsEnableStockTakeCycleProcess = request.IsEnableStockTakeCycleProcess;
            updateSysSettings.IsStockTakeCycleProcessAsHold = request.IsStockTakeCycleProcessAsHold;
            updateSysSettings.IsStockTakeCycleProcessMultiUOMOnly = request.IsStockTakeCycleProcessMultiUOMOnly;

            // Update attaches the untracked entities and marks all their properties modified, so
            // every column is written. The scope flows across awaits. If SaveChangesAsync throws,
            // Complete is skipped, disposal rolls back and the catch returns the exception message
            // as a server error.
            using var transactionScope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled);
            dbContext.AcWelroNiaConnections.Update(updateConnection);
            dbContext.AcWelroNiaSysSettings.Update(updateSysSettings);
            await dbContext.SaveChangesAsync(cancellationToken);
            transactionScope.Complete();

            // The reply's Id is the connection ID, because the settings row has no ID of its own
            // in the request.
            var response = new CommonResponse { Id = request.ConnectionID, Message = string.Format(Resource.Item_Update_Successfully, Resource.WelroNia_SysSetup + " " + request.ConnectionID) };
            return Envelope<CommonResponse>.Result.Ok(response);

        }
        catch (Exception ex)
        {

            return Envelope<CommonResponse>.Result.ServerError(ex.Message, false);
        }
    }
}
