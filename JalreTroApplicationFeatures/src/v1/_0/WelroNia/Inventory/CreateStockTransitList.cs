using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

/// <summary>
/// Saves one terminal's batch of mobile-app transfers under a connection. Transfers whose
/// DocumentMID is already stored for that connection are reported as invalid and dropped from the
/// request.
/// </summary>
public class CreateStockTransitListCommand : IRequest<Envelope<SyncResponseWelroNia>>
{
    public string? ConnectionID { get; set; }
    public string? TerminalID { get; set; }
    public List<CreateStockTransit>? StockTransitList { get; set; }
}

public class CreateStockTransit
{
    public string? DocumentMID { get; set; }
    public string? DocumentNo { get; set; }
    public DateTime DocumentDate { get; set; }
    public string? LocationFromID { get; set; }
    public string? LocationToID { get; set; }
    public string? LocationTransitID { get; set; }
    public int Status { get; set; }
    public string? Remark { get; set; }
    /// <summary>
    /// Whatever the client sends here is replaced by the count of item lines.
    /// </summary>
    public int TotalItem { get; set; } = 0;
    public DateTime CreatedOn { get; set; }
    public string? CreatedBy { get; set; }
    public List<CreateStockTransitD>? StockTransitDList { get; set; } = [];
}

#if false
public class CreateStockTransitListHandler : IRequestHandler<CreateStockTransitListCommand, Envelope<SyncResponseWelroNia>>
{
    private readonly IHttpContextAccessor _httpContext;
    private readonly IMasterDbContext _dbContext;

    public CreateStockTransitListHandler(IHttpContextAccessor httpContextAccessor, IMasterDbContext dbContext)
    {
        _httpContext = httpContextAccessor;
        _dbContext = dbContext;
    }

    public async Task<Envelope<SyncResponseWelroNia>> Handle(CreateStockTransitListCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // One transaction covers the whole batch, so any exception rolls back every transfer
            // and the range-number update together.
            using var transaction = _dbContext.Database.BeginTransaction();
            try
            {
                #region Prepare Data StockTransit
                // The result starts out as a failure. Success is only set after the commit, so
                // every early return reports failure.
                var syncResult = new SyncResponseWelroNia
                {
                    FunctionName = "CreateStockTransitList",
                    IsSuccessful = false,
                    IsError = true,
                    Message = "Data failed to create.",
                    TotalSuccessful = 0,
                    TotalFailed = 0,
                    SuccessfulIDs = new(),
                    SuccessfulGalsaroIDs = new(),
                    FailedIDs = new(),
                    InvalidIDs = new(),
                    InvalidGalsaroIDs = new(),
                    ConnectionID = request.ConnectionID,
                    ResultJson = request.StockTransitList,
                    SequentialItems = new()
                };
                var userId = _httpContext.GetUserId();
                var TerminalID = request.TerminalID ?? "";

                var WelroNiaConnection = await _dbContext.WelroNiaConnections
                    .AsNoTracking()
                    .Select(o => new
                    {
                        o.Id,
                        o.CompanyGalsaroConfigurationID,
                        o.AcConfigurationID
                    })
                    .FirstOrDefaultAsync(x => x.Id == request.ConnectionID);

                // An unknown connection still returns Ok, with the failure carried in the body.
                if (WelroNiaConnection == null)
                {
                    syncResult.Message = "Invalid Connection ID";
                    return Envelope<SyncResponseWelroNia>.Result.Ok(syncResult);
                }

                var WelroNiaConfig = await _dbContext.WelroNiaConfigurations
                    .AsNoTracking()
                    .FirstOrDefaultAsync(x => x.Id == WelroNiaConnection.AcConfigurationID);

                // The open (Status 0) range row for this terminal. It is tracked, so the
                // TempLastUsedNo change below is saved.
                var ExistingRangeSetupSalesOrder = await _dbContext.RangeSetups
                    .Where(x => x.TerminalID == TerminalID && x.GalsaRoAppID == "WelroNia" && x.Status == 0)
                    .FirstOrDefaultAsync(cancellationToken);

                // A null StockTransitList throws at the next query and ends in the rollback path
                // as ServerError.
                var GalsaroIDCountList = request.StockTransitList!.Select(x => x.DocumentMID);

                // The duplicate check is scoped to this connection. The same DocumentMID saved
                // under another connection does not count as existing.
                var ExistingStockTransitMIDList = _dbContext.WelroNiaStockTransits
                    .Where(x => GalsaroIDCountList.Contains(x.GalsaroID) && x.ConnectionID == request.ConnectionID)
                    .Select(x => x.GalsaroID)
                    .ToList();

                var SuccesfulCreatedActivityLog = new List<ActivityLogRecord>();

                var ParentStockTransit = ExistingStockTransitMIDList != null && ExistingStockTransitMIDList?.Count() > 0
                    ? await _dbContext.WelroNiaStockTransits
                        .Where(x => ExistingStockTransitMIDList.Contains(x.GalsaroID))
                        .ToListAsync()
                    : [];

                // Found without the Status filter, so this can be a different row from
                // ExistingRangeSetupSalesOrder.
                var RangeSetupRecord = await _dbContext.RangeSetups.FirstOrDefaultAsync(x => x.GalsaRoAppID == "WelroNia" && x.TerminalID == TerminalID);

                #endregion

                // 1. Loop for One Transaction
                if (request.StockTransitList != null)
                {
                    var InvalidStockTransitList = new List<CreateStockTransit>();

                    // Transfers already saved become InvalidGalsaroIDs, and their count is held in
                    // TotalFailed until the final recount.
                    if (ExistingStockTransitMIDList != null)
                        InvalidStockTransitList = request.StockTransitList?.Where(x => ExistingStockTransitMIDList.Contains(x!.DocumentMID)).ToList();

                    if (InvalidStockTransitList != null)
                    {
                        syncResult.InvalidGalsaroIDs = InvalidStockTransitList!.Select(x => x!.DocumentMID).ToList();
                        syncResult.TotalFailed = InvalidStockTransitList!.Count();
                    }

                    if(InvalidStockTransitList != null && InvalidStockTransitList.Count > 0)
                    {
                        foreach(var item in InvalidStockTransitList)
                        {
                            // Removes by reference from the request list. Both the later
                            // processing and FailedIDs therefore see only new transfers.
                            request.StockTransitList!.Remove(item);
                        }
                    }

                    var StockTransitList = request.StockTransitList!
                        .Select(request => new
                        {
                            ConnectionID = request.LocationFromID == WelroNiaConfig?.MainWarehouseID ? WelroNiaConfig.MainWarehouseOutstationID : WelroNiaConfig?.MainWarehouseOutstationID,
                            request.DocumentMID,
                            request.DocumentDate,
                            LocationFromID = request.LocationFromID == WelroNiaConfig?.MainWarehouseID ? WelroNiaConfig.MainWarehouseOutstationID : WelroNiaConfig?.MainWarehouseOutstationID,
                            LocationToID = request.LocationFromID == WelroNiaConfig?.MainWarehouseID ? WelroNiaConfig.MainWarehouseOutstationID : WelroNiaConfig?.MainWarehouseOutstationID,
                            LocationTransitID = request.LocationFromID == WelroNiaConfig?.MainWarehouseID ? WelroNiaConfig.MainWarehouseOutstationID : WelroNiaConfig?.MainWarehouseOutstationID,
                            request.Status,
                            request.Remark,
                            CreatedOn = DateTime.Now,
                            CreatedBy = userId,
                            TotalItem = request.StockTransitDList!.Count(),
                            request.StockTransitDList,
                            TerminalID
                        }).AsParallel();

                    // PLINQ without AsOrdered does not promise request order. The index used as
                    // Sequence follows the order of this list.
                    var SortedStockTransitList = StockTransitList.ToList();

                    foreach (var value in SortedStockTransitList.Select((value, i) => new { i, value }))
                    {
                        // 2. Loop for Many Items
                        var SequentialItemStockTransitDList = new List<SequentialItemStockTransitD>();
                        var TempApplicationMID = "";

                        if (value.value.StockTransitDList != null)
                        {
                            // This copy is only for the activity log. RefNo is the 1-based
                            // position and Sequence is 0-based, so the third line gets RefNo "3"
                            // and Sequence 2.
                            foreach (var (r, i) in value.value.StockTransitDList.Select((r, i) => (r, i)))
                            {
                                SequentialItemStockTransitDList.Add(new SequentialItemStockTransitD
                                {
                                    DocumentDID = r.DocumentDID,
                                    DocumentMID = r.DocumentMID,
                                    ExpiryDate = r.ExpiryDate ?? null,
                                    RefNo = (i + 1).ToString(),
                                    ItemNo = r.ItemNo,
                                    Quantity = r.Quantity,
                                    Sequence = i,
                                    StockID = r.StockID,
                                    StockTransitQty = r.StockTransitQty,
                                    TerminalID = r.TerminalID,
                                    UOMID = r.UOMID
                                });
                            }
                        }

                        var SavedParentStockTransit = ParentStockTransit.Where(x => x.GalsaroID == value.value.DocumentMID).ToList();
                        if (SavedParentStockTransit != null && SavedParentStockTransit?.Count() > 0)
                        {
                            #region Replace StockTransit

                            var ExistingStockTransit = SavedParentStockTransit!.FirstOrDefault();

                            ExistingStockTransit!.GalsaroID = value.value.DocumentMID;
                            ExistingStockTransit!.GalsaroTransitID = ExistingStockTransit.GalsaroTransitID;
                            ExistingStockTransit!.DocumentDate = value.value.DocumentDate;
                            ExistingStockTransit!.LocationDescription = value.value.LocationFromID;
                            ExistingStockTransit!.LastModifiedOn = DateTime.Now;
                            ExistingStockTransit!.LastModifiedBy = userId;
                            ExistingStockTransit!.CreatedOn = value.value.CreatedOn;
                            ExistingStockTransit!.CreatedBy = userId;
                            ExistingStockTransit.Remark = value.value.Remark;
                            ExistingStockTransit.Sequence = value.i;
                            ExistingStockTransit.TerminalID = value.value.TerminalID;
                            ExistingStockTransit.ConnectionID = value.value.ConnectionID;

                            // 3. Adding items to the parent stock transit record
                            if (value.value.StockTransitDList != null)
                            {
                                // Clearing the tracked collection before re-adding keeps only this
                                // request's lines on the record.
                                ExistingStockTransit.WelroNiaStockTransitDs.Clear();

                                // Stored lines are numbered from 1, unlike the 0-based copy in the
                                // log.
                                foreach (var r in value.value.StockTransitDList.Select((r, i) => (r, i)))
                                {
                                    var DWelroNiaStockTransitD = new WelroNiaStockTransitD
                                    {
                                        GalsaroDID = r.r.DocumentDID,
                                        GalsaroID = r.r.DocumentMID,
                                        ExpiryDate = r.r.ExpiryDate ?? null,
                                        RefNo = r.r.RefNo,
                                        ItemNo = r.r.ItemNo,
                                        Sequence = r.i + 1,
                                        StockID = r.r.StockID,
                                        StockUOMID = r.r.UOMID,
                                        StockTransitQty = r.r.StockTransitQty,
                                        TerminalID = r.r.TerminalID,
                                        CreatedOn = value.value.CreatedOn,
                                        CreatedBy = userId
                                    };
                                    ExistingStockTransit.WelroNiaStockTransitDs.Add(DWelroNiaStockTransitD);
                                    DWelroNiaStockTransitD = null;
                                }
                            }
                            #endregion
                        }
                        else
                        {
                            #region Create StockTransit

                            // Runs once per new transfer and falls back to an empty string when
                            // the user has no ServerAppID.
                            string ServerApplicationID = _dbContext.Users.AsNoTracking().Select(o => new { o.Id, o.ServerAppID }).Where(x => x.Id == userId)?.FirstOrDefault()?.ServerAppID ?? "";

                            TempApplicationMID = RangeSetupRecord?.TempApplicationMID;

                            // NextNo wins when set. Otherwise the last used number plus one is
                            // padded to NumberOfDigit, with TempLastUsedNo preferred when
                            // TempIsUsed is 1. For example, Prefix "ST", 5 digits and last used 41
                            // give "ST00042".
                            if (RangeSetupRecord?.NextNo != null)
                            {
                                TempApplicationMID = RangeSetupRecord!.Prefix + RangeSetupRecord?.NextNo.ToString().PadLeft((int)RangeSetupRecord?.NumberOfDigit!, '0');
                            }
                            else if (RangeSetupRecord?.LastUsedNo != null || RangeSetupRecord?.TempIsUsed == 1)
                            {
                                var LastUsedNumber = RangeSetupRecord?.TempIsUsed == 1 ? RangeSetupRecord?.TempLastUsedNo
                                    : RangeSetupRecord?.LastUsedNo;

                                var NewNumber = LastUsedNumber!.Value + 1;
                                TempApplicationMID = RangeSetupRecord!.Prefix + NewNumber.ToString().PadLeft((int)RangeSetupRecord?.NumberOfDigit!, '0');
                            }

                            // 1. Create New Stock Transit
                            var NewStockTransit = new WelroNiaStockTransit()
                            {
                                Id = TempApplicationMID,
                                ApplicationID = TempApplicationMID,
                                GalsaroID = value.value.DocumentMID,
                                GalsaroTransitID = value.value.DocumentMID,
                                Sequence = value.i,
                                DocumentDate = value.value.DocumentDate,
                                LocationFromID = value.value.LocationFromID,
                                LocationToID = value.value.LocationToID,
                                LocationTransitID = value.value.LocationTransitID,
                                Remark = value.value.Remark,
                                CreatedOn = !string.IsNullOrEmpty(value.value.CreatedOn.ToString()) ? value.value.CreatedOn : DateTime.Now,
                                CreatedBy = userId,
                                LastModifiedOn = DateTime.Now,
                                LastModifiedBy = userId,
                                LastAccessTime = DateTime.Now,
                                Status = 0,
                                TotalItem = value.value.TotalItem,
                                TerminalID = TerminalID,
                                ServerAppID = ServerApplicationID,
                                ConnectionID = value.value.ConnectionID
                            };

                            // 2. Adding items to the parent sales order with sequence items
                            if (value.value.StockTransitDList != null)
                            {
                                // Stored lines are numbered from 1 in request order.
                                var i = 1;
                                foreach (var r in value.value.StockTransitDList)
                                {
                                    var DAddSTD = new WelroNiaStockTransitD
                                    {
                                        GalsaroDID = r.DocumentDID,
                                        GalsaroID = r.DocumentMID,
                                        ExpiryDate = r.ExpiryDate ?? null,
                                        RefNo = r.RefNo,
                                        ItemNo = r.ItemNo,
                                        Sequence = i,
                                        StockID = r.StockID,
                                        StockUOMID = r.UOMID,
                                        StockTransitQty = r.StockTransitQty,
                                        TerminalID = r.TerminalID,
                                        CreatedOn = value.value.CreatedOn,
                                        CreatedBy = userId
                                    };

                                    NewStockTransit.WelroNiaStockTransitDs.Add(DAddSTD);
                                    DAddSTD = null;
                                    ++i;
                                }
                            }

                            // 3. Add the new stock transit to DB
                            _dbContext.WelroNiaStockTransits.Add(NewStockTransit);
                            #endregion
                        }

                        // TempApplicationMID is only assigned in the create branch, so a replaced
                        // transfer is logged with an empty DocumentID.
                        SuccesfulCreatedActivityLog.Add(new ActivityLogRecord
                        {
                            DocumentID = TempApplicationMID,
                            SequentialItemDetail = SequentialItemStockTransitDList,
                            LocationFromID = value.value.LocationFromID,
                            LocationToID = value.value.LocationToID,
                            GalsaroID = value.value.DocumentMID
                        });
                    }

                    // The log list is never null, so this depends only on an open range row
                    // existing. The last DocumentID minus the prefix becomes TempLastUsedNo, so
                    // "ST00042" gives 42. An empty batch gives 0, and a non-numeric remainder
                    // throws FormatException and rolls back.
                    if (ExistingRangeSetupSalesOrder != null && SuccesfulCreatedActivityLog != null)
                    {
                        ExistingRangeSetupSalesOrder.TempIsUsed = 1;
                        ExistingRangeSetupSalesOrder.TempLastUsedNo =
                        Convert.ToInt32(SuccesfulCreatedActivityLog
                            .Select(o => new { o.DocumentID, o.SequentialItemDetail })
                            .LastOrDefault()?.DocumentID
                            .Replace(ExistingRangeSetupSalesOrder!.Prefix!, ""));
                        // Saves inside the transaction. Nothing is visible to others until the
                        // commit.
                        await _dbContext.SaveChangesAsync(cancellationToken);
                    }
                }

                // 3. Get Transaction Data
                var SuccessfulStockTransit = _dbContext.WelroNiaStockTransits
                    .Where(x => SuccesfulCreatedActivityLog.Select(o => new { o.DocumentID }).Select(i => i.DocumentID).Contains(x.Id)).ToList();

                // 4. Save Changes
                await _dbContext.SaveChangesAsync(cancellationToken).ConfigureAwait(false);
                // Commits only after both saves succeed.
                transaction.Commit();

                // Counts come from the database query above. That query returns only rows already
                // written by a SaveChanges, not entities still waiting to be added.
                syncResult.TotalSuccessful = SuccessfulStockTransit!.Count();
                syncResult.SuccessfulIDs = SuccessfulStockTransit!.Select(x => x.Id).ToList();
                syncResult.SuccessfulGalsaroIDs = SuccessfulStockTransit!.Select(x => x.GalsaroID)!.ToList();
                syncResult.SequentialItems = SuccesfulCreatedActivityLog;
                syncResult.IsSuccessful = true;
                syncResult.IsError = false;
                // The message is picked while TotalFailed still holds the already-saved count. It
                // is then replaced by the count of transfers neither saved nor already existing.
                syncResult.Message = syncResult.TotalFailed > 0 ? "Partial Success" : "Successful File Upload";

                syncResult.FailedIDs = request.StockTransitList?
                    .Where(r => !syncResult.SuccessfulGalsaroIDs.Contains(r.DocumentMID) &&
                                !syncResult.InvalidGalsaroIDs.Contains(r.DocumentMID))
                    .Select(r => r.DocumentMID)
                    .ToList();

                syncResult.TotalFailed = syncResult.FailedIDs?.Count ?? 0;

                return Envelope<SyncResponseWelroNia>.Result.Ok(syncResult);
            }
            catch (Exception ex)
            {
                // Rollback discards every transfer in the batch and the range update.
                transaction.Rollback();

                // Item lines are stripped so that the logged request holds only the headers.
                request.StockTransitList = request.StockTransitList?.Select(st =>
                {
                    st.StockTransitDList = null;
                    return st;
                }).ToList();

                await _dbContext.StoreExceptionLog("CreateStockTransitList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request), await GenerateUsername(cancellationToken));
                return Envelope<SyncResponseWelroNia>.Result.ServerError($"Error processing create stock transit overall. {ex!.Message!}");
            }
        }
        catch (Exception ex)
        {
            await _dbContext.StoreExceptionLog("CreateStockTransitList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request), await GenerateUsername(cancellationToken));
            return Envelope<SyncResponseWelroNia>.Result.ServerError(ex.Message);
        }
    }

    /// <summary>
    /// Returns the current user's full name, or null when the user has none.
    /// </summary>
    private async Task<string?> GenerateUsername(CancellationToken cancellationToken)
    {
        var userId = _httpContext.GetUserId();
        var userName = await _dbContext.Users
            .Select(o => new { o.Id, o.FullName })
            .Where(x => x.Id == userId && x.FullName != null)
            .Select(x => x.FullName)
            .FirstOrDefaultAsync(cancellationToken);

        return userName;
    }
}
#endif
