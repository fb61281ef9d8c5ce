/*
 * Checks the set-up endpoints against a tenant whose ERP configuration points at the fixture's ERP
 * database: connection diagnostics, company and user lookup, connection create, update, list and
 * delete, document-number series, barcode scan rules, settings, the settings pull, the stock
 * refresh, post-ID numbering and the line audit log. Each test sends JSON through small helpers,
 * and some prepare or break state by writing straight into the shared database with parameterised
 * SQL. Tests that delete a series, break the configuration's connection string or add a broken
 * connection restore or remove it, so later tests see the same connection. The recurring syncs run
 * in a second class, in a collection with parallelisation turned off.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Microsoft.Data.SqlClient;

namespace JalreTro.Tests;

/// <summary>
/// The set-up jobs that lead to the ERP (and the recurring syncs), on a tenant whose
/// ERP configuration points at the ERP stand-in database (ErpFixture).
/// </summary>
public class ErpSetupJobsTests : IClassFixture<ErpFixture>
{
    /// <summary>
    /// One fixture instance serves every test in this class (xUnit class fixture), so the
    /// connection, configuration, token and tenant data it holds are shared, and rows one test
    /// changes are seen by the others in any order.
    /// </summary>
    private readonly ErpFixture _erp;

    public ErpSetupJobsTests(ErpFixture erp) => _erp = erp;

    /// <summary>
    /// Posts through the fixture and hands the response to ErpFixture.Payload. It is used where a
    /// test reads the parsed JSON. Calls whose HTTP status is asserted go through _erp.Post
    /// directly, so the raw response stays available.
    /// </summary>
    private async Task<JsonElement> Ok(string route, object body) => await ErpFixture.Payload(await _erp.Post(route, body));

    /// <summary>
    /// The GET counterpart of Ok, sent through _erp.Client with no headers set on the request. The
    /// user-list call below builds its own request so that it can add a bearer token.
    /// </summary>
    private async Task<JsonElement> Get(string route) => await ErpFixture.Payload(await _erp.Client.GetAsync(route));

    /// <summary>
    /// Runs one statement against the fixture's shared database, not the ERP one, to set up or
    /// break state the API does not expose. Values go in through AddWithValue, so the SQL type
    /// follows the CLR value: a Guid is sent as uniqueidentifier and a string as nvarchar.
    /// </summary>
    private async Task Sql(string sql, params (string Name, object Value)[] parameters)
    {
        // A new connection for each call, disposed when the method returns. No transaction is
        // opened, so each statement commits on its own and stays in place if a later step fails.
        await using var connection = new SqlConnection(_erp.SharedConnectionString);
        await connection.OpenAsync();
        await using var command = new SqlCommand(sql, connection);
        foreach (var (name, value) in parameters) command.Parameters.AddWithValue(name, value);
        await command.ExecuteNonQueryAsync();
    }

    /// <summary>GetStockList answers with the bare list, not an envelope.</summary>
    private async Task<JsonElement> StockList() =>
        JsonDocument.Parse(await (await _erp.Post("/api/v1.0/WelroNia/GetStockList", new { connectionID = _erp.ConnectionId })).Content.ReadAsStringAsync()).RootElement;

    /// <summary>
    /// Maps a JSON array of objects to one string property per element, keeping array order, which
    /// the page-slice comparisons rely on. A missing property throws KeyNotFoundException and a
    /// non-string value throws InvalidOperationException; a JSON null comes back as null in spite
    /// of the `!`.
    /// </summary>
    private static string[] Strings(JsonElement items, string property) =>
        items.EnumerateArray().Select(i => i.GetProperty(property).GetString()!).ToArray();

    [Fact]
    public async Task the_diagnostics_reach_the_erp_database_and_report_an_unknown_one()
    {
        // Only the server of the ERP connection string is reused. Login and database are given per
        // request, so the same server can be probed with the right database, an unknown database
        // and a wrong password.
        var server = new SqlConnectionStringBuilder(_erp.ErpConnectionString).DataSource;
        var login = new { server, username = "sa", password = "x" };

        // The three probes each differ from the good one in a single field (the database name or
        // the password), so each failure message can be tied to its cause.
        var tested = await Ok("/api/v1.0/Functions/TestConnection", new { server, username = "sa", password = "x", databaseName = ErpFixture.ErpDatabase });
        var unknown = await Ok("/api/v1.0/Functions/TestConnection", new { server, username = "sa", password = "x", databaseName = "NoSuchErp" });
        var wrongPassword = await Ok("/api/v1.0/Functions/TestConnection", new { server, username = "sa", password = "wrong", databaseName = ErpFixture.ErpDatabase });
        // Instance and database-name lookups take the login alone, with no database.
        var instance = await Ok("/api/v1.0/Functions/GetInstanceName", login);
        var databases = await Ok("/api/v1.0/Functions/GetDatabaseName", login);

        Assert.True(tested.GetProperty("isSuccess").GetBoolean());
        Assert.Equal(ErpFixture.ErpDatabase, tested.GetProperty("databaseName").GetString());
        // Failures are read from isSuccess and message in the payload, not from the HTTP status.
        Assert.False(unknown.GetProperty("isSuccess").GetBoolean());
        Assert.Contains("NoSuchErp", unknown.GetProperty("message").GetString());
        Assert.False(wrongPassword.GetProperty("isSuccess").GetBoolean());
        // The message must carry the server's own login error text, matched here on its "Login
        // failed" fragment.
        Assert.Contains("Login failed", wrongPassword.GetProperty("message").GetString());
        Assert.False(string.IsNullOrEmpty(instance.GetProperty("serverName").GetString()));
        // The database list only has to contain the fixture's ERP database. Other databases on the
        // server do not matter.
        Assert.Contains(ErpFixture.ErpDatabase, databases.GetProperty("databaseNames").EnumerateArray().Select(d => d.GetString()));
    }

    [Fact]
    public async Task the_erp_companies_and_users_of_the_tenant_come_from_its_erp_database()
    {
        // Companies are fetched without a token. The user list is sent with the fixture's bearer
        // token, and the last assertion shows the same route answering 401 without it.
        var companies = await Get("/api/v1.0/Functions/GetERPCompanyProfileList");
        var users = await ErpFixture.Payload(await _erp.Client.SendAsync(new HttpRequestMessage(HttpMethod.Get, "/api/v1.0/Functions/GetGalsaRoUserList")
            { Headers = { Authorization = new("Bearer", _erp.Token) } }));

        // Flattens every profile's galsaroConfigs and picks the one whose id is this fixture's
        // configuration. Single throws if that configuration is missing or listed twice, so other
        // configurations in the same response do not affect the check.
        JsonElement Config(JsonElement list) => list.GetProperty("erpCompanyProfiles").EnumerateArray()
            .SelectMany(t => t.GetProperty("galsaroConfigs").EnumerateArray()).Single(c => c.GetProperty("id").GetString() == _erp.ConfigurationId);
        // The configuration exposes exactly one company, HQ.
        Assert.Equal(["HQ"], Strings(Config(companies).GetProperty("galsaroCompanies"), "acCompanyID"));
        // Assert.Subset takes the superset first: here {ADMIN, USER01} must be contained in the
        // returned users. The ERP database may hold further users.
        Assert.Subset(Strings(Config(users).GetProperty("galsaroUsers"), "acUserID").ToHashSet(), new HashSet<string> { "ADMIN", "USER01" });
        Assert.Equal(HttpStatusCode.Unauthorized, (await _erp.Client.GetAsync("/api/v1.0/Functions/GetGalsaRoUserList")).StatusCode);
    }

    [Fact]
    public async Task the_connection_picker_lists_the_new_connection()
    {
        var all = await Get("/api/v1.0/Functions/GetWelroNiaConnectionList");
        var active = await Ok("/api/v1.0/Functions/GetWelroNiaConnectionFilterList", new { excludeInActive = true });

        // The unfiltered list and the list filtered to active connections must each contain the
        // fixture connection exactly once, with the ERP database name as galsaRoName.
        foreach (var list in new[] { all, active })
        {
            var connection = list.GetProperty("welroNiaConnectionList").EnumerateArray().Single(c => c.GetProperty("connectionID").GetString() == _erp.ConnectionId);
            Assert.Equal(ErpFixture.ErpDatabase, connection.GetProperty("galsaRoName").GetString());
        }
    }

    [Fact]
    public async Task the_environment_settings_are_served_without_a_token()
    {
        // Get sends no token on the request, which is what this test relies on.
        var settings = await Get("/api/v1.0/web/System/GetSystemEnvironmentSettings");

        // Checking ValueKind requires a JSON false literal. A string "false" or a null would fail,
        // where a loose boolean reading might not.
        Assert.Equal(JsonValueKind.False, settings.GetProperty("isSandbox").ValueKind);
    }

    [Fact]
    public async Task a_connection_is_created_with_numbers_and_erp_settings_read_updated_and_deleted()
    {
        // The baseline of the fixture connection: its ERP name, its 32 number series and the two
        // ERP-held flags, all asserted below.
        var setup = await Ok("/api/v1.0/WelroNia/GetSysSetup", new { connectionID = _erp.ConnectionId });
        // "hq" differs from the fixture's HQ setup only in case. It is expected to be refused with
        // 400 as a duplicate.
        var duplicate = await _erp.Post("/api/v1.0/WelroNia/CreateSysSetup", new { galsaRoConfigurationID = _erp.ConfigurationId, companyID = "hq" });
        // BRANCH is a new company, so a second connection is created. Its id drives the update,
        // listing, delete and lookup steps that follow.
        var second = (await Ok("/api/v1.0/WelroNia/CreateSysSetup", new { galsaRoConfigurationID = _erp.ConfigurationId, companyID = "BRANCH" })).GetProperty("id").GetString();
        var updated = await _erp.Post("/api/v1.0/WelroNia/UpdateSysSetup", new { connectionID = second, galsaRoConfigurationID = _erp.ConfigurationId, companyID = "BRANCH", enabled = false });
        var listed = await Ok("/api/v1.0/WelroNia/GetSysSetupList", new { });
        // With one row per page, page 2 must hold exactly the element at index 1 of the full list.
        // This holds only while both calls return the connections in the same order.
        var secondPage = await Ok("/api/v1.0/WelroNia/GetSysSetupList", new { pageNumber = 2, rowsPerPage = 1 });
        var deleted = await _erp.Post("/api/v1.0/WelroNia/DeleteSysSetup", new { connectionID = second });
        // After the delete, looking up the removed id answers 400 rather than an empty setup.
        var gone = await _erp.Post("/api/v1.0/WelroNia/GetSysSetup", new { connectionID = second });
        // while the configuration points at an ERP database that is gone, no number series can be made
        await Sql("UPDATE AcGalsaroConfigurations SET GalsaroConStr = @s WHERE ID = @id", ("@s", Convert.ToBase64String(Encoding.UTF8.GetBytes(_erp.ErpConnectionString.Replace(ErpFixture.ErpDatabase, "NoSuchErp")))), ("@id", Guid.Parse(_erp.ConfigurationId)));
        var unnumbered = await _erp.Post("/api/v1.0/WelroNia/CreateSysSetup", new { galsaRoConfigurationID = _erp.ConfigurationId, companyID = "UNNUMBERED" });
        // Restored before any assertion runs, so an assertion failure below cannot leave the
        // shared configuration pointing at a missing database.
        await Sql("UPDATE AcGalsaroConfigurations SET GalsaroConStr = @s WHERE ID = @id", ("@s", Convert.ToBase64String(Encoding.UTF8.GetBytes(_erp.ErpConnectionString))), ("@id", Guid.Parse(_erp.ConfigurationId)));

        Assert.Equal(ErpFixture.ErpDatabase, setup.GetProperty("galsaroName").GetString());
        // 32 series for the whole connection. The series test deletes one and recreates it to keep
        // this count.
        Assert.Equal(32, setup.GetProperty("sysDocNoList").GetArrayLength());
        Assert.True(setup.GetProperty("sysSettings").GetProperty("isEnableLocationControl").GetBoolean());
        Assert.True(setup.GetProperty("sysSettings").GetProperty("isPurchaseOrderApproval").GetBoolean());
        Assert.Equal(HttpStatusCode.BadRequest, duplicate.StatusCode);
        Assert.Equal(HttpStatusCode.OK, updated.StatusCode);
        Assert.False(listed.GetProperty("dbConnectionList").GetProperty("items").EnumerateArray().Single(c => c.GetProperty("connectionID").GetString() == second).GetProperty("enabled").GetBoolean());
        // `[1..2]` is a range over the string array: the single element at index 1, which page 2
        // of size 1 must match.
        Assert.Equal(Strings(listed.GetProperty("dbConnectionList").GetProperty("items"), "connectionID")[1..2], Strings(secondPage.GetProperty("dbConnectionList").GetProperty("items"), "connectionID"));
        Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, gone.StatusCode);
        // A valid request that still fails: 500 while the configured ERP database cannot be
        // reached.
        Assert.Equal(HttpStatusCode.InternalServerError, unnumbered.StatusCode);
    }

    [Fact]
    public async Task a_document_number_series_is_listed_changed_and_deleted()
    {
        // Series of location HQ-02 only. 50 rows per page covers all 16 expected, so this page is
        // the whole set.
        var list = await Ok("/api/v1.0/WelroNia/GetSysDocNoList", new { connectionID = _erp.ConnectionId, locationID = "HQ-02", pageNumber = 1, rowsPerPage = 50 });
        // Page 2 of size 10 starts at index 10, so it must equal items [10..] of the full list,
        // the last 6 of 16.
        var secondPage = await Ok("/api/v1.0/WelroNia/GetSysDocNoList", new { connectionID = _erp.ConnectionId, locationID = "HQ-02", pageNumber = 2, rowsPerPage = 10 });
        // The DELIVERY ORDER row is captured before any change. Its prefix, digits, suffix and
        // isDefault are reused at the end to rebuild the series.
        var row = list.GetProperty("sysDocNoList").GetProperty("items").EnumerateArray().Single(r => r.GetProperty("docType").GetString() == "DELIVERY ORDER");
        var id = row.GetProperty("sysDocNoID").GetString();
        // Looks up the same series by company, location and document type instead of by id.
        var own = await Ok("/api/v1.0/WelroNia/GetSysDocNo", new { connectionID = _erp.ConnectionId, companyID = "HQ", locationID = "HQ-02", docType = "DELIVERY ORDER" });
        // With isEdit and the row's sysDocNoID the series is changed in place. Prefix DOKL and
        // last number 7 are read back from the later list.
        var changed = await _erp.Post("/api/v1.0/WelroNia/ModifySysDocNo", new
        {
            sysDocNoID = id, connectionID = _erp.ConnectionId, companyID = "HQ", locationID = "HQ-02", docType = "DELIVERY ORDER",
            prefix = "DOKL", lastNumber = 7, digits = 5, suffix = "", isDefault = false, isEdit = true
        });
        // No series id and a connection that does not exist. This is expected to be refused with
        // 400.
        var unknown = await _erp.Post("/api/v1.0/WelroNia/ModifySysDocNo", new
        {
            connectionID = "no-such-connection", companyID = "HQ", locationID = "HQ-02", docType = "DELIVERY ORDER", prefix = "X", lastNumber = 1, digits = 5
        });
        var after = await Ok("/api/v1.0/WelroNia/GetSysDocNoList", new { connectionID = _erp.ConnectionId, locationID = "HQ-02", pageNumber = 1, rowsPerPage = 50 });
        var deleted = await _erp.Post("/api/v1.0/WelroNia/DeleteSysDocNo", new { sysDocNoID = id });
        // The count after the delete must be 16 − 1 = 15.
        var left = await Ok("/api/v1.0/WelroNia/GetSysDocNoList", new { connectionID = _erp.ConnectionId, locationID = "HQ-02", pageNumber = 1, rowsPerPage = 50 });
        // the series is made again (a last number of at least 1), so the connection keeps its 32 series whichever test runs first
        await Ok("/api/v1.0/WelroNia/ModifySysDocNo", new
        {
            connectionID = _erp.ConnectionId, companyID = "HQ", locationID = "HQ-02", docType = "DELIVERY ORDER", prefix = row.GetProperty("prefix").GetString(),
            lastNumber = 1, digits = row.GetProperty("digits").GetInt32(), suffix = row.GetProperty("suffix").GetString(), isDefault = row.GetProperty("isDefault").GetBoolean()
        });

        // 16 of the connection's 32 series belong to HQ-02.
        Assert.Equal(16, list.GetProperty("totalSysDocNo").GetInt32());
        Assert.Equal(Strings(list.GetProperty("sysDocNoList").GetProperty("items"), "sysDocNoID")[10..], Strings(secondPage.GetProperty("sysDocNoList").GetProperty("items"), "sysDocNoID"));
        // The list and the direct lookup must report the same seeded prefix for this series.
        Assert.Equal("DO-HQ-02-", row.GetProperty("prefix").GetString());
        Assert.Equal("DO-HQ-02-", own.GetProperty("prefix").GetString());
        Assert.Equal(HttpStatusCode.OK, changed.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
        var edited = after.GetProperty("sysDocNoList").GetProperty("items").EnumerateArray().Single(r => r.GetProperty("sysDocNoID").GetString() == id);
        // The tuple compares prefix and last number in one assertion.
        Assert.Equal(("DOKL", 7), (edited.GetProperty("prefix").GetString(), edited.GetProperty("lastNumber").GetInt32()));
        Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
        Assert.Equal(15, left.GetProperty("totalSysDocNo").GetInt32());
    }

    [Fact]
    public async Task a_barcode_scan_rule_is_created_read_and_deleted_and_needs_a_keyword()
    {
        // Without a rule id the route creates a rule and returns the new id in the payload.
        var id = (await Ok("/api/v1.0/WelroNia/ModifySysBarcodeScanRule", new { connectionID = _erp.ConnectionId, keyword = "21", isSkipStart = true, isActive = true })).GetProperty("id").GetString();
        // An empty keyword fails validation with 422.
        var noKeyword = await _erp.Post("/api/v1.0/WelroNia/ModifySysBarcodeScanRule", new { connectionID = _erp.ConnectionId, keyword = "", isSkipStart = true });
        var rule = await Ok("/api/v1.0/WelroNia/GetSysBarcodeScanRule", new { barcodeScanRuleID = id });
        var list = await Ok("/api/v1.0/WelroNia/GetSysBarcodeScanRuleList", new { connectionID = _erp.ConnectionId, pageNumber = 1, rowsPerPage = 50 });
        var deleted = await _erp.Post("/api/v1.0/WelroNia/DeleteSysBarcodeScanRule", new { barcodeScanRuleID = id });
        // After the delete the lookup must not succeed. The exact error status is left open.
        var gone = await _erp.Post("/api/v1.0/WelroNia/GetSysBarcodeScanRule", new { barcodeScanRuleID = id });

        Assert.Equal(HttpStatusCode.UnprocessableEntity, noKeyword.StatusCode);
        Assert.Equal("21", rule.GetProperty("keyword").GetString());
        // Items in the list carry the id as barcodeRuleID, while the single lookup takes
        // barcodeScanRuleID.
        Assert.Contains(id, Strings(list.GetProperty("sysBarcodeScanRuleList").GetProperty("items"), "barcodeRuleID"));
        Assert.Equal(HttpStatusCode.OK, deleted.StatusCode);
        Assert.NotEqual(HttpStatusCode.OK, gone.StatusCode);
    }

    [Fact]
    public async Task the_settings_are_read_and_updated_but_the_erp_flags_stay()
    {
        var settings = await Ok("/api/v1.0/WelroNia/GetSysSettingsByConnection", new { connectionID = _erp.ConnectionId });
        var id = settings.GetProperty("sysSettingID").GetString();
        // The update names only the two groups and the stock-take process flag.
        // IsEnableLocationControl is not sent, and the read-back below still expects it to be
        // true.
        var updated = await _erp.Post("/api/v1.0/WelroNia/UpdateSysSettings", new
        {
            sysSettingID = id, connectionID = _erp.ConnectionId, stockTakeUDGroup = "UDG3", supPOReqUDGroup = "UDG1", isEnableStockTakeProcess = true
        });
        // UDG9 is expected to be refused with 422, while UDG3 and UDG1 in the update above are
        // accepted.
        var badGroup = await _erp.Post("/api/v1.0/WelroNia/UpdateSysSettings", new { sysSettingID = id, connectionID = _erp.ConnectionId, stockTakeUDGroup = "UDG9", supPOReqUDGroup = "UDG1" });
        var read = await Ok("/api/v1.0/WelroNia/GetSysSettings", new { sysSettingID = id });
        var list = await Ok("/api/v1.0/WelroNia/GetSysSettingsList", new { connectionID = _erp.ConnectionId, pageNumber = 1, rowsPerPage = 10 });

        Assert.Equal(HttpStatusCode.OK, updated.StatusCode);
        Assert.Equal(HttpStatusCode.UnprocessableEntity, badGroup.StatusCode);
        Assert.Equal("UDG3", read.GetProperty("stockTakeUDGroup").GetString());
        Assert.True(read.GetProperty("isEnableStockTakeProcess").GetBoolean());
        Assert.True(read.GetProperty("isEnableLocationControl").GetBoolean());
        // The connection has a single settings row: the list for it holds exactly this id.
        Assert.Equal([id], Strings(list.GetProperty("sysSettingsList").GetProperty("items"), "sysSettingID"));
    }

    [Fact]
    public async Task pulling_the_erp_settings_restores_the_flags_the_erp_holds()
    {
        // Clears the two ERP-held flags directly in the shared database, so the pull has something
        // to restore.
        await Sql("UPDATE AcWelroNiaSysSettings SET IsEnableLocationControl = 0, IsPurchaseOrderApproval = 0 WHERE AcWelroNiaConnectionID = @c", ("@c", _erp.ConnectionId));

        // After the pull, the two flags must read true again and isStockAdjustmentApproval must
        // stay false, matching the values held in the ERP.
        var synced = await _erp.Post("/api/v1.0/WelroNia/SyncGalsaRoSettings", new { connectionID = _erp.ConnectionId });
        // An unknown connection is answered in the payload with isWelroNiaSetup false, not with an
        // error status.
        var unknown = await Ok("/api/v1.0/WelroNia/SyncGalsaRoSettings", new { connectionID = "no-such-connection" });
        var settings = await Ok("/api/v1.0/WelroNia/GetSysSettingsByConnection", new { connectionID = _erp.ConnectionId });
        // a connection whose ERP database is gone
        var gone = (await Ok("/api/v1.0/WelroNia/CreateSysSetup", new { galsaRoConfigurationID = _erp.ConfigurationId, companyID = "GONE" })).GetProperty("id").GetString()!;
        // Renaming GalsaroName on the new connection points only its pull at a missing database.
        // The shared configuration's connection string stays intact.
        await Sql("UPDATE AcWelroNiaConnections SET GalsaroName = 'NoSuchErp' WHERE AcWelroNiaConnectionID = @c", ("@c", gone));
        // This failure is reported in the payload's response.isSuccess.
        var failed = await Ok("/api/v1.0/WelroNia/SyncGalsaRoSettings", new { connectionID = gone });
        // Deleted before the assertions, so the broken connection does not stay in the shared
        // tenant.
        await _erp.Post("/api/v1.0/WelroNia/DeleteSysSetup", new { connectionID = gone });

        Assert.Equal(HttpStatusCode.OK, synced.StatusCode);
        Assert.False(unknown.GetProperty("checkWelroNiaSetup").GetProperty("isWelroNiaSetup").GetBoolean());
        Assert.False(failed.GetProperty("response").GetProperty("isSuccess").GetBoolean());
        Assert.True(settings.GetProperty("isEnableLocationControl").GetBoolean());
        Assert.True(settings.GetProperty("isPurchaseOrderApproval").GetBoolean());
        Assert.False(settings.GetProperty("isStockAdjustmentApproval").GetBoolean());
    }

    [Fact]
    public async Task the_stock_refresh_brings_each_erp_barcode_once_into_the_cached_list()
    {
        // Emptying the connection's cached stock makes the first refresh insert everything: 5 main
        // barcodes plus 1 sub barcode, 6 rows in the stock list.
        await Sql("DELETE FROM AcStocks WHERE AcWelroNiaConnectionID = @c", ("@c", _erp.ConnectionId));
        var first = await Ok("/api/v1.0/WelroNia/SyncStockList", new { connectionID = _erp.ConnectionId });
        // A second refresh with nothing new must not report any insertion.
        var again = await Ok("/api/v1.0/WelroNia/SyncStockList", new { connectionID = _erp.ConnectionId });
        var unknown = await Ok("/api/v1.0/WelroNia/SyncStockList", new { connectionID = "no-such-connection" });
        var stock = await StockList();

        Assert.Contains("5 main barcode items inserted", first.GetProperty("response").GetProperty("message").GetString());
        Assert.Contains("1 sub barcode items inserted", first.GetProperty("response").GetProperty("message").GetString());
        Assert.DoesNotContain("inserted", again.GetProperty("response").GetProperty("message").GetString());
        // An unknown connection is answered with isWelroNiaSetup false in the payload.
        Assert.False(unknown.GetProperty("checkWelroNiaSetup").GetProperty("isWelroNiaSetup").GetBoolean());
        Assert.Equal(6, stock.GetArrayLength());
        // The one row asserted below as non-master, belonging to ITEM002.
        var extra = stock.EnumerateArray().Single(s => s.GetProperty("stockBarcode").GetString() == "9550000000042");
        // the balance is the ERP's company balance of the stock, which other tests' syncs move
        await using var erp = new SqlConnection(_erp.ErpConnectionString);
        await erp.OpenAsync();
        // The expected balance is read live, when the assertion runs. If no balance rows match,
        // SUM yields NULL and Convert.ToDecimal throws on DBNull.
        var balance = Convert.ToDecimal(await new SqlCommand("SELECT SUM(BalanceQuantity) FROM AcStockBalanceCompany WHERE AcStockID = 'ITEM002' AND AcStockUOMID = 'UNIT' AND AcCompanyID = 'HQ'", erp).ExecuteScalarAsync());
        Assert.Equal(("ITEM002", false, balance), (extra.GetProperty("acDYMStockID").GetString(), extra.GetProperty("isMasterBarcode").GetBoolean(), extra.GetProperty("balanceQuantity").GetDecimal()));
    }

    [Fact]
    public async Task a_new_post_id_draws_the_next_number_of_the_locations_series()
    {
        // An unposted stock take at the location (the connection's post-date range is open) is posted with the next number.
        var mid = Guid.NewGuid().ToString();
        // A header with status 0 and terminal T01 at HQ-02 gives GenerateNewPostID an unposted
        // document to number. Its id is a fresh GUID, so repeated runs do not collide.
        await Sql("""
            INSERT INTO AcWelroNiaStockTakeM (AcWelroNiaStockTakeMID, DocumentDate, Status, TotalItem, AcWelroNiaConnectionID, AcWelroNiaTerminalID, AcDYMLocationID, CreatedOn)
            VALUES (@mid, GETDATE(), 0, 0, @c, 'T01', 'HQ-02', GETDATE())
            """, ("@mid", mid), ("@c", _erp.ConnectionId));
        // The result is read from syncExecResponse.execResult.
        var generated = await Ok("/api/v1.0/WelroNia/GenerateNewPostID", new { connectionID = _erp.ConnectionId, locationID = "HQ-02", documentMID = mid, documentType = "STOCK TAKE" });
        var unknown = await Ok("/api/v1.0/WelroNia/GenerateNewPostID", new { connectionID = "no-such-connection", locationID = "HQ-02", documentMID = "M1", documentType = "STOCK TAKE" });
        var list = await Ok("/api/v1.0/WelroNia/GetSysDocNoList", new { connectionID = _erp.ConnectionId, locationID = "HQ-02", pageNumber = 1, rowsPerPage = 50 });

        Assert.False(unknown.GetProperty("checkWelroNiaSetup").GetProperty("isWelroNiaSetup").GetBoolean());
        Assert.True(generated.GetProperty("syncExecResponse").GetProperty("execResult").GetBoolean());
        var series = list.GetProperty("sysDocNoList").GetProperty("items").EnumerateArray().Single(r => r.GetProperty("docType").GetString() == "STOCK TAKE");
        // After this one draw the STOCK TAKE series at HQ-02 must stand at last number 1.
        Assert.Equal(1, series.GetProperty("lastNumber").GetInt32());
    }

    [Fact]
    public async Task the_line_change_log_comes_newest_first_a_page_at_a_time()
    {
        // A fresh line id keeps these three rows apart from every other audit entry.
        var line = Guid.NewGuid().ToString();
        // Three entries created 3, 2 and 1 minutes ago, each with OldQuantity equal to its age.
        // Newest first gives old quantities 1, 2, 3, so a page of two must hold 1 and 2.
        foreach (var (type, minutes) in new[] { ("C", 3), ("E", 2), ("E", 1) })
            await Sql("""
                INSERT INTO AcWelroNiaDetailsAuditLogs (AcWelroNiaDetailsAuditLogID, AcWelroNiaDID, DetailsType, AuditLogType, OldQuantity, NewQuantity, CreatedBy, CreatedOn)
                VALUES (@id, @line, 'STOCK TAKE', @type, @minutes, @minutes + 1, 'tester', DATEADD(MINUTE, -@minutes, GETUTCDATE()))
                """, ("@id", Guid.NewGuid().ToString()), ("@line", line), ("@type", type), ("@minutes", minutes));

        // 3 rows at 2 per page: totalRows 3 and totalPages ceil(3/2) = 2.
        var page = await Ok("/api/v1.0/WelroNia/GetWelroNiaDetailsLogList", new { connectionID = _erp.ConnectionId, documentDID = line, detailsType = "STOCK TAKE", pageNumber = 1, rowsPerPage = 2 });

        // An empty line id fails validation with 422.
        var noLine = await _erp.Post("/api/v1.0/WelroNia/GetWelroNiaDetailsLogList", new { connectionID = _erp.ConnectionId, documentDID = "", detailsType = "STOCK TAKE" });

        Assert.Equal(HttpStatusCode.UnprocessableEntity, noLine.StatusCode);
        var logs = page.GetProperty("logList");
        Assert.Equal((3, 2), (logs.GetProperty("totalRows").GetInt32(), logs.GetProperty("totalPages").GetInt32()));
        Assert.Equal([1m, 2m], logs.GetProperty("items").EnumerateArray().Select(i => i.GetProperty("oldQuantity").GetDecimal()));
    }
}

/// <summary>
/// The recurring syncs started from the Hangfire dashboard. Hangfire keeps its logger in a static, which the last API
/// started sets, so these run on their own after the other tests' hosts are gone.
/// </summary>
[CollectionDefinition("Hangfire dashboard", DisableParallelization = true)]
public class HangfireDashboardCollection;

/// <summary>
/// Joins the collection defined above. With parallelisation disabled there, this class runs while
/// no other test collection is running.
/// </summary>
[Collection("Hangfire dashboard")]
public class ErpRecurringSyncTests : IClassFixture<ErpFixture>
{
    private readonly ErpFixture _erp;

    public ErpRecurringSyncTests(ErpFixture erp) => _erp = erp;

    private async Task<JsonElement> Ok(string route, object body) => await ErpFixture.Payload(await _erp.Post(route, body));

    private async Task<JsonElement> StockList() =>
        JsonDocument.Parse(await (await _erp.Post("/api/v1.0/WelroNia/GetStockList", new { connectionID = _erp.ConnectionId })).Content.ReadAsStringAsync()).RootElement;

    private async Task Sql(string sql)
    {
        await using var connection = new SqlConnection(_erp.SharedConnectionString);
        await connection.OpenAsync();
        await using var command = new SqlCommand(sql, connection);
        command.Parameters.AddWithValue("@c", _erp.ConnectionId);
        await command.ExecuteNonQueryAsync();
    }

    [Fact]
    public async Task The_recurring_syncs_triggered_from_the_dashboard_refresh_settings_and_stock()
    {
        // Turns one flag off and drops one cached barcode, so each triggered job has a visible
        // effect to wait for.
        await Sql("UPDATE AcWelroNiaSysSettings SET IsEnableLocationControl = 0 WHERE AcWelroNiaConnectionID = @c");
        await Sql("DELETE FROM AcStocks WHERE AcWelroNiaConnectionID = @c AND StockBarcode = '9550000000059'");

        // Posts the dashboard's trigger form. Each jobs[] value names a recurring job to start;
        // the 204 answer is checked after the wait.
        var triggered = await _erp.Client.PostAsync("/hangfire/recurring/trigger",
            new FormUrlEncodedContent([new("jobs[]", "SyncAllSettingsList"), new("jobs[]", "SyncAllStockList")]));
        bool done = false;
        // Polls up to 60 times every 500 ms, about 30 seconds, until the flag is back and the
        // barcode is cached again. The jobs run in the background, so the trigger's answer says
        // nothing about their completion.
        for (var i = 0; i < 60 && !done; i++)
        {
            await Task.Delay(500);
            var settings = await Ok("/api/v1.0/WelroNia/GetSysSettingsByConnection", new { connectionID = _erp.ConnectionId });
            var stock = await StockList();
            done = settings.GetProperty("isEnableLocationControl").GetBoolean()
                && stock.EnumerateArray().Any(s => s.GetProperty("stockBarcode").GetString() == "9550000000059");
        }

        Assert.Equal(HttpStatusCode.NoContent, triggered.StatusCode);
        // done stays false if the 60 rounds pass without both effects appearing.
        Assert.True(done);
    }
}
