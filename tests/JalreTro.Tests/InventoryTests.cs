/*
 * Exercises the WelroNia inventory routes one document kind at a time: adjustments, takes,
 * transfers, transits and take cycles are built as dictionaries, uploaded two at a time, then
 * listed, fetched, deleted, synced into the ERP database, resynced and compared with it. Call
 * stamps each request with the fixture's connection id and unwraps the payload. ErpCount reads the
 * ERP database directly to count the headers a sync wrote, matched on their reference numbers.
 * Stock takes are completed before they sync. The last tests cover counting on a take and the
 * recurring stock-take processing, which is polled in the ERP until the held takes are applied.
 */
using System.Net;
using System.Text.Json;
using Microsoft.Data.SqlClient;

namespace JalreTro.Tests;

/// <summary>
/// The terminal's inventory documents through the API on a WelroNia connection to the ERP stand-in:
/// upload, list, get, sync into the ERP, resync, compare, delete, stock-take counting and the
/// recurring stock-take processing.
/// </summary>
public class InventoryTests(ErpFixture erp) : IClassFixture<ErpFixture>
{
    /// <summary>
    /// Read once, when the type is initialised. Every document date and the one-day search window
    /// on either side come from this value.
    /// </summary>
    private static readonly DateTime Today = DateTime.Today;

    /// <summary>
    /// "T" plus the first 11 hex digits of a new GUID in upper case, 12 characters in all. Ids are
    /// therefore unique across tests sharing the tenant, and a search for one finds only its own
    /// document.
    /// </summary>
    private static string NewId() => "T" + Guid.NewGuid().ToString("N")[..11].ToUpperInvariant();

    /// <summary>
    /// Lower-cases the first letter only, so StockTake becomes stockTake and List reads
    /// stockTakeList. An empty name throws.
    /// </summary>
    private static string Camel(string name) => char.ToLowerInvariant(name[0]) + name[1..];

    /// <summary>
    /// Writes ConnectionID into the caller's dictionary, overwriting any value already there, then
    /// posts to the WelroNia route. Each call site passes a new dictionary, so nothing leaks
    /// between calls.
    /// </summary>
    private async Task<JsonElement> Call(string route, Dictionary<string, object?> body)
    {
        body["ConnectionID"] = erp.ConnectionId;
        return await ErpFixture.Payload(await erp.Post("/api/v1.0/WelroNia/" + route, body));
    }

    private static Dictionary<string, object?> Document(string mid, string linesKey, int status, (string, object?)[] header, int lines = 2)
    {
        var document = new Dictionary<string, object?>
        {
            ["DocumentMID"] = mid, ["RefId"] = "1", ["DocumentDate"] = Today, ["Status"] = status, ["Remark"] = "test", ["TotalItem"] = lines, ["CreatedOn"] = Today, ["CreatedBy"] = "terminal",
            [linesKey] = Enumerable.Range(1, lines).Select(i => new
            {
                DocumentDID = $"{mid}-{i}", StockID = i == 1 ? "ITEM001" : "ITEM002", UnitID = "UNIT", StockCode = i == 1 ? "ITEM001" : "ITEM002", UOMCode = "UNIT", StockBarcode = i == 1 ? "9550000000011" : "9550000000035",
                Quantity = i + 1m, ItemNo = i, Remark = "", CreatedOn = Today, CreatedBy = "terminal", ActualCreatedOn = Today,
                AcAdjustmentTypeID = "FOUND", AcDYMAdjustmentTypeDesc = "Found in store", AcDYMAdjustmentType = "+", AcDYMAdjustmentTypeFactor = 1
            }).ToArray()
        };
        // Header pairs are applied last, so they can replace any default above, such as Status or
        // TotalItem.
        foreach (var (key, value) in header)
            document[key] = value;
        return document;
    }

    /// <summary>Uploads two documents of two lines of a kind (adjustment, take, transfer, transit), one an upload, and returns their IDs.</summary>
    private async Task<string[]> Upload(string kind, int status = 0)
    {
        // Two fresh ids per call, so a search for mids[0] matches exactly one document.
        var mids = new[] { NewId(), NewId() };
        (string, object?)[] header = kind switch
        {
            "StockTransfer" => [("LocationFromID", "HQ-01"), ("LocationToID", "HQ-02")],
            "StockTransit" => [("LocationFromID", "HQ-01"), ("LocationToID", "HQ-02"), ("LocationTransitID", "HQ-02")],
            _ => [("LocationID", "HQ-01")]
        };
        // the stock transit upload resolves its lines' stock and UOM codes from the connection's stock masters
        if (kind == "StockTransit")
            await Call("SyncStockList", new());
        // Each document goes up in its own batch: the document under {kind}List and its lines
        // under {kind}DList. The upload must report hasError false before the ids are returned.
        foreach (var mid in mids)
            Assert.False((await Call($"Create{kind}List", new() { ["TerminalID"] = "T1", [kind + "List"] = new[] { Document(mid, kind + "DList", status, header) } })).GetProperty("hasError").GetBoolean());
        return mids;
    }

    /// <summary>Uploads a cycle (the upload stores it closed) and two count documents of two lines into it; returns the cycle ID.</summary>
    private async Task<string> ClosedCycle()
    {
        var cycle = NewId();
        // The cycle header is sent with zero lines, so its TotalItem is 0.
        await Call("CreateStockTakeCycleList", new() { ["TerminalID"] = "T1", ["StockTakeCycleList"] = new[] { Document(cycle, "None", 0, [("LocationID", "HQ-01")], 0) } });
        // Two count documents at bays B0 and B1 point at the cycle through StockTakeCycleID. They
        // use the same StockTakeCycleList key as the cycle but go to the M route.
        await Call("CreateStockTakeCycleMList", new()
        {
            ["TerminalID"] = "T1",
            ["StockTakeCycleList"] = new[] { NewId(), NewId() }.Select((m, i) => Document(m, "StockTakeCycleDList", 0, [("StockTakeCycleID", cycle), ("LocationID", "HQ-01"), ("Bay", "B" + i), ("Shelf", "S1")])).ToArray()
        });
        return cycle;
    }

    private async Task<JsonElement[]> List(string kind, string search, int synced = 0)
    {
        // Filters by search text, by IsSyncedToGalsaRo (0 or 1) and by a window from yesterday to
        // tomorrow. After a sync, a document moves from the 0 list to the 1 list.
        var page = await Call($"Get{kind}List", new() { ["PageNumber"] = 1, ["RowsPerPage"] = 50, ["SearchText"] = search, ["IsSyncedToGalsaRo"] = synced, ["StartDate"] = Today.AddDays(-1), ["EndDate"] = Today.AddDays(1) });
        return page.GetProperty(Camel(kind) + "List").GetProperty("items").EnumerateArray().ToArray();
    }

    private async Task<int> ErpCount(string table, params string[] references)
    {
        await using var connection = new SqlConnection(erp.ErpConnectionString);
        await connection.OpenAsync();
        await using var command = new SqlCommand($"SELECT COUNT(*) FROM {table} WHERE RefDocumentNo IN (@a, @b)", connection);
        command.Parameters.AddWithValue("@a", references[0]);
        command.Parameters.AddWithValue("@b", references.Length > 1 ? references[1] : references[0]);
        return (int)(await command.ExecuteScalarAsync())!;
    }

    /// <summary>Syncs all pending documents of the kind and returns the result rows of the given documents.</summary>
    private async Task<JsonElement[]> Sync(string kind, params string[] mids)
    {
        // Syncs every pending document of the kind on the connection, not only these. Only the
        // result rows of the given ids are returned.
        var result = await Call($"Sync{kind}List", new());
        return result.GetProperty("syncGalsaRoResponseList").EnumerateArray().Where(r => mids.Contains(r.GetProperty("documentMID").GetString())).ToArray();
    }

    private async Task ListGetDelete(string kind, string key, string[] mids)
    {
        // A search for the first id finds it once. The second is fetched by id and only has to
        // appear somewhere in the raw JSON. The first is then deleted by its kind's key and must
        // no longer be found.
        Assert.Single(await List(kind, mids[0]));
        var document = await Call($"Get{kind}", new() { ["DocumentMID"] = mids[1] });
        Assert.Contains(mids[1], document.GetRawText());
        await Call($"Delete{kind}", new() { [key] = mids[0] });
        Assert.Empty(await List(kind, mids[0]));
    }

    private async Task SyncResync(string kind, string key, string erpTable, string[] mids)
    {
        // the recurring job may have synced one of them first; then the route leaves it out
        Assert.All(await Sync(kind, mids), r => Assert.True(r.GetProperty("isSuccess").GetBoolean()));
        // Both documents now exist as ERP headers, matched by their ids as reference numbers.
        Assert.Equal(2, await ErpCount(erpTable, mids));
        // synced: 1 lists only documents already synced, which must include the first.
        Assert.Single(await List(kind, mids[0], synced: 1));
        var resync = await Call($"Resync{kind}", new() { [key] = mids[0] });
        Assert.True(resync.GetProperty("response").GetProperty("isSuccess").GetBoolean());
        // The count must still be 2 after the resync: it does not add a second ERP header for the
        // same document.
        Assert.Equal(2, await ErpCount(erpTable, mids));
    }

    private async Task CompareAllMatch(string kind, string[] mids)
    {
        var compare = await Call($"Compare{kind}List", new() { ["StartDate"] = Today.AddDays(-1), ["EndDate"] = Today.AddDays(1) });
        // Keeps only these ids out of everything compared in the window. Each must be present and
        // report isAllMatch.
        var documents = compare.GetProperty("compareList").EnumerateArray().Where(d => mids.Contains(d.GetProperty("documentMID").GetString())).ToArray();
        Assert.Equal(mids.Length, documents.Length);
        Assert.All(documents, d => Assert.True(d.GetProperty("isAllMatch").GetBoolean()));
    }

    private async Task<string[]> CompletedStockTakes()
    {
        // Each uploaded take is completed before being returned, as the sync and compare tests
        // work on completed takes.
        var mids = await Upload("StockTake");
        foreach (var mid in mids)
            await Call("CompleteStockTake", new() { ["StockTakeMID"] = mid });
        return mids;
    }

    [Fact]
    public async Task StockAdjustments_ListGetDelete() => await ListGetDelete("StockAdjustment", "StockAdjustmentMID", await Upload("StockAdjustment"));

    [Fact]
    public async Task StockAdjustments_SyncIntoTheErpAndResync() => await SyncResync("StockAdjustment", "StockAdjustmentMID", "AcStockAdjustmentM", await Upload("StockAdjustment"));

    [Fact]
    public async Task StockAdjustments_CompareWithTheErp()
    {
        var mids = await Upload("StockAdjustment");
        await Sync("StockAdjustment", mids);
        await CompareAllMatch("StockAdjustment", mids);
    }

    [Fact]
    public async Task StockTakes_ListGetDeleteAndAMiscountedUpload()
    {
        await ListGetDelete("StockTake", "StockTakeMID", await Upload("StockTake"));
        // TotalItem 3 against 2 detail lines is refused with 422, and the message states the real
        // count, 2.
        var miscounted = Document(NewId(), "StockTakeDList", 0, [("LocationID", "HQ-01")]);
        miscounted["TotalItem"] = 3;
        var refused = await erp.Post("/api/v1.0/WelroNia/CreateStockTakeList", new Dictionary<string, object?> { ["ConnectionID"] = erp.ConnectionId, ["TerminalID"] = "T1", ["StockTakeList"] = new[] { miscounted } });
        Assert.Equal(HttpStatusCode.UnprocessableEntity, refused.StatusCode);
        Assert.Contains("Details List Count(2)", await refused.Content.ReadAsStringAsync());

        // a stock take sent again with other counts is edited (2) with its new lines, so sending it once more matches (1)
        var recounted = NewId();
        // Sends the same id each time and returns the status of the first row in the response.
        async Task<string?> Send(int lines, decimal totalQuantity) => (await Call("CreateStockTakeList", new()
        {
            ["TerminalID"] = "T1", ["StockTakeList"] = new[] { Document(recounted, "StockTakeDList", 0, [("LocationID", "HQ-01"), ("TotalQuantity", totalQuantity)], lines) }
        })).GetProperty("syncGalsaRoResponseList")[0].GetProperty("status").GetString();
        // The first send has 2 lines of quantities 2 and 3 with total 5. The second has one line
        // of quantity 2 with total 2. The third repeats the second unchanged.
        Assert.Equal(["0", "2", "1"], [await Send(2, 5), await Send(1, 2), await Send(1, 2)]);
    }

    [Fact]
    public async Task StockTakes_CompletedOnesSyncIntoTheErpAndResync() => await SyncResync("StockTake", "StockTakeMID", "AcStockTakeM", await CompletedStockTakes());

    [Fact]
    public async Task StockTakes_CompareWithTheErp()
    {
        var mids = await CompletedStockTakes();
        await Sync("StockTake", mids);
        await CompareAllMatch("StockTake", mids);
    }

    [Fact]
    public async Task StockTakeCycles_OpenCountCloseAndDelete()
    {
        var cycle = await ClosedCycle();
        // a batch whose second cycle is stored already keeps none of the batch
        var unkept = NewId();
        // The unkept cycle comes first and the already stored one second. The response is not
        // checked; only the absence of the unkept cycle afterwards is.
        await erp.Post("/api/v1.0/WelroNia/CreateStockTakeCycleList", new Dictionary<string, object?>
        {
            ["ConnectionID"] = erp.ConnectionId, ["TerminalID"] = "T1",
            ["StockTakeCycleList"] = new[] { unkept, cycle }.Select(id => Document(id, "None", 0, [("LocationID", "HQ-01")], 0)).ToArray()
        });
        Assert.Empty(await List("StockTakeCycle", unkept));
        // the upload stores the cycle closed, so both closing routes answer that it is closed
        foreach (var route in new[] { "BeforeCloseStockTakeCycle", "CloseStockTakeCycle" })
            Assert.Equal(HttpStatusCode.BadRequest, (await erp.Post("/api/v1.0/WelroNia/" + route, new { ConnectionID = erp.ConnectionId, TerminalID = "T1", StockTakeCycleID = cycle })).StatusCode);
        var cycles = await List("StockTakeCycle", cycle);
        // totalDocuments counts the two count documents uploaded into the cycle.
        Assert.Equal(2, Assert.Single(cycles).GetProperty("totalDocuments").GetInt32());
        var document = await Call("GetStockTakeCycle", new() { ["DocumentMID"] = cycle });
        // The first count document of the cycle is deleted on its own before the cycle itself is
        // deleted.
        var countDocument = document.GetProperty("stockTakeCycle").GetProperty("stockTakeCycleMList")[0].GetProperty("documentMID").GetString();
        await Call("DeleteStockTakeCycleM", new() { ["StockTakeCycleMID"] = countDocument });
        await Call("DeleteStockTakeCycle", new() { ["StockTakeCycleID"] = cycle });
        Assert.Empty(await List("StockTakeCycle", cycle));
    }

    [Fact]
    public async Task StockTakeCycles_ClosedOnesSyncIntoTheErpAndResync()
    {
        var cycle = await ClosedCycle();
        // The cycle id goes in as a one-element params array, so only its result rows are kept.
        Assert.All(await Sync("StockTakeCycle", cycle), r => Assert.True(r.GetProperty("isSuccess").GetBoolean()));
        // Exactly one AcStockTakeM row references the cycle id.
        Assert.Equal(1, await ErpCount("AcStockTakeM", cycle));
        var resync = await Call("ResyncStockTakeCycle", new() { ["StockTakeCycleID"] = cycle });
        Assert.True(resync.GetProperty("response").GetProperty("isSuccess").GetBoolean());
    }

    [Fact]
    public async Task StockTakeCycles_CompareWithTheErp()
    {
        var cycle = await ClosedCycle();
        await Sync("StockTakeCycle", cycle);
        // A single id is compared, so exactly one cycle must be found, with every line matching.
        await CompareAllMatch("StockTakeCycle", [cycle]);
    }

    [Fact]
    public async Task StockTransits_ListGetDelete() => await ListGetDelete("StockTransit", "StockTransitMID", await Upload("StockTransit"));

    [Fact]
    public async Task StockTransits_SyncIntoTheErpAndResync() => await SyncResync("StockTransit", "StockTransitMID", "AcStockTransitM", await Upload("StockTransit"));

    [Fact]
    public async Task StockTransits_CompareWithTheErp()
    {
        var mids = await Upload("StockTransit");
        await Sync("StockTransit", mids);
        await CompareAllMatch("StockTransit", mids);
    }

    [Fact]
    public async Task StockTransits_a_batch_answers_each_document_its_own_outcome()
    {
        // the stored one is already uploaded (its upload answers unsuccessful), the fresh one is stored now
        var (stored, fresh) = ((await Upload("StockTransit"))[0], NewId());
        (string, object?)[] header = [("LocationFromID", "HQ-01"), ("LocationToID", "HQ-02"), ("LocationTransitID", "HQ-02")];
        // The already stored transit and a fresh one go up in one batch. items holds an entry per
        // document with its own isSuccess.
        var result = await Call("CreateStockTransitList", new() { ["TerminalID"] = "T1", ["StockTransitList"] = new[] { Document(stored, "StockTransitDList", 0, header), Document(fresh, "StockTransitDList", 0, header) } });

        // Takes the first item whose documentMID matches.
        bool Succeeded(string mid) => result.GetProperty("items").EnumerateArray().First(i => i.GetProperty("documentMID").GetString() == mid).GetProperty("isSuccess").GetBoolean();
        Assert.Equal((false, true), (Succeeded(stored), Succeeded(fresh)));
    }

    [Fact]
    public async Task StockTransfers_ListGetDelete() => await ListGetDelete("StockTransfer", "StockTransferMID", await Upload("StockTransfer"));

    [Fact]
    public async Task StockTransfers_SyncIntoTheErpAndResync() => await SyncResync("StockTransfer", "StockTransferMID", "AcStockTransferM", await Upload("StockTransfer"));

    [Fact]
    public async Task StockTransfers_CompareWithTheErp()
    {
        var mids = await Upload("StockTransfer");
        await Sync("StockTransfer", mids);
        await CompareAllMatch("StockTransfer", mids);
    }

    [Fact]
    public async Task StockInquiry_TheRefreshedStockListComparesWithTheErpBalances()
    {
        // Refreshes the cached stock first, so the comparison runs against current ERP balances.
        await Call("SyncStockList", new());
        var compare = await Call("CompareStockInquiryList", new() { ["StartDate"] = Today.AddDays(-1), ["EndDate"] = Today.AddDays(1) });
        var item = compare.GetProperty("compareList").EnumerateArray().Single(s => s.GetProperty("documentMID").GetString() == "ITEM001");
        // Only requires the ERP and cached totals of ITEM001 to agree, whatever their value.
        Assert.Equal(item.GetProperty("totalItemERP").GetInt32(), item.GetProperty("totalItemGalsaRo").GetInt32());
    }

    [Fact]
    public async Task StockTakeCounting_AssignEditRecountDeleteComplete()
    {
        var mid = (await Upload("StockTake"))[0];
        // The take is assigned with IsAssignOthers false before its lines are edited.
        await Call("AssignStockTakeList", new() { ["DocumentMIDList"] = new[] { mid }, ["IsAssignOthers"] = false });
        // Both detail lines from the upload are listed.
        Assert.Equal(2, (await Call("GetStockTakeDetailsList", new() { ["DocumentMID"] = mid, ["PageNumber"] = 1, ["RowsPerPage"] = 10 })).GetProperty("detailsList").GetArrayLength());
        await Call("ModifyStockTakeDetailsList", new() { ["DocumentMID"] = mid, ["StockTakeDList"] = new[] { new { DocumentDID = mid + "-1", Quantity = 7m } } });
        await Call("ModifyStockTakeDetailsListStatus", new() { ["DocumentMID"] = mid, ["DocumentDIDList"] = new[] { mid + "-2" }, ["isPendingRestock"] = true });
        var refused = await erp.Post("/api/v1.0/WelroNia/CompleteStockTake", new { ConnectionID = erp.ConnectionId, StockTakeMID = mid });
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        // Deleting the pending line lets completion succeed.
        await Call("DeleteStockTakeDetailsList", new() { ["DocumentMID"] = mid, ["DocumentDIDList"] = new[] { mid + "-2" } });
        Assert.True((await Call("CompleteStockTake", new() { ["StockTakeMID"] = mid })).GetProperty("response").GetProperty("isSuccess").GetBoolean());
    }

    [Fact]
    public async Task ProcessStockTakeList_AppliesHeldStockTakesFromTheRecurringJob()
    {
        var setting = await Call("GetSysSettingsByConnection", new());
        // Sends the current ConcurrencyStamp with the update. It enables the stock-take process
        // and posting takes as held, using group UDG1 with a 23:59 closing time for both groups.
        await Call("UpdateSysSettings", new()
        {
            ["SysSettingID"] = setting.GetProperty("sysSettingID").GetString(), ["ConcurrencyStamp"] = setting.GetProperty("concurrencyStamp").GetString(),
            ["StockTakeUDGroup"] = "UDG1", ["SupPOReqUDGroup"] = "UDG1", ["StockTakeUDGClosingTime"] = "23:59", ["SupPOReqUDGClosingTime"] = "23:59",
            ["IsStockTakePostAsHold"] = true, ["IsEnableStockTakeProcess"] = true
        });
        var mids = await CompletedStockTakes();
        await Sync("StockTake", mids);
        await using var connection = new SqlConnection(erp.ErpConnectionString);
        await connection.OpenAsync();
        // Polls up to 90 times every 500 ms, about 45 seconds, until neither ERP header of the two
        // takes has IsHold 'Y'.
        var held = 2;
        for (var i = 0; i < 90 && held > 0; i++)
        {
            // triggered again now and then: another test host's server may have taken the run while stopping
            if (i % 20 == 0)
                Assert.True((await erp.Client.PostAsync("/hangfire/recurring/trigger", new FormUrlEncodedContent([new("jobs[]", "ProcessStockTakeList")]))).IsSuccessStatusCode);
            await Task.Delay(500);
            // A new command each round on the one open connection, disposed at the end of the
            // round.
            await using var command = new SqlCommand("SELECT COUNT(*) FROM AcStockTakeM WHERE RefDocumentNo IN (@a, @b) AND IsHold = 'Y'", connection);
            command.Parameters.AddWithValue("@a", mids[0]);
            command.Parameters.AddWithValue("@b", mids[1]);
            held = (int)(await command.ExecuteScalarAsync())!;
        }
        Assert.Equal(0, held);
    }
}
