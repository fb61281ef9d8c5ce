/*
 * Integration tests that post each look-up route, using the fixture's connection ID, and check the
 * JSON payloads against rows held in the fixture's ERP database. Each request goes through the
 * fixture's Post, and its answer is unwrapped by ErpFixture.Payload. Fields are then read by their
 * camel-case names, and Column pulls one string field out of every element of a JSON array. xUnit
 * runs InitializeAsync before each test, so every test starts with a document-number row for
 * HQ-01. The user-location test also writes straight into the shared database before calling the
 * routes that depend on that row.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Microsoft.Data.SqlClient;

namespace JalreTro.Tests;

/// <summary>
/// The terminal's ERP look-ups through the API, on a WelroNia connection to the ERP stand-in.
/// </summary>
public class LookupTests : IClassFixture<ErpFixture>, IAsyncLifetime
{
    /// <summary>
    /// Prefix that Call puts before every route name; the current-user request uses its own account
    /// route instead.
    /// </summary>
    private const string Route = "/api/v1.0/WelroNia/";
    /// <summary>
    /// xUnit shares one fixture instance across every test of this class, so ConnectionId, Token
    /// and the database behind them are the same in each test.
    /// </summary>
    private readonly ErpFixture _erp;

    public LookupTests(ErpFixture erp) => _erp = erp;

    /// <summary>
    /// The setup check wants a document-number row for the connection; add one through the API unless the connection's
    /// setup already made it (the answer is then "exists", which is harmless).
    /// </summary>
    public async Task InitializeAsync() => await _erp.Post(Route + "ModifySysDocNo", new
    {
        connectionID = _erp.ConnectionId, companyID = ErpFixture.ErpCompany, locationID = "HQ-01",
        docType = "STOCK ADJUSTMENT", prefix = "SA", lastNumber = 1, digits = 6, isDefault = true
    });

    /// <summary>
    /// Nothing is torn down: rows added by InitializeAsync and by the linking test stay in the
    /// databases.
    /// </summary>
    public Task DisposeAsync() => Task.CompletedTask;

    /// <summary>
    /// Posts body to the prefixed route and returns the unwrapped payload; any status check is left
    /// to Payload.
    /// </summary>
    private async Task<JsonElement> Call(string route, object body) => await ErpFixture.Payload(await _erp.Post(Route + route, body));

    /// <summary>
    /// GetProperty throws KeyNotFoundException if an element lacks the field, so a renamed field
    /// fails the test here rather than yielding nulls.
    /// </summary>
    private static string[] Column(JsonElement list, string name) => list.EnumerateArray().Select(r => r.GetProperty(name).GetString()!).ToArray();

    [Fact]
    public async Task master_data_lists_the_connections_company_and_an_unknown_connection_gets_no_rows()
    {
        var locations = await Call("GetGalsaRoLocationList", new { connectionID = _erp.ConnectionId });
        // An unknown connection is answered with a setup flag of false and an empty list, not with
        // an error status.
        var unknown = await Call("GetGalsaRoLocationList", new { connectionID = "no-such-connection" });

        // Assert.Equal on arrays compares in order, so the locations must come back as HQ-01 then
        // HQ-02.
        Assert.Equal(["HQ-01", "HQ-02"], Column(locations.GetProperty("locationList"), "acLocationID"));
        Assert.False(unknown.GetProperty("checkWelroNiaSetup").GetProperty("isWelroNiaSetup").GetBoolean());
        Assert.Empty(unknown.GetProperty("locationList").EnumerateArray());
    }

    [Fact]
    public async Task stock_list_pages_and_a_sub_barcode_finds_its_stock_with_todays_promotion()
    {
        // With rowsPerPage 4 and six stock rows at HQ-01, page 1 holds 4 with hasNextPage true and
        // page 2 holds the remaining 2 with hasNextPage false.
        var page1 = await Call("GetGalsaRoStockListByBatch", new { connectionID = _erp.ConnectionId, locationID = "HQ-01", pageNumber = 1, rowsPerPage = 4 });
        var page2 = await Call("GetGalsaRoStockListByBatch", new { connectionID = _erp.ConnectionId, locationID = "HQ-01", pageNumber = 2, rowsPerPage = 4 });
        var pos = await Call("GetGalsaRoStockPOSDetails", new { connectionID = _erp.ConnectionId, locationID = "HQ-01", barcode = "9550000000042" });
        var unknown = await Call("GetGalsaRoStockPOSDetails", new { connectionID = _erp.ConnectionId, locationID = "HQ-01", barcode = "0000000000000" });
        // A stock ID that does not exist is reported through isStockFound false rather than an
        // error.
        var noStock = await Call("GetStockLocationQtyDetailsList", new { connectionID = _erp.ConnectionId, acStockID = "NO-SUCH", acStockUOMID = "UNIT" });

        Assert.Equal(4, page1.GetProperty("stockList").GetArrayLength());
        Assert.True(page1.GetProperty("hasNextPage").GetBoolean());
        Assert.Equal(2, page2.GetProperty("stockList").GetArrayLength());
        Assert.False(page2.GetProperty("hasNextPage").GetBoolean());
        var stock = pos.GetProperty("stockDetails");
        Assert.Equal("ITEM002", stock.GetProperty("acStockID").GetString());
        Assert.True(stock.GetProperty("hasPromo").GetBoolean());
        Assert.Equal(5.5m, stock.GetProperty("stockPOSPromoPrice").GetDecimal());
        Assert.False(unknown.GetProperty("isStockFound").GetBoolean());
        Assert.False(noStock.GetProperty("isStockFound").GetBoolean());
    }

    [Fact]
    public async Task a_user_linked_to_an_ERP_user_gets_only_the_locations_that_user_is_allowed()
    {
        // No route links a user of this program to an ERP user, so the link row is written here.
        var me = await ErpFixture.Payload(await _erp.Client.SendAsync(new HttpRequestMessage(HttpMethod.Get, "/api/v1.0/account/Manage/GetCurrentUser")
        { Headers = { Authorization = new("Bearer", _erp.Token) } }));
        await using (var db = new SqlConnection(_erp.SharedConnectionString))
        {
            await db.OpenAsync();
            // Links the current user's id, read from GetCurrentUser, to ERP user USER01 under the
            // fixture's configuration; a fresh GUID keeps each run's link ID distinct.
            var link = new SqlCommand("INSERT INTO AcGalsaroUsers (AcGalsaroUserLinkID, AcERPUserID, AcGalsaroUserID, AcGalsaroConfigurationID, CreatedBy, CreatedOn) " +
                                      "VALUES (@id, @user, 'USER01', @config, 'test', GETUTCDATE())", db);
            link.Parameters.AddWithValue("@id", Guid.NewGuid().ToString());
            link.Parameters.AddWithValue("@user", me.GetProperty("id").GetString());
            link.Parameters.AddWithValue("@config", _erp.ConfigurationId);
            await link.ExecuteNonQueryAsync();
        }

        // Once linked, both allowed lists are narrowed to what USER01 may see: only HQ-02, and a
        // single department whose level-2 parent is D1.
        var allowed = await Call("GetGalsaRoUserLocationAsAllowedList", new { connectionID = _erp.ConnectionId });
        var departments = await Call("GetGalsaRoUserStockDepartmentAsAllowedList", new { connectionID = _erp.ConnectionId });

        Assert.True(allowed.GetProperty("isGalsaroUserLinked").GetBoolean());
        Assert.Equal(["HQ-02"], allowed.GetProperty("locationAlloweds").EnumerateArray().Select(l => l.GetString()).ToArray());
        var department = Assert.Single(departments.GetProperty("stockDepartmentAlloweds").EnumerateArray());
        Assert.Equal("D1", department.GetProperty("acStockDepartmentIDParentIDLevel2").GetString());
    }

    [Fact]
    public async Task open_purchase_orders_of_a_location_and_supplier_with_received_and_open_quantities()
    {
        // The order list is filtered by both location HQ-01 and supplier V001.
        var orders = await Call("GetGalsaRoSupPurchaseOrderMList", new { connectionID = _erp.ConnectionId, locationID = "HQ-01", supplierID = "V001" });
        var lines = await Call("GetGalsaRoSupPurchaseOrderDList", new { connectionID = _erp.ConnectionId, acSupPurchaseOrderMID = "PO-0001" });

        // PO-0002 is another location's and supplier's; GRN-0001 received 24 of line 1 (other tests may receive more).
        var ordersFound = Column(orders.GetProperty("supPOMList"), "acSupPurchaseOrderMID");
        Assert.Contains("PO-0001", ordersFound);
        Assert.DoesNotContain("PO-0002", ordersFound);
        var first = lines.GetProperty("supPODList")[0];
        var matched = first.GetProperty("totalMatchQuantity").GetDecimal();
        Assert.True(matched >= 24m);
        // The balance is the ordered 48 less whatever has been matched: for 24 matched it is 24,
        // and for 27 matched it is 21.
        Assert.Equal(48m - matched, first.GetProperty("balanceQuantity").GetDecimal());
    }
}
