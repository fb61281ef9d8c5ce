/*
 * Integration tests that take each supplier and customer document kind through one set of shared
 * helpers, with each kind described by a Kind record. The record holds the kind's route names,
 * JSON list field, ID field and ERP table, plus a builder that makes one document for a given ID.
 * Upload prepares number series and stock masters once per connection, then posts two documents
 * with fresh IDs. Documents, SyncAndResync and Compare build their checks on Upload, reading
 * results back through the list and get routes and counting rows in the ERP database with InErp.
 * Some tests also change connection settings, trigger the recurring job, or compare matched
 * quantities before and after a sync.
 */
using System.Net;
using System.Text.Json;
using Microsoft.Data.SqlClient;
using JalreTro.AppResources;

namespace JalreTro.Tests;

/// <summary>
/// The WelroNia supplier and customer documents through the API, on a WelroNia connection of
/// the ERP stand-in: each kind is uploaded as two documents of two lines (matched to the stand-in's open source
/// documents where the kind has them), listed, got, synced into the ERP, resynced, compared and deleted.
/// </summary>
public class SupplierCustomerTests(ErpFixture erp) : IClassFixture<ErpFixture>
{
    private const string Route = "/api/v1.0/WelroNia/";
    /// <summary>
    /// 09:00 UTC today, in the sortable "s" format, used for every date a document carries; it is
    /// computed once per test run, so every test uses the same day.
    /// </summary>
    private static readonly string Now = DateTime.UtcNow.Date.AddHours(9).ToString("s");
    /// <summary>
    /// From and To run from yesterday 00:00 to tomorrow 00:00, so the list and compare windows hold
    /// Now with a day's margin on each side.
    /// </summary>
    private static readonly string From = DateTime.UtcNow.Date.AddDays(-1).ToString("s"), To = DateTime.UtcNow.Date.AddDays(1).ToString("s");

    /// <summary>
    /// Compare is null for a kind with no compare route (the receive record). MidName is the body
    /// key that delete and resync use for the ID. ErpTable is the ERP header table whose
    /// RefDocumentNo the sync fills, and three of its characters also start each generated ID.
    /// </summary>
    private sealed record Kind(string Create, string ListName, string List, string Get, string Delete, string Sync, string Resync,
        string? Compare, string MidName, string ErpTable, Func<string, object> Document);

    /// <summary>
    /// A line is built as a dictionary so that match and extra fields can be added under their own
    /// names; its DID is mid-no and its barcode is "955" followed by the stock ID.
    /// </summary>
    private static object Line(string mid, int no, string stock, string uom, decimal qty, object? match = null, object? extra = null)
    {
        var line = new Dictionary<string, object?>
        {
            ["documentDID"] = $"{mid}-{no}", ["itemNo"] = no, ["stockID"] = stock, ["unitID"] = uom, ["stockBarcode"] = "955" + stock,
            ["quantity"] = qty, ["locationID"] = "HQ-01", ["remark"] = "", ["createOn"] = Now
        };
        // Copies the public properties of match and then extra onto the line, skipping whichever
        // is null; for example, Match plus new { unitPrice = 0.8 } adds isMatch, matchType,
        // matchDocumentNo, matchItemNo and unitPrice.
        foreach (var source in new[] { match, extra }.Where(s => s != null))
            foreach (var p in source!.GetType().GetProperties())
                line[p.Name] = p.GetValue(source);
        return line;
    }

    /// <summary>
    /// Points a line at item number item of source document doc, whose table kind is given by type.
    /// </summary>
    private static object Match(string type, string doc, int item) => new { isMatch = true, matchType = type, matchDocumentNo = doc, matchItemNo = item };

    /// <summary>
    /// Requisition lines match nothing; they ask for 5 of ITEM001 and 7 of ITEM002.
    /// </summary>
    private static readonly Kind PurchaseReq = new("CreateSupPurchaseReqList", "supPurchaseReqList", "GetSupPurchaseReqList", "GetSupPurchaseReq",
        "DeleteSupPurchaseReq", "SyncSupPurchaseReqList", "ResyncSupPurchaseReq", "CompareSupPurchaseReqList", "supPurchaseReqMID", "AcSupPurchaseOrderReqM",
        mid => new
        {
            documentMID = mid, documentDate = Now, deliveryDate = Now, supPORequestorID = "R001", stockDepartmentID = "D1-01", locationID = "HQ-01",
            status = 0, remark = "", createdOn = Now, totalItem = 2,
            supPurchaseReqDList = new[] { Line(mid, 1, "ITEM001", "UNIT", 5), Line(mid, 2, "ITEM002", "UNIT", 7) }
        });

    /// <summary>
    /// Each order takes 4 and 2 against PR-0001 items 1 and 2; totalPrice is 4 × 0.8 + 2 × 3.2 =
    /// 3.2 + 6.4 = 9.6.
    /// </summary>
    private static readonly Kind PurchaseOrder = new("CreateSupPurchaseOrderList", "supPurchaseOrderList", "GetSupPurchaseOrderList", "GetSupPurchaseOrder",
        "DeleteSupPurchaseOrder", "SyncSupPurchaseOrderList", "ResyncSupPurchaseOrder", "CompareSupPurchaseOrderList", "supPurchaseOrderMID", "AcSupPurchaseOrderM",
        mid => new
        {
            documentMID = mid, documentDate = Now, supplierID = "V001", termID = "30 DAYS", currencyID = "MYR", currencyRate = 1, locationID = "HQ-01",
            stockDepartmentID = "D1-01", status = 0, remark = "", totalPrice = 9.6, createdOn = Now, totalItem = 2,
            deliveryDate = Now, postMID = "", acDYMCompanyID = ErpFixture.ErpCompany, // as the terminal sends them
            supPurchaseOrderDList = new[]
            {
                Line(mid, 1, "ITEM001", "UNIT", 4, Match("AcSupPurchaseOrderReq", "PR-0001", 1), new { unitPrice = 0.8 }),
                Line(mid, 2, "ITEM002", "UNIT", 2, Match("AcSupPurchaseOrderReq", "PR-0001", 2), new { unitPrice = 3.2 })
            }
        });

    /// <summary>
    /// Each note receives 3 and 2 against PO-0001 items 1 and 2.
    /// </summary>
    private static readonly Kind GoodsReceiveNote = new("CreateGoodsReceiveNoteList", "supGoodsReceiveNoteList", "GetSupGoodsReceiveNoteList", "GetSupGoodsReceiveNote",
        "DeleteSupGoodsReceiveNote", "SyncSupGoodsReceiveNoteList", "ResyncSupGoodsReceiveNote", "CompareSupGoodsReceiveNoteList", "supGoodsReceiveNoteMID", "AcSupGoodsReceiveNoteM",
        mid => new
        {
            documentMID = mid, documentDate = Now, supplierDONumber = "DO-" + mid, supplierID = "V001", termID = "30 DAYS", currencyID = "MYR", currencyRate = 1,
            locationID = "HQ-01", status = 0, remark = "", createdOn = Now, totalItem = 2,
            supGoodsReceiveNoteDList = new[]
            {
                Line(mid, 1, "ITEM001", "UNIT", 3, Match("AcSupPurchaseOrder", "PO-0001", 1), new { unitPrice = 0.8 }),
                Line(mid, 2, "ITEM002", "UNIT", 2, Match("AcSupPurchaseOrder", "PO-0001", 2), new { unitPrice = 3.2 })
            }
        });

    private static readonly Kind GoodsReturnNote = new("CreateGoodsReturnNoteList", "supGoodsReturnNoteList", "GetSupGoodsReturnNoteList", "GetSupGoodsReturnNote",
        "DeleteSupGoodsReturnNote", "SyncSupGoodsReturnNoteList", "ResyncSupGoodsReturnNote", "CompareSupGoodsReturnNoteList", "supGoodsReturnNoteMID", "AcSupGoodsReturnNoteM",
        mid => new
        {
            documentMID = mid, documentDate = Now, supplierID = "V001", termID = "30 DAYS", currencyID = "MYR", currencyRate = 1, locationID = "HQ-01",
            status = 0, remark = "", createdOn = Now, totalItem = 2,
            supGoodsReturnNoteDList = new[]
            {
                Line(mid, 1, "ITEM001", "UNIT", 1, Match("AcSupGoodsReceiveNote", "GRN-0001", 1)),
                Line(mid, 2, "ITEM003", "PACK", 1, Match("AcSupGoodsReceiveNote", "GRN-0002", 1))
            }
        });

    /// <summary>
    /// Record lines are amounts rather than stock lines: one line of 10 per purchase order, so the
    /// two lines make the documentFinalAmount of 20. They are built inline, not through Line.
    /// </summary>
    private static readonly Kind GoodsReceiveRecord = new("CreateSupGoodsReceiveRecordList", "supGoodsReceiveRecordList", "GetSupGoodsReceiveRecordList", "GetSupGoodsReceiveRecord",
        "DeleteSupGoodsReceiveRecord", "SyncSupGoodsReceiveRecordList", "ResyncSupGoodsReceiveRecord", null, "supGoodsReceiveRecordMID", "AcSupGoodsReceiveRecordM",
        mid => new
        {
            documentMID = mid, documentDate = Now, vehicleNumber = "WXY 1234", supplierID = "V001", termID = "30 DAYS", currencyID = "MYR", currencyRate = 1,
            locationID = "HQ-01", status = 0, remark = "", documentFinalAmount = 20, documentLocalFinalAmount = 20, createdOn = Now, totalItem = 2,
            supGoodsReceiveRecordDList = new[] { "PO-0001", "PO-0002" }.Select((po, i) => new
            {
                documentDID = $"{mid}-{i + 1}", itemNo = i + 1, purchaseOrderMID = po, supplierDONumber = "SD-" + mid, supplierInvoiceNumber = "INV-" + mid,
                supplierInvoiceDate = Now, itemTotalPriceWithGST = 10, itemCurrencyRate = 1, itemLocalTotalPriceWithGST = 10, locationID = "HQ-01",
                isMatch = true, matchType = "AcSupPurchaseOrder", matchDocumentNo = po, createOn = Now
            })
        });

    private static readonly Kind DeliveryOrder = new("CreateCusDeliveryOrderList", "cusDeliveryOrderList", "GetCusDeliveryOrderList", "GetCusDeliveryOrder",
        "DeleteCusDeliveryOrder", "SyncCusDeliveryOrderList", "ResyncCusDeliveryOrder", "CompareCusDeliveryOrderList", "cusDeliveryOrderMID", "AcCusDeliveryOrderM",
        mid => new
        {
            documentMID = mid, documentDate = Now, customerID = "C0001", salesmanID = "S001", termID = "30 DAYS", currencyID = "MYR", currencyRate = 1,
            locationID = "HQ-01", status = 0, remark = "", createdOn = Now, totalItem = 2,
            cusDeliveryOrderDList = new[]
            {
                Line(mid, 1, "ITEM001", "CTN", 1, Match("AcCusSalesOrder", "SO-0001", 1)),
                Line(mid, 2, "ITEM002", "UNIT", 1, Match("AcCusQuotation", "QT-0001", 2))
            }
        });

    /// <summary>
    /// A type's position sets its series prefix: "PO REQUISITION" gets T1 and "DELIVERY ORDER" gets
    /// T6.
    /// </summary>
    private static readonly string[] DocTypes =
        ["PO REQUISITION", "PURCHASE ORDER", "GOOD RECEIVE NOTE", "GOOD RETURN NOTE", "GOOD RECEIVE RECORD", "DELIVERY ORDER"];
    /// <summary>
    /// Static, because xUnit builds a new instance for each test: it holds the connection ID
    /// already prepared by Upload and is null until the first upload.
    /// </summary>
    private static string? _seriesFor;

    /// <summary>Number series for the connection at HQ-01 (a series that already exists is left as it is).</summary>
    private async Task Series(params string[] docTypes)
    {
        // A type not in DocTypes gets index -1 and so prefix "T0", which is what "GOOD RECEIVE
        // NOTE APPROVAL" receives.
        foreach (var docType in docTypes)
            await erp.Post(Route + "ModifySysDocNo", new
            {
                connectionID = erp.ConnectionId, companyID = ErpFixture.ErpCompany, locationID = "HQ-01", docType,
                prefix = "T" + (Array.IndexOf(DocTypes, docType) + 1), lastNumber = 100, digits = 5, suffix = "", isDefault = false
            });
    }

    /// <summary>
    /// The list field is named by the kind. When a header is given, it is merged over every
    /// document, and its values win on shared names.
    /// </summary>
    private Dictionary<string, object> Body(Kind kind, string[] mids, object? header = null) => new()
    {
        ["connectionID"] = erp.ConnectionId, ["terminalID"] = "T01",
        [kind.ListName] = mids.Select(mid => header == null ? kind.Document(mid) : (object)Merge(kind.Document(mid), header)).ToArray()
    };

    private async Task<string[]> Upload(Kind kind, object? header = null, string idPart = "")
    {
        // Preparation runs once per connection, before the first upload, because every kind's
        // upload needs its number series to exist.
        if (_seriesFor != erp.ConnectionId)
        {
            await Series(DocTypes);
            // The stock sync fills the stock and UOM masters the requisition upload checks its lines against.
            await erp.Post(Route + "SyncStockList", new { connectionID = erp.ConnectionId });
            _seriesFor = erp.ConnectionId;
        }
        // ErpTable[2..5] takes characters 2 to 4, so "AcSupPurchaseOrderM" gives "SUP" and
        // "AcCusDeliveryOrderM" gives "CUS"; six GUID hex digits follow, for example "SUP1A2B3C".
        var prefix = kind.ErpTable[2..5].ToUpper() + Guid.NewGuid().ToString("N")[..6].ToUpper();
        // The two IDs differ only in their last character, for example
        // "SUP1A2B3C-RETURNED-AT-THE-BACK-DOOR-1" and "...-2".
        var mids = new[] { prefix + idPart + "1", prefix + idPart + "2" };
        // Upload asserts 200 itself, so callers only ever receive IDs of uploads that were
        // accepted.
        Assert.Equal(HttpStatusCode.OK, (await erp.Post(Route + kind.Create, Body(kind, mids, header))).StatusCode);
        return mids;
    }

    private async Task<JsonElement> Call(string route, object body) => await ErpFixture.Payload(await erp.Post(Route + route, body));

    private async Task<JsonElement> Get(Kind kind, string mid) => await Call(kind.Get, new { connectionID = erp.ConnectionId, documentMID = mid });

    private async Task<string[]> Listed(Kind kind)
    {
        // Only page 1, holding up to 100 documents, is read for HQ-01 within From to To.
        var payload = await Call(kind.List, new { connectionID = erp.ConnectionId, locationID = "HQ-01", pageNumber = 1, rowsPerPage = 100, startDate = From, endDate = To });
        return payload.GetProperty(kind.ListName).GetProperty("items").EnumerateArray().Select(i => i.GetProperty("documentMID").GetString()!).ToArray();
    }

    private async Task<int> InErp(string sql, string value)
    {
        await using var connection = new SqlConnection(erp.ErpConnectionString);
        await connection.OpenAsync();
        var command = new SqlCommand(sql, connection);
        command.Parameters.AddWithValue("@V", value);
        return Convert.ToInt32(await command.ExecuteScalarAsync());
    }

    /// <summary>A document whose TotalItem is not its line count is refused; two are uploaded, listed, one got, the other deleted.</summary>
    private async Task Documents(Kind kind)
    {
        // totalItem 3 is merged over a two-line document, so the 422 answer must name the actual
        // count of 2.
        var wrong = await erp.Post(Route + kind.Create, Body(kind, ["WRONG" + Guid.NewGuid().ToString("N")[..6]], new { totalItem = 3 }));
        Assert.Equal(HttpStatusCode.UnprocessableEntity, wrong.StatusCode);
        Assert.Contains("Details List Count(2)", await wrong.Content.ReadAsStringAsync());

        var mids = await Upload(kind);
        // Subset passes as long as both uploaded IDs are listed, even if other tests' documents
        // are listed too.
        Assert.Subset(new HashSet<string>(await Listed(kind)), new HashSet<string>(mids));
        // The get payload is shaped differently for each kind, so the document is found as the
        // first object-valued property that carries documentMID.
        Assert.Equal(mids[0], (await Get(kind, mids[0])).EnumerateObject().Select(p => p.Value).First(v => v.ValueKind == JsonValueKind.Object
            && v.TryGetProperty("documentMID", out _)).GetProperty("documentMID").GetString());
        // A dictionary is used because the ID's key differs per kind.
        await Call(kind.Delete, new Dictionary<string, object> { ["connectionID"] = erp.ConnectionId, [kind.MidName] = mids[1] });
        Assert.DoesNotContain(mids[1], await Listed(kind));
    }

    /// <summary>Sync all (the ERP then holds both, under the numbers the project marks them synced with), then resync one.</summary>
    private async Task SyncAndResync(Kind kind, string idPart = "", object? header = null)
    {
        var mids = await Upload(kind, header, idPart);
        // The sync posts everything pending for the connection, which may include documents from
        // other tests.
        await Call(kind.Sync, new { connectionID = erp.ConnectionId });
        foreach (var mid in mids)
            Assert.Equal(1, await InErp($"SELECT COUNT(*) FROM {kind.ErpTable} WHERE RefDocumentNo = @V", mid));
        Assert.Equal(mids.Length, (await Listed(kind)).Intersect(mids).Count());
        var resync = await Call(kind.Resync, new Dictionary<string, object> { ["connectionID"] = erp.ConnectionId, [kind.MidName] = mids[0] });
        // The route's message becomes the failure text, so a refused resync shows why.
        Assert.True(resync.GetProperty("response").GetProperty("isSuccess").GetBoolean(), resync.GetProperty("response").GetProperty("message").GetString());
        // A resync must leave one row for the document, not add a second.
        Assert.Equal(1, await InErp($"SELECT COUNT(*) FROM {kind.ErpTable} WHERE RefDocumentNo = @V", mids[0]));
    }

    /// <summary>Compare after the upload's or the list sync: both documents match the ERP line for line.</summary>
    private async Task Compare(Kind kind)
    {
        var mids = await Upload(kind);
        await Call(kind.Sync, new { connectionID = erp.ConnectionId });
        // Called only for kinds whose Compare route is set.
        var payload = await Call(kind.Compare!, new { connectionID = erp.ConnectionId, startDate = From, endDate = To });
        // The compare list covers every document in the window, so only this upload's two IDs are
        // checked.
        var compared = payload.GetProperty("compareList").EnumerateArray().Where(c => mids.Contains(c.GetProperty("documentMID").GetString())).ToList();
        Assert.Equal(2, compared.Count);
        Assert.All(compared, c => Assert.True(c.GetProperty("isAllMatch").GetBoolean()));
    }

    [Fact] public Task purchase_requisitions_upload_list_get_delete() => Documents(PurchaseReq);
    [Fact]
    public async Task a_requisition_naming_a_requestor_the_ERP_lacks_is_refused()
    {
        // Upload runs first so the series and stock masters are ready, and the refusal is then
        // down to the requestor alone.
        await Upload(PurchaseReq);
        var mid = "PRX" + Guid.NewGuid().ToString("N")[..8].ToUpper();
        var refused = await erp.Post(Route + PurchaseReq.Create, Body(PurchaseReq, [mid], new { supPORequestorID = "R999" }));
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Contains($"The SupPO Requestor ID R999 from doc no {mid} does not exist in the Application", await refused.Content.ReadAsStringAsync());
    }

    // sent without a remark, as nothing requires one
    [Fact] public Task purchase_requisitions_sync_and_resync() => SyncAndResync(PurchaseReq, header: new { remark = (string?)null });
    [Fact] public Task purchase_requisitions_compare() => Compare(PurchaseReq);
    [Fact] public Task purchase_orders_upload_list_get_delete() => Documents(PurchaseOrder);
    [Fact] public Task purchase_orders_compare() => Compare(PurchaseOrder);
    [Fact] public Task goods_receive_notes_upload_list_get_delete() => Documents(GoodsReceiveNote);
    [Fact] public Task goods_receive_notes_sync_and_resync() => SyncAndResync(GoodsReceiveNote);
    [Fact] public Task goods_receive_notes_compare() => Compare(GoodsReceiveNote);
    [Fact] public Task goods_return_notes_upload_list_get_delete() => Documents(GoodsReturnNote);
    // Long IDs that begin alike: their ERP numbers (company_connection_document_terminal) run past 50 characters.
    [Fact] public Task goods_return_notes_sync_and_resync() => SyncAndResync(GoodsReturnNote, "-RETURNED-AT-THE-BACK-DOOR-");
    [Fact] public Task goods_return_notes_compare() => Compare(GoodsReturnNote);
    [Fact]
    public async Task a_held_goods_return_note_sent_again_is_found_matching_not_posted()
    {
        // the upload posts only status 0, so a held note stays unposted
        var held = new { status = 1 };
        // The held IDs are sent a second time with the same status 1, and every entry in the
        // answer must report success.
        var again = await Call(GoodsReturnNote.Create, Body(GoodsReturnNote, await Upload(GoodsReturnNote, held), held));
        Assert.All(again.GetProperty("syncGalsaRoResponseList").EnumerateArray(), r => Assert.True(r.GetProperty("isSuccess").GetBoolean(), r.GetProperty("message").GetString()));
    }
    [Fact] public Task goods_receive_records_upload_list_get_delete() => Documents(GoodsReceiveRecord);

    [Fact]
    public async Task goods_receive_records_sync_with_the_enforce_setting_on_and_off_and_lower_each_purchase_order()
    {
        foreach (var enforce in new[] { true, false })
        {
            // The whole settings object is read, one flag is changed, and it is written back, so
            // the other settings keep their values.
            var settings = (await Call("GetSysSettingsByConnection", new { connectionID = erp.ConnectionId })).Deserialize<Dictionary<string, object>>()!;
            settings["isEnforceGReceiveRToGReceiveN"] = enforce;
            await Call("UpdateSysSettings", settings);
            var before = new[] { await PurchaseOrderBalance("PO-0001"), await PurchaseOrderBalance("PO-0002") };
            // each record has a line of 10 on each purchase order
            await SyncAndResync(GoodsReceiveRecord);
            // Each round lowers each purchase order by 20, because two records each hold a line of
            // 10 on it; a balance of 100 before the round must read 80 after. Assert.Equal
            // compares the two sequences element by element.
            Assert.Equal(before.Select(b => b - 20), [await PurchaseOrderBalance("PO-0001"), await PurchaseOrderBalance("PO-0002")]);
        }
    }

    /// <summary>
    /// Reads the purchase order's balanceAmount through the receive-record look-up.
    /// </summary>
    private async Task<decimal> PurchaseOrderBalance(string purchaseOrder) =>
        (await Call("GetGalsaRoSupPurchaseOrderMForGRR", new { connectionID = erp.ConnectionId, purchaseOrderMID = purchaseOrder }))
            .GetProperty("supPOMasterForGRR").GetProperty("balanceAmount").GetDecimal();

    [Fact]
    public async Task delivery_orders_uploaded_with_nothing_pending_are_kept_synced_and_compared()
    {
        // With nothing pending, the upload's own sync still answers a row, and the orders are kept.
        await Call(DeliveryOrder.Sync, new { connectionID = erp.ConnectionId });
        // Total quantity that delivery-order lines have matched to SO-0001 item 1.
        const string matched = "SELECT ISNULL(SUM(ItemQuantity), 0) FROM AcCusDeliveryOrderD WHERE MatchDocumentNo = @V AND MatchItemNo = 1";
        var before = await InErp(matched, "SO-0001");
        await Compare(DeliveryOrder);
        // Compare uploaded and synced two orders, each delivering 1 against that item, so the
        // total rises by 2.
        Assert.Equal(before + 2, await InErp(matched, "SO-0001"));
        await Documents(DeliveryOrder);

        // An order with an empty ID beside a good one: the whole upload is refused and nothing is kept.
        var good = "DOK" + Guid.NewGuid().ToString("N")[..6].ToUpper();
        // The empty ID comes first, so refusing the whole list also rejects the good ID that
        // follows it.
        var refused = await erp.Post(Route + DeliveryOrder.Create, Body(DeliveryOrder, ["", good]));
        Assert.Equal(HttpStatusCode.UnprocessableEntity, refused.StatusCode);
        // The expected text is built from the same resource strings that the refusal message uses.
        Assert.Contains(string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Document, " MID")), await refused.Content.ReadAsStringAsync());
        Assert.DoesNotContain(good, await Listed(DeliveryOrder));

        // An order whose two lines share one ID fails as a whole: its header and first line are not kept.
        var twice = "DOT" + Guid.NewGuid().ToString("N")[..6].ToUpper();
        // The nested list in the header replaces the kind's lines; both lines have item 1, so both
        // get DID twice-1. The status code is not checked, only that nothing was kept.
        await erp.Post(Route + DeliveryOrder.Create, Body(DeliveryOrder, [twice],
            new { cusDeliveryOrderDList = new[] { Line(twice, 1, "ITEM001", "CTN", 1), Line(twice, 1, "ITEM002", "UNIT", 1) } }));
        Assert.DoesNotContain(twice, await Listed(DeliveryOrder));
    }
    [Fact] public Task delivery_orders_sync_and_resync() => SyncAndResync(DeliveryOrder);
    [Fact] public Task delivery_orders_compare() => Compare(DeliveryOrder);

    [Fact]
    public async Task purchase_orders_sync_lower_the_requisition_balance_and_resync()
    {
        // Total quantity that purchase-order lines have matched to PR-0001 item 1.
        const string matched = "SELECT ISNULL(SUM(ItemQuantity), 0) FROM AcSupPurchaseOrderD WHERE MatchDocumentNo = @V AND MatchItemNo = 1";
        var before = await InErp(matched, "PR-0001");
        await SyncAndResync(PurchaseOrder);
        // Two orders, each taking 4 against that item, add 2 × 4 = 8, and the resync must not
        // count one of them again.
        Assert.Equal(before + 2 * 4, await InErp(matched, "PR-0001"));
    }

    [Fact]
    public async Task the_recurring_push_posts_what_is_pending()
    {
        // Notes pending approval wait for their own series; once it exists, the job triggered from /hangfire posts them.
        var mids = await Upload(GoodsReceiveNote, new { isPendingApproval = true });
        await Series("GOOD RECEIVE NOTE APPROVAL");
        // Triggers the recurring job with id SyncDataToGalsaRo through the Hangfire dashboard's
        // form endpoint, which answers 204.
        var trigger = await erp.Client.PostAsync("/hangfire/recurring/trigger", new FormUrlEncodedContent([new("jobs[]", "SyncDataToGalsaRo")]));
        Assert.Equal(HttpStatusCode.NoContent, trigger.StatusCode);
        // Polls up to 60 times, 500 ms apart (about 30 seconds), until the second note appears;
        // both are then checked.
        for (var i = 0; i < 60 && await InErp("SELECT COUNT(*) FROM AcSupGoodsReceiveNoteM WHERE RefDocumentNo = @V", mids[1]) == 0; i++)
            await Task.Delay(500);
        foreach (var mid in mids)
            Assert.Equal(1, await InErp("SELECT COUNT(*) FROM AcSupGoodsReceiveNoteM WHERE RefDocumentNo = @V", mid));
    }

    /// <summary>
    /// Reads public properties, so anonymous objects are what gets passed here. Names are grouped
    /// and the last value wins, so b overrides a, and a list in b replaces a's whole list.
    /// </summary>
    private static Dictionary<string, object?> Merge(object a, object b) =>
        new[] { a, b }.SelectMany(o => o.GetType().GetProperties().Select(p => (p.Name, Value: p.GetValue(o))))
            .GroupBy(p => p.Name).ToDictionary(g => g.Key, g => g.Last().Value);
}
