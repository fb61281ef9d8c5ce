/*
 * Calls the ERP web front end's API endpoints one by one, using the tenant and configuration the
 * shared fixture set up, and checks the answers against known rows and against the ERP database.
 * Send starts every body with the upper-cased tenant and configuration IDs and overlays the test's
 * own fields. Web then takes the answer's payload through the fixture. Erp reads single values
 * straight from the ERP database with Dapper, for comparison with what the API reports. A few
 * tests post to the fixture directly because their bodies carry other ID fields.
 */
using System.Net;
using System.Text.Json;
using Dapper;
using Microsoft.Data.SqlClient;

namespace JalreTro.Tests;

/// <summary>
/// The ERP web front end through the API, on a tenant whose ERP configuration points at the ERP stand-in.
/// </summary>
public class WebFrontEndTests : IClassFixture<ErpFixture>
{
    private readonly ErpFixture _erp;

    public WebFrontEndTests(ErpFixture erp) => _erp = erp;

    // the web client sends the ids as the database writes them (upper case)
    private string Tenant => _erp.TenantId.ToUpperInvariant();
    private string Config => _erp.ConfigurationId.ToUpperInvariant();

    /// <summary>
    /// Fields is serialized to JSON and copied property by property over the two ID fields, so a
    /// field of the same name would override them.
    /// </summary>
    private Task<HttpResponseMessage> Send(string route, object? fields = null)
    {
        var body = new Dictionary<string, object?> { ["erpTenantID"] = Tenant, ["galsaroConfigurationsID"] = Config };
        if (fields != null)
            foreach (var p in JsonSerializer.SerializeToElement(fields).EnumerateObject()) body[p.Name] = p.Value;
        return _erp.Post("/api/v1.0/" + route, body);
    }

    private async Task<JsonElement> Web(string route, object? fields = null) => await ErpFixture.Payload(await Send(route, fields));

    /// <summary>
    /// Reads one string property from each element of a JSON array; the null-forgiving operator
    /// treats a null property value as present.
    /// </summary>
    private static string[] Ids(JsonElement list, string id = "id") => list.EnumerateArray().Select(e => e.GetProperty(id).GetString()!).ToArray();

    private async Task<T> Erp<T>(string sql, object? param = null)
    {
        await using var connection = new SqlConnection(_erp.ErpConnectionString);
        // Dapper opens the closed connection for the call and returns the first column of the
        // first row, converted to T.
        return await connection.ExecuteScalarAsync<T>(sql, param);
    }

    [Fact]
    public async Task an_ERP_user_signs_in_with_the_session_defaults_and_a_wrong_password_gets_none()
    {
        // The login body carries the configuration as databaseId instead of
        // galsaroConfigurationsID, so it is posted directly instead of through Send.
        object Login(string password) => new { erpTenantID = Tenant, databaseId = Config, email = "admin@jalretro.local", userID = "ADMIN", password };

        // Both logins come back as a payload; a wrong password is told apart only by a null user
        // ID, not by an error status.
        var login = (await ErpFixture.Payload(await _erp.Post("/api/v1.0/web/Login/CheckGalsaRoLogin", Login("Admin123")))).GetProperty("galsaRoLogin");
        var wrong = (await ErpFixture.Payload(await _erp.Post("/api/v1.0/web/Login/CheckGalsaRoLogin", Login("nope")))).GetProperty("galsaRoLogin");

        Assert.Equal("ADMIN", login.GetProperty("acUserID").GetString());
        Assert.Equal("HQ-01", login.GetProperty("defaultLocation").GetString());
        Assert.Equal("MYR", login.GetProperty("defaultCurrency").GetString());
        Assert.Equal("Y", login.GetProperty("companySystemSetting").GetProperty("enableLocationControl").GetString());
        Assert.Equal(JsonValueKind.Null, wrong.GetProperty("acUserID").ValueKind);
    }

    [Fact]
    public async Task a_tenants_ERP_databases_and_their_company_profile()
    {
        // a second tenant with two configurations on the ERP stand-in
        var erp = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes(_erp.ErpConnectionString));
        // Both configurations carry the base64 form of the fixture's ERP connection string and
        // upper-cased GUID IDs.
        var configs = new[] { "Head office", "Branch" }.Select(d => new { id = Guid.NewGuid().ToString().ToUpperInvariant(), galsaroDesc = d, galsaroConStr = erp, databaseName = ErpFixture.ErpDatabase }).ToArray();
        // An eight-hex-digit suffix makes the subdomain unique on each run.
        var tenant = (await ErpFixture.Payload(await _erp.Post("/api/v1.0/Tenants/CreateTenant",
            new { subdomainName = "web" + Guid.NewGuid().ToString("N")[..8], enabled = true, galsaroConfigs = configs }))).GetProperty("id").GetString()!.ToUpperInvariant();

        // Both calls name the new tenant only, with no configuration ID.
        var list = await ErpFixture.Payload(await _erp.Post("/api/v1.0/web/Database/GetGalsaRoDatabaseList", new { erpTenantID = tenant }));
        var profile = await ErpFixture.Payload(await _erp.Post("/api/v1.0/Functions/GetCompanyProfile", new { erpTenantID = tenant }));

        // Ordering both sides compares the sets of IDs regardless of the order the list comes back
        // in.
        Assert.Equal(configs.Select(c => c.id).Order(), Ids(list.GetProperty("galsaRoeDatabaseList")).Order());
        Assert.False(string.IsNullOrEmpty(profile.GetProperty("companyData").GetString()));
    }

    [Fact]
    public async Task the_sidebar_menu_comes_from_the_ERP_modules()
    {
        var menu = await Web("web/SidebarMenu/GetSidebarMenu");

        Assert.Contains("AcCusQuotation", Ids(menu.GetProperty("moduleList"), "acObjectID"));
        Assert.Contains("AcCusSalesOrder", Ids(menu.GetProperty("moduleList"), "acObjectID"));
    }

    [Fact]
    public async Task reference_look_ups_list_the_ERP_rows()
    {
        // Maps the payload property name of each list to its route and any extra fields, for the
        // loop below.
        var lists = new Dictionary<string, (string Route, object? Fields)>
        {
            ["termList"] = ("web/General/GetTerms", null), ["currencyList"] = ("web/General/GetCurrencies", null),
            ["priceCodeList"] = ("web/General/GetPriceCodes", null), ["locations"] = ("web/General/GetLocations", new { companyID = "HQ" }),
            ["salesmanList"] = ("web/General/GetSalesmans", null), ["areaList"] = ("web/General/GetAreas", null),
            ["eInvoiceStatusList"] = ("web/General/GetEInvoiceStatuses", null), ["customerList"] = ("web/General/GetCustomers", null),
            ["accountTypeList"] = ("web/General/GetAccountTypes", new { accountFilter = new { } }),
            ["emailSettings"] = ("web/General/GetEmailSettings", new { companyID = "HQ" }),
        };
        // Each list needs at least two rows, and the route is the failure message.
        foreach (var (name, (route, fields)) in lists)
            Assert.True((await Web(route, fields)).GetProperty(name).GetArrayLength() >= 2, route);

        var locations = await Web("web/Location/GetLocations");
        var columns = await Web("web/General/GetGridColumns");
        // This location listing must hold exactly HQ-01 then HQ-02, in that order.
        Assert.Equal(new[] { "HQ-01", "HQ-02" }, Ids(locations.GetProperty("locations"), "acLocationID"));
        Assert.Contains("Submitted", Ids(columns.GetProperty("eInvoiceStatusList")));
    }

    [Fact]
    public async Task an_authorisation_prompt_checks_the_ERP_users_password()
    {
        // USER01 is checked against its own password and then against ADMIN's, which must not
        // pass.
        var right = await Web("web/General/GetAuthorization", new { userID = "USER01", authorization = "User123" });
        var wrong = await Web("web/General/GetAuthorization", new { userID = "USER01", authorization = "Admin123" });

        Assert.True(right.GetProperty("result").GetBoolean());
        Assert.False(wrong.GetProperty("result").GetBoolean());
    }

    [Fact]
    public async Task the_next_running_number_follows_the_default_series()
    {
        // Reads the counter without the year/month branch that WebDocumentTests.LastNumber
        // applies; the endpoint only proposes a number and takes none.
        var last = await Erp<int>("SELECT LastNumber FROM AcDocumentAs WHERE AcDocumentAsID = 'QT-HQ'");
        // The date's year and month are what the credit-note number must carry.
        var date = new DateTime(2026, 12, 13);

        var quotation = await Web("web/General/GetDocumentRunningNumber", new { userID = "ADMIN", companyID = "HQ", documentType = "AcCusQuotation", documentDate = date });
        var creditNote = await Web("web/General/GetDocumentRunningNumber", new { userID = "ADMIN", companyID = "HQ", documentType = "AcCusCreditNote", documentDate = date });

        // The proposal is the counter plus one, padded to six digits: a counter of 41 gives
        // QT000042.
        Assert.Equal("QT" + (last + 1).ToString("D6"), quotation.GetProperty("documentNumber").GetString());
        Assert.Equal("QT-HQ", quotation.GetProperty("documetAsID").GetString());
        // The credit-note series puts yyMM of the given document date after CN.
        Assert.StartsWith("CN2612", creditNote.GetProperty("documentNumber").GetString());
    }

    [Fact]
    public async Task stock_browse_lists_stocks_with_their_UOMs()
    {
        // Two different stock listings: the general one filtered by location, and the stock
        // module's own listing.
        var general = await Web("web/General/GetStocks", new { itemFilter = new { locationID = "HQ-01", pageSort = new { pageNo = 1, pageSize = 10 } } });
        var stock = await Web("web/Stock/GetStocks", new { isDetail = false, stockFilter = new { pageSort = new { pageNo = 1, pageSize = 10 } } });

        Assert.Contains("ITEM002", Ids(general.GetProperty("stockList"), "stockID"));
        // ITEM001 must be offered with its CTN unit of measure as well.
        Assert.Contains(general.GetProperty("stockUOMList").EnumerateArray(),
            u => u.GetProperty("stockID").GetString() == "ITEM001" && u.GetProperty("stockUOMID").GetString() == "CTN");
        Assert.True(stock.GetProperty("stockListingHeaders").GetArrayLength() >= 2);
    }

    [Fact]
    public async Task a_stock_category_by_ID()
    {
        // This endpoint takes the configuration under another field name and in the fixture's own
        // casing, so it bypasses Send.
        var category = await ErpFixture.Payload(await _erp.Post("/api/v1.0/AcStockCategory/GetById",
            new { acGalsaroConfigurationID = _erp.ConfigurationId, acStockCategoryID = "CAT2" }));

        Assert.Equal("Biscuits", category.GetProperty("data").GetProperty("acStockCategoryDesc").GetString());
    }

    [Fact]
    public async Task a_customer_created_through_the_API_is_listed_got_back_and_updated()
    {
        // W plus eight upper-cased hex digits gives each run a customer ID of its own.
        var id = "W" + Guid.NewGuid().ToString("N")[..8].ToUpperInvariant();
        // Every call uses the same ID. Ship-to addresses are numbered from 1 in the order given,
        // and update sends the full list it should end with.
        object Customer(string name, params string[] shipTo) => new
        {
            customerID = id, customerName = name, termInfoToSave = new { id = "30 DAYS" }, currencyInfoToSave = new { currencyID = "MYR" },
            areaID = "KL", acSalesmanID = "S001", cusGroupID = "RETAIL", cusUDGroupID = "VIP", memberEthnicID = "NA", memberIncomeID = "NA",
            memberOccupationID = "NA", address1 = "1 Jalan Baru", priceCode = "PRICE1", creditLimit = 1000,
            shippingAddresses = shipTo.Select((a, i) => new { itemDisplaySeq = i + 1, shipToAddress1 = a }),
        };

        // The area is read back straight from the table right after the create, before the update
        // runs.
        var created = await Web("web/Customer/CreateCustomer", new { customerInfo = Customer("Kedai Baru", "Gudang") });
        var createdArea = await Erp<string>("SELECT AcAreaID FROM AcCustomer WHERE AcCustomerID = @id", new { id });
        // A second create with the same ID must be refused with 400.
        var again = await Send("web/Customer/CreateCustomer", new { customerInfo = Customer("Kedai Baru", "Gudang") });
        var listed = await Web("web/Customer/GetCustomers", new { customerFilter = new { pageSort = new { pageNo = 1, pageSize = 100 } } });
        // The update renames the customer and replaces the single ship-to address with two.
        await Web("web/Customer/UpdateCustomer", new { customerInfo = Customer("Kedai Baru Sdn Bhd", "Gudang 1", "Gudang 2") });
        // EditBy is not in the body, yet it must be filled after the update.
        var editedBy = await Erp<string>("SELECT EditBy FROM AcCustomer WHERE AcCustomerID = @id", new { id });
        var got = (await Web("web/Customer/GetCustomer", new { customerID = id })).GetProperty("customerInfo");
        var shipTo = await Web("web/Customer/GetShippingAddresses", new { customerID = id });
        // The appended X makes an ID that was never created, which the endpoint answers with 400.
        var unknown = await Send("web/Customer/GetCustomer", new { customerID = id + "X" });

        Assert.Equal(id, created.GetProperty("apiResult").GetProperty("id").GetString());
        Assert.Equal("KL", createdArea);
        Assert.False(string.IsNullOrEmpty(editedBy));
        Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
        Assert.Equal(HttpStatusCode.BadRequest, unknown.StatusCode);
        Assert.Contains(id, Ids(listed.GetProperty("customerList"), "acCustomerID"));
        Assert.Equal("Kedai Baru Sdn Bhd", got.GetProperty("customerName").GetString());
        // The addresses come back as the update's two, in display order.
        Assert.Equal(new[] { "Gudang 1", "Gudang 2" }, Ids(shipTo.GetProperty("shippingAddresses"), "shipToAddress1"));
        Assert.Contains("VIP", Ids((await Web("web/Customer/GetCusUDGroups")).GetProperty("cusUDGroupList")));
        Assert.Contains("TRADE", Ids((await Web("web/Customer/GetCusGroups")).GetProperty("cusGroupList")));
        // Both group lists must hold exactly two rows each.
        Assert.Equal(2, (await Web("web/Customer/GetWhatsappGroups")).GetProperty("whatsappGroupList").GetArrayLength());
        Assert.Equal(2, (await Web("web/Customer/GetEmailGroups")).GetProperty("emailGroupList").GetArrayLength());
    }

    [Fact]
    public async Task a_customers_documents_balance_and_documents_past_the_credit_term()
    {
        var detail = await Web("web/Customer/GetCustomerDetail", new { customerID = "C0001", docDateFrom = "2026-01-01", docDateTo = "2026-12-31" });
        // The balance is asked for one named invoice of C0002.
        var balance = await Web("web/Customer/GetLocalBalance", new { customerID = "C0002", documentType = "Customer Invoice", documentNo = "IV-0002" });
        // Counts C0002's documents past their credit term, first with nothing excluded.
        var overdue = await Web("web/Customer/GetCreditTermCount", new { customerID = "C0002", isExcludeDocumentNo = false });
        var excluding = await Web("web/Customer/GetCreditTermCount",
            new { customerID = "C0002", isExcludeDocumentNo = true, excludeDocumentType = "Customer Invoice", excludeDocumentNo = "IV-0002" });

        Assert.Contains("QT-0001", Ids(detail.GetProperty("customerDocInfo"), "invoiceNo"));
        Assert.Contains("IV-0001", Ids(detail.GetProperty("customerDocInfo"), "invoiceNo"));
        Assert.Equal(330m, balance.GetProperty("balanceAmount").GetDecimal());
        // Leaving out IV-0002 lowers the count by exactly one, so IV-0002 is itself past its term.
        Assert.Equal(overdue.GetProperty("transactionCount").GetDecimal() - 1, excluding.GetProperty("transactionCount").GetDecimal());
    }

    [Fact]
    public async Task the_import_picker_lists_open_documents_and_their_outstanding_lines()
    {
        // Accessible locations go as a quoted, comma-separated list, the same form
        // GetLocationAccessibleFilter returns.
        Task<JsonElement> Pick(string objectType, string customer) => Web("web/Customer/GetCustomerMatchingDocumentItems", new
        {
            importDocumentFilter = new { objectType, customerID = customer, companyID = "HQ", currencyID = "MYR", isFilterCurrency = "Y", accessibleLocations = "'HQ-01','HQ-02'" }
        });

        var quotations = await Pick("AcCusQuotation", "C0001");
        var orders = await Pick("AcCusSalesOrder", "C0002");
        var invoices = await Pick("AcCusInvoice", "C0001");

        // The open quotation is listed under its header ID, and its lines are listed separately
        // under documentItems.
        Assert.Contains("QT-0001", Ids(quotations.GetProperty("fullDocuments"), "acCusQuotationMID"));
        var line = quotations.GetProperty("documentItems").EnumerateArray().Single(l => l.GetProperty("acCusQuotationDID").GetString() == "QT-0001-1");
        Assert.Equal(2m, line.GetProperty("itemBalanceQuantity").GetDecimal()); // 5 quoted, 3 on SO-0001
        Assert.Contains("SO-0002", Ids(orders.GetProperty("fullDocuments"), "acCusSalesOrderMID"));
        Assert.Equal(58m, invoices.GetProperty("documentItems").EnumerateArray()
            .Single(l => l.GetProperty("acCusInvoiceDID").GetString() == "IV-0001-1").GetProperty("itemBalanceQuantity").GetDecimal()); // 60 less 2 credited
    }

    [Fact]
    public async Task tax_look_ups_and_defaults()
    {
        // SR is the tax the document bodies use; here it must read as 10 percent.
        var tax = await Web("web/Tax/GetTaxInfoByTaxID", new { taxID = "SR" });
        // An unknown tax code gives a null taxInfo in a normal payload rather than an error
        // status.
        var unknown = await Web("web/Tax/GetTaxInfoByTaxID", new { taxID = "XX" });
        var effective = await Web("web/Tax/GetEffectiveTaxInfoByTaxID", new { taxID = "SV", documentDate = "2026-12-13" });
        var account = await Web("web/Tax/GetTaxAccountInfoByTaxIDCompany", new { taxID = "TX", companyID = "HQ" });
        var refreshed = await Web("web/Tax/GetRefreshedDefaultTaxInfo", new { taxID = "SR" });
        // An empty detail object is enough for the endpoint to answer with a detail object.
        var toSet = await Web("web/Tax/GetTaxInfoToSet", new { companyID = "HQ", taxSelectionMethod = 2, detail = new { } });
        var codes = await Web("web/Tax/GetTaxCodesBySelectionMethod", new { isEnableGST = "Y", isEnableSVT = "Y", isEnableSLT = "Y" });

        Assert.Equal(10, tax.GetProperty("taxInfo").GetProperty("taxPercent").GetDecimal());
        Assert.Equal(JsonValueKind.Null, unknown.GetProperty("taxInfo").ValueKind);
        Assert.Equal("SV", effective.GetProperty("effectiveTaxInfo").GetProperty("acTaxID").GetString());
        Assert.Equal("700-200", account.GetProperty("companyTaxInfo").GetProperty("accountNo").GetString());
        Assert.Equal(JsonValueKind.Object, refreshed.GetProperty("taxInfo").ValueKind);
        Assert.Equal(JsonValueKind.Object, toSet.GetProperty("detailResult").ValueKind);
        Assert.True(codes.GetProperty("taxCodeList").GetArrayLength() >= 2);
    }

    [Fact]
    public async Task a_users_accessible_locations_and_whether_location_control_applies()
    {
        var clerk = await Web("web/User/GetLocationAccessibleFilter", new { userID = "USER01", companyID = "HQ" });
        var admin = await Web("web/User/GetLocationAccessibleFilter", new { userID = "ADMIN", companyID = "HQ" });
        var clerkControl = await Web("web/User/GetIsEnabledLocationControl", new { userID = "USER01", companyID = "HQ", objectID = "AcCusQuotation" });
        var adminControl = await Web("web/User/GetIsEnabledLocationControl", new { userID = "ADMIN", companyID = "HQ", objectID = "AcCusQuotation" });

        // USER01 reaches only HQ-02, while ADMIN gets both locations in the same quoted form.
        Assert.Equal("'HQ-02'", clerk.GetProperty("filter").GetString());
        Assert.Equal("'HQ-01','HQ-02'", admin.GetProperty("filter").GetString());
        Assert.True(clerkControl.GetProperty("locationControlEnabled").GetBoolean());
        Assert.False(adminControl.GetProperty("locationControlEnabled").GetBoolean()); // ADMIN may reach every location
    }

    [Fact]
    public async Task a_users_form_setting_is_kept_and_read_back()
    {
        // A random object ID means each run writes a setting that did not exist before.
        var objectID = "Form" + Guid.NewGuid().ToString("N")[..6];
        var setting = "{\"columns\":[\"AcCustomerID\",\"DocumentDate\"]}";

        // The setting is sent as a JSON string and must come back character for character.
        await Web("web/User/UpdateUserFormSetting", new { userID = "ADMIN", objectID, pageType = "List", formSetting = setting });
        var read = await Web("web/User/GetUserFormSetting", new { userID = "ADMIN", objectID, pageType = "List" });

        Assert.Equal(setting, read.GetProperty("formSetting").GetString());
    }

    [Fact]
    public async Task a_B2B_purchase_order_request_is_built_from_vendor_department_and_items_and_held_in_the_ERP()
    {
        // The branch list takes only the tenant, so it is posted directly instead of through Send.
        var branches = await ErpFixture.Payload(await _erp.Post("/api/v1.0/B2B/GetBranchList", new { erpTenantID = Tenant }));
        var user = await Web("B2B/GetGalsaRoB2BUser");
        var vendors = await Web("B2B/GetVendorListByBranch");
        var departments = await Web("B2B/GetDepartmentListByVendor", new { vendorCode = "V001" });
        // One level-2 department, D1-01 under D1, used for both the item list and the approval
        // groups.
        var beverages = new[] { new { departmentId = "D1-01", departmentParentId = "D1", nodeLevel = 2 } };
        var items = await Web("B2B/GetItemListByVendorByDepartment", new { vendorCode = "V001", departmentList = beverages });
        var groups = await Web("B2B/GetUserGroupListForPOApproval", new { departmentList = beverages });
        var forRequest = await Web("B2B/GetDepartmentForPORequest", new { vendorCode = "V001", departmentListString = "D1" });
        var creation = await Web("B2B/GetItemsForPORequestCreation", new { vendorCode = "V001", departmentList = new[] { "D1-01" } });
        // The level-1 department D1 is passed where the call above used its child.
        var byRoot = await Web("B2B/GetItemsForPORequestCreation", new { vendorCode = "V001", departmentList = new[] { "D1" } });
        // The department tree returned above is passed back as-is, as a JsonElement, in place of
        // the hand-built list.
        var itemsByTree = await Web("B2B/GetItemListByVendorByDepartment", new { vendorCode = "V001", departmentList = departments.GetProperty("departmentList") });

        var id = "POR-" + Guid.NewGuid().ToString("N")[..8];
        // Builds a request for the given master ID. The three lines total 10 × 0.8 = 8, 5 × 3.2 =
        // 16 and 3 × 8.7272… ≈ 26.18, so 50.18; the GST-inclusive line counts at its net price.
        object Request(string mid) => new
        {
            poRequestMaster = new { acApprovalSupPurchaseOrderMID = mid, acSupplierID = "V001", acCompanyID = "HQ", acLocationID = "HQ-01", acCurrencyID = "MYR", currencyRate = 1, createBy = "B2BUser", isEnableGST = "Y" },
            poRequestDetailList = new object[] { new { acStockID = "ITEM001", acStockUOMID = "UNIT", requestItemQuantity = 10, requestItemUnitPrice = 0.8 },
                                          new { acStockID = "ITEM002", acStockUOMID = "UNIT", requestItemQuantity = 5, requestItemUnitPrice = 3.2 },
                                          // 9.60 with 10% GST in it: a net price of 8.7272... to the full digits of a decimal
                                          new { acStockID = "ITEM001", acStockUOMID = "CTN", requestItemQuantity = 3, requestItemUnitPrice = 9.6, itemIsGSTInclusive = "Y", itemGSTPercent = 10 } },
        };
        // The master ID is unique per run, so the rows counted below belong to this request only.
        var created = await Web("B2B/CreatePORequest", Request(id));
        // The same lines with an empty master ID must be refused.
        var noId = await Send("B2B/CreatePORequest", Request(""));

        // The only branch is the fixture's own configuration, in upper case.
        Assert.Equal(new[] { Config }, Ids(branches.GetProperty("branchList")));
        Assert.Equal("B2BUser", user.GetProperty("userId").GetString());
        Assert.Equal(new[] { "V001", "V002" }, Ids(vendors.GetProperty("vendorList")));
        Assert.Equal("D1-01", departments.GetProperty("departmentList")[0].GetProperty("childDepartments")[0].GetProperty("departmentId").GetString());
        Assert.True(items.GetProperty("stockList").GetArrayLength() >= 2);
        Assert.Equal(new[] { "APG1" }, Ids(groups.GetProperty("userGroupList")));
        Assert.Equal(new[] { "D1" }, Ids(forRequest.GetProperty("departmentList"), "departmentId"));
        Assert.Equal(new[] { "ITEM001", "ITEM002" }, Ids(creation.GetProperty("poRequestDetailList"), "stockID"));
        // a level-1 department is answered, not refused
        Assert.Equal(JsonValueKind.Array, byRoot.GetProperty("poRequestDetailList").ValueKind);
        Assert.True(itemsByTree.GetProperty("stockList").GetArrayLength() >= 2);
        // The total the API reports and the one stored must both be 50.18.
        Assert.Equal(50.18m, created.GetProperty("documentFinalAmount").GetDecimal());
        Assert.Equal(50.18m, await Erp<decimal>("SELECT DocumentFinalAmount FROM AcApprovalSupPurchaseOrderM WHERE AcApprovalSupPurchaseOrderMID = @id", new { id }));
        Assert.Equal(3, await Erp<int>("SELECT COUNT(*) FROM AcApprovalSupPurchaseOrderD WHERE AcApprovalSupPurchaseOrderMID = @id", new { id }));
        // each line has its own ID
        Assert.Equal(3, await Erp<int>("SELECT COUNT(DISTINCT AcApprovalSupPurchaseOrderDID) FROM AcApprovalSupPurchaseOrderD WHERE AcApprovalSupPurchaseOrderMID = @id AND AcApprovalSupPurchaseOrderDID <> ''", new { id }));
        // The net price of 9.6 including 10 percent GST, 9.6 / 1.1 = 8.72727…, is stored rounded
        // to four places.
        Assert.Equal(8.7273m, await Erp<decimal>("SELECT RequestItemUnitPrice FROM AcApprovalSupPurchaseOrderD WHERE AcApprovalSupPurchaseOrderMID = @id AND AcStockUOMID = 'CTN'", new { id }));
        Assert.Equal(HttpStatusCode.BadRequest, noId.StatusCode);
    }

    [Fact]
    public async Task The_dashboard_figures_are_the_sums_of_the_ERP_documents()
    {
        // an invoice of today, which a range ending today takes in
        var number = (await Web("web/General/GetDocumentRunningNumber", new { userID = "ADMIN", companyID = ErpFixture.ErpCompany, documentType = WebDocumentTests.Invoice.Erp, documentDate = DateTime.Today }))
            .GetProperty("documentNumber").GetString()!;
        // Reuses WebDocumentTests' body builder: a one-line invoice of 1 × 10.5 for C0001, dated
        // today.
        await ErpFixture.Payload(await _erp.Post("/api/v1.0/web/customer/Invoice/CreateInvoice", new WebDocumentTests(_erp).Body(WebDocumentTests.Invoice, number, "C0001", 1)));
        // The range runs from the first of January of this year to today, as yyyy-MM-dd strings.
        string from = new DateTime(DateTime.Now.Year, 1, 1).ToString("yyyy-MM-dd"), to = DateTime.Now.ToString("yyyy-MM-dd");
        var range = new { from, to };
        // The expected figures are summed straight from the ERP tables over the same range the
        // dashboard is given.
        var sales = await Erp<decimal>("SELECT ISNULL(SUM(DocumentFinalAmount), 0) FROM AcCusInvoiceM WHERE DocumentDate BETWEEN @from AND @to", range);
        var returns = await Erp<decimal>("SELECT ISNULL(SUM(DocumentFinalAmount), 0) FROM AcCusCreditNoteM WHERE DocumentDate BETWEEN @from AND @to", range);
        var orders = await Erp<int>("SELECT COUNT(1) FROM AcCusSalesOrderM WHERE DocumentDate BETWEEN @from AND @to", range);
        var quotations = await Erp<int>("SELECT COUNT(1) FROM AcCusQuotationM WHERE DocumentDate BETWEEN @from AND @to", range);

        // The dashboard lists one entry per period, and the checks add a field over all entries.
        var dashboard = (await Web("web/Dashboard/GetDashboard", new { overviewTypeId = "Yearly Sales", dateFrom = from, dateTo = to, dateFilter = "YTD" }))
            .GetProperty("dashboardList").EnumerateArray().ToList();
        // The aging summary is asked for all customers.
        var aging = (await Web("web/Dashboard/GetAgingSummary", new { customerFilter = new { name = "All" } })).GetProperty("dashboardList");

        // Sums one decimal field over every dashboard entry.
        decimal Sum(string field) => dashboard.Sum(d => d.GetProperty(field).GetDecimal());
        Assert.Equal(sales, Sum("totalSales"));
        Assert.Equal(returns, Sum("totalReturn"));
        Assert.Equal(orders, Sum("totalOrder"));
        Assert.Equal(quotations, Sum("totalQuotation"));
        Assert.Equal(Sum("salesBeforeGST"), Sum("totalRevenue")); // the months add up to the period's revenue
        // The aging balance of IV-0002 must equal the 330 that GetLocalBalance reports for it.
        Assert.Contains(aging.EnumerateArray(), a => a.GetProperty("documentNumber").GetString() == "IV-0002" && a.GetProperty("balanceAmount").GetDecimal() == 330m);
        // The credit note must appear once and not be repeated.
        Assert.Single(aging.EnumerateArray(), a => a.GetProperty("documentNumber").GetString() == "CN-0001");
    }

    [Fact]
    public async Task Customer_statements_list_the_customers_with_their_terms()
    {
        // The filter names C0001 with a whole-year range.
        var statements = await Web("web/Customer/GetCustomerStatements", new { customerID = "C0001", dateFrom = "2026-01-01", dateTo = "2026-12-31" });

        var customer = statements.GetProperty("customerList").EnumerateArray().Single(c => c.GetProperty("customerID").GetString() == "C0001");
        Assert.Equal("30 DAYS", customer.GetProperty("termID").GetString());
        // C0002 is listed as well, though the filter names only C0001.
        Assert.Contains("C0002", Ids(statements.GetProperty("customerList"), "customerID"));
    }
}
