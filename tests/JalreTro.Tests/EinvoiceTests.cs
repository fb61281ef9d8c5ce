/*
 * Drives the SEP setup and e-invoice routes through ErpFixture's Post and Payload, then checks the
 * results by querying the ERP database directly with ErpScalar. Register gives each registration a
 * random TIN and a fresh subdomain. LoggedInClient chains the client-info and login calls, and the
 * client manager it returns is what the taxpayer and submission tests send. Several tests change
 * shared ERP rows: store ST01 and documents IV-0101 and CN-0101. The taxpayer-system test puts its
 * store row back in a finally block.
 */
using System.Net;
using System.Net.Http.Json;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.Data.SqlClient;

namespace JalreTro.Tests;

// E-invoice and SEP (registration, recovery, client login, taxpayer look-ups, e-invoice data and submission) through the API, against the HTTPS
// stand-in (stubs/Https: SepApi, CertPortal, EInvoicePlatform) running on 443 and the ERP stand-in.
public class EinvoiceTests(ErpFixture erp) : IClassFixture<ErpFixture>
{
    private async Task<T?> ErpScalar<T>(string sql, object? args = null)
    {
        await using var con = new SqlConnection(erp.ErpConnectionString);
        await con.OpenAsync();
        await using var cmd = new SqlCommand(sql, con);
        foreach (var p in (args ?? new { }).GetType().GetProperties()) cmd.Parameters.AddWithValue("@" + p.Name, p.GetValue(args) ?? DBNull.Value);
        var value = await cmd.ExecuteScalarAsync();
        // A direct unboxing cast, so T must match the column's CLR type exactly, for example int
        // for COUNT(*).
        return value is null or DBNull ? default : (T)value;
    }

    /// <summary>
    /// Posts a SEP registration for the given TIN and ERP tenant id, with a fresh subdomain each
    /// time and fixed company, user and SEP-user details. The raw response is returned so that
    /// callers can check a refusal's status and body.
    /// </summary>
    private Task<HttpResponseMessage> PostRegistration(string tin, string erpTenantId) => erp.Post("/api/v1.0/SEPSetup/SEPRegistration", new
    {
        subdomainName = "sep" + Guid.NewGuid().ToString("N")[..8], tin, brn = "201901000001", address = "1 Jalan Demo",
        email = "office@demo.example", contact = "60312345678", eInvoiceCutOffDay = 7, sepApiVersion = "v1",
        userInfo = new { username = "admin", userEmail = "admin@jalretro.local" },
        erpInfo = new { erpTenantID = erpTenantId },
        sepUser = new { username = "sepadmin", password = "Sep@12345" }
    });

    private async Task<(string Tin, JsonElement Registered)> Register()
    {
        // The digits are drawn from 10_000_000_000 up to but not including 99_999_999_999, so each
        // TIN is C followed by 11 digits and usually differs from run to run.
        string tin = "C" + Random.Shared.NextInt64(10_000_000_000, 99_999_999_999);
        // The returned element carries the id and sepqrPrivateKey that the tests below read.
        return (tin, await ErpFixture.Payload(await PostRegistration(tin, erp.TenantId)));
    }

    [Fact]
    public async Task registers_the_tenant_with_SEP_and_recovers_it_by_TIN()
    {
        var (tin, registered) = await Register();
        string sepTenantId = registered.GetProperty("id").GetString()!;
        // The SEP tenant id stored in the configuration row is expected in upper case, and the
        // configuration id is matched in upper case as well.
        Assert.Equal(sepTenantId.ToUpper(), await ErpScalar<string>(
            "SELECT AcSmartSEPTenantID FROM AcTellaNexGalsaRoConfig WHERE AcTellaNexGalsaRoConfigID = @Id", new { Id = erp.ConfigurationId.ToUpper() }));

        // Step 1 looks the registration up by TIN and must return both the ERP tenant id and the
        // SEP tenant id.
        var recovered = await ErpFixture.Payload(await erp.Post("/api/v1.0/SEPSetup/SEPRecovery", new { tin, sepApiVersion = "v1", step = 1 }));
        Assert.Equal(erp.TenantId, recovered.GetProperty("erpTenantID").GetString());
        Assert.Equal(sepTenantId, recovered.GetProperty("sepTenantID").GetString());

        // Step 2 finds the registration in the ERP database, and refuses to recreate a configuration this program still has.
        var again = await erp.Post("/api/v1.0/SEPSetup/SEPRecovery", new
        {
            tin, sepApiVersion = "v1", step = 2,
            galsaroConfigs = new[] { new { id = erp.ConfigurationId, galsaroConStr = Convert.ToBase64String(Encoding.UTF8.GetBytes(erp.ErpConnectionString)), databaseName = ErpFixture.ErpDatabase, isEncoded = true } },
            sepRecoveryData = new { erpTenantID = erp.TenantId, sepTenantID = sepTenantId.ToUpper(), enabled = true }
        });
        Assert.Equal(HttpStatusCode.BadRequest, again.StatusCode);
        // The refusal body must name the configuration id, compared without regard to case.
        Assert.Contains(erp.ConfigurationId, await again.Content.ReadAsStringAsync(), StringComparison.OrdinalIgnoreCase);

        // A TIN that was never registered must not be recovered; only a non-success status is
        // required.
        var unknown = await erp.Post("/api/v1.0/SEPSetup/SEPRecovery", new { tin = "C00000000000", sepApiVersion = "v1", step = 1 });
        Assert.False(unknown.IsSuccessStatusCode);

        // Another tenant's registration with that TIN gets the SEP API's reason.
        var taken = await PostRegistration(tin, Guid.NewGuid().ToString());
        Assert.Equal(HttpStatusCode.UnprocessableEntity, taken.StatusCode);
        Assert.Contains($"TIN {tin} is already registered to another tenant.", await taken.Content.ReadAsStringAsync());

        // Deleting the tenant on the SEP side frees it to register again.
        await ErpFixture.Payload(await erp.Post("/api/v1.0/SEPSetup/SyncSEPDeleteTenant", new { erpTenantID = erp.TenantId.ToUpper() }));
    }

    [Fact]
    public async Task configures_the_tenants_locations_for_the_SEP_portal()
    {
        // Only the registration's id and QR private key are needed here; the TIN is discarded.
        var (_, registered) = await Register();
        var all = await ErpFixture.Payload(await erp.Post("/api/v1.0/SEPSetup/GetAllLocation", new { tenantID = erp.TenantId }));
        // Parsed into a mutable JsonNode tree so that the isChecked flags can be set on the same
        // objects that are posted back as companiesLocationList.
        var list = JsonNode.Parse(all.GetProperty("companiesLocationList").GetRawText())!.AsArray();
        // Flattens the nesting (company groups, then companies, then locations) into one list.
        var locations = list.SelectMany(g => g!["companyLocation"]!.AsArray()).SelectMany(c => c!["locations"]!.AsArray()).ToList();
        Assert.Contains(locations, l => (string?)l!["acLocationID"] == "HQ-01");
        // Sets isChecked on every location, true only for HQ-01, so every other location is sent
        // unchecked rather than left as it was.
        foreach (var l in locations) l!["isChecked"] = (string?)l["acLocationID"] == "HQ-01";

        await ErpFixture.Payload(await erp.Post("/api/v1.0/SEPSetup/UpdateLocationConfiguration", new
        {
            tenantID = erp.TenantId, sepTenantID = registered.GetProperty("id").GetString(),
            sepqrPrivateKey = registered.GetProperty("sepqrPrivateKey").GetString(), companiesLocationList = list
        }));
        // The location rows must then show the self-service portal flag as Y for HQ-01 and N for
        // HQ-02, and HQ-01 must get an https URL.
        Assert.Equal("Y", await ErpScalar<string>("SELECT EInvoiceIsEnableSelfServicePortal FROM AcLocation WHERE AcLocationID = 'HQ-01'"));
        Assert.Equal("N", await ErpScalar<string>("SELECT EInvoiceIsEnableSelfServicePortal FROM AcLocation WHERE AcLocationID = 'HQ-02'"));
        Assert.StartsWith("https://", await ErpScalar<string>("SELECT EInvoiceSelfServicePortalUrl FROM AcLocation WHERE AcLocationID = 'HQ-01'"));
    }

    /// <summary>
    /// Common request body naming the ERP tenant, configuration, company and the ADMIN user. client
    /// is null for the info call and carries the previous clientManager for the login call.
    /// </summary>
    private object Erp(object? client = null) =>
        new { erpTenantID = erp.TenantId, galsaroConfigurationsID = erp.ConfigurationId, companyID = ErpFixture.ErpCompany, userID = "ADMIN", client };

    // The client-info test's two calls: the client info (downloading a new intermediary soft certificate when the stored one has
    // expired), then the login on behalf of the company's TIN; gives the logged-in client manager.
    private async Task<JsonNode> LoggedInClient()
    {
        var info = await ErpFixture.Payload(await erp.Post("/api/v1.0/web/EInvoice/GetSmartEInvoiceRestApiClientInfo", Erp()));
        // The login is given the clientManager node from the info reply, so it uses the client
        // details that the info call produced.
        var login = await ErpFixture.Payload(await erp.Post("/api/v1.0/web/EInvoice/GetLoginInfo",
            Erp(JsonNode.Parse(info.GetProperty("clientManager").GetRawText()))));
        // The returned clientManager holds isLoginSuccess, accessToken and apiBaseUrl, which the
        // tests read.
        return JsonNode.Parse(login.GetProperty("clientManager").GetRawText())!;
    }

    [Fact]
    public async Task gets_the_client_info_with_a_new_soft_certificate_and_stores_the_login_token()
    {
        var client = await LoggedInClient();
        // After login, store ST01 must hold the client id, a certificate expiry later than now,
        // two active client-secret rows, the same access token as the client manager, and the
        // company TIN as the on-behalf-of value.
        Assert.True((bool)client["isLoginSuccess"]!);
        Assert.Equal("int-client-01", await ErpScalar<string>("SELECT ClientID FROM AcEInvoiceStore WHERE AcEInvoiceStoreID = 'ST01'"));
        Assert.True(await ErpScalar<DateTime>("SELECT IntermediarySoftCertExpirationDate FROM AcEInvoiceStore WHERE AcEInvoiceStoreID = 'ST01'") > DateTime.Now);
        Assert.Equal(2, await ErpScalar<int>("SELECT COUNT(*) FROM AcEInvoiceClientSecretGroup WHERE AcEInvoiceStoreID = 'ST01' AND IsActive = 'Y'"));
        Assert.Equal((string?)client["accessToken"], await ErpScalar<string>("SELECT AccessToken FROM AcEInvoiceStore WHERE AcEInvoiceStoreID = 'ST01'"));
        Assert.Equal("C20000000001", await ErpScalar<string>("SELECT AccessTokenOnBehalfOf FROM AcEInvoiceStore WHERE AcEInvoiceStoreID = 'ST01'"));
    }

    [Fact]
    public async Task a_taxpayer_system_logs_in_with_its_own_client()
    {
        const string store = "UPDATE AcEInvoiceStore SET ClientLoginOption = @Option, ClientID = @Client, ClientSecret = @Secret, AccessToken = '' WHERE AcEInvoiceStoreID = 'ST01'";
        // The intermediary client id and secret are saved first, so the finally block can put them
        // back.
        var intermediary = (await ErpScalar<string>("SELECT ClientID FROM AcEInvoiceStore WHERE AcEInvoiceStoreID = 'ST01'"), await ErpScalar<string>("SELECT ClientSecret FROM AcEInvoiceStore WHERE AcEInvoiceStoreID = 'ST01'"));
        // Switches ST01 to the TPS login option with its own client id and secret and a cleared
        // token. ErpScalar runs the UPDATE, and its result is ignored.
        await ErpScalar<int>(store, new { Option = "TPS", Client = "demo-client", Secret = "YPra0FyLDYMekkl60Ow0mvMwqGixh4i7" });
        try
        {
            var client = await LoggedInClient();
            Assert.True((bool)client["isLoginSuccess"]!);
            Assert.Equal((string?)client["accessToken"], await ErpScalar<string>("SELECT AccessToken FROM AcEInvoiceStore WHERE AcEInvoiceStoreID = 'ST01'"));
        }
        finally
        {
            // Restores option IS and the saved values even when an assert fails, so the other
            // tests find the intermediary setup in place.
            await ErpScalar<int>(store, new { Option = "IS", Client = intermediary.Item1, Secret = intermediary.Item2 });
        }
    }

    [Fact]
    public async Task validates_and_searches_taxpayers_and_reads_a_state()
    {
        var client = await LoggedInClient();
        async Task<JsonElement> Ask(string action, object body) => await ErpFixture.Payload(await erp.Post("/api/v1.0/web/EInvoice/" + action, body));

        // Each validation passes the logged-in client manager. Both a BRN and an NRIC registration
        // type must validate with 200.
        Assert.Equal(200, (await Ask("ValidateTaxpayerTin", new { client, tin = "C10000000002", regType = "BRN", regNo = "201801000002" })).GetProperty("statusCode").GetInt32());
        Assert.Equal(200, (await Ask("ValidateTaxpayerTin", new { client, tin = "IG20000000003", regType = "NRIC", regNo = "800101105555" })).GetProperty("statusCode").GetInt32());
        var unknown = await Ask("ValidateTaxpayerTin", new { client, tin = "C99999999999", regType = "BRN", regNo = "201801000002" });
        // An unknown TIN gives 404, and the body carries the reason.
        Assert.Equal(404, unknown.GetProperty("statusCode").GetInt32());
        Assert.Contains("not a registered taxpayer", unknown.GetProperty("body").GetString());

        Assert.Equal("C10000000002", (await Ask("SearchTaxpayerTIN", new { client, regType = "BRN", regNo = "201801000002" })).GetProperty("tin").GetString());
        // The QR text is sent base64-encoded, and the reply's info must name the matching TIN.
        var qr = await Ask("SearchTaxpayerQR", new { client, qrResult = Convert.ToBase64String(Encoding.UTF8.GetBytes("4f1c2a9e-0003-4c6b-9a51-demo00000003")) });
        Assert.Equal("IG20000000003", qr.GetProperty("info").GetProperty("tin").GetString());

        // The state lookup needs no client, only the tenant and configuration ids.
        var state = await Ask("GetStateDescription", new { erpTenantID = erp.TenantId, galsaroConfigurationsID = erp.ConfigurationId, stateID = "10" });
        Assert.Equal("Selangor", state.GetProperty("stateDesc").GetString());
    }

    [Fact]
    public async Task Einvoice_batch_data_of_documents_made_through_the_web_routes_has_their_buyer_totals_and_lines()
    {
        // Reuses WebDocumentTests' document kinds and its Body helper to create the documents
        // through the web routes.
        var web = new WebDocumentTests(erp);
        var numbers = new List<string>();
        foreach (var (kind, customer) in new[] { (WebDocumentTests.Invoice, "C0001"), (WebDocumentTests.Invoice, "C0002"), (WebDocumentTests.CreditNote, "C0001") })
        {
            // Each document takes the next running number for its document type on today's date.
            var next = await ErpFixture.Payload(await erp.Post("/api/v1.0/web/General/GetDocumentRunningNumber", new
            {
                erpTenantID = erp.TenantId, galsaroConfigurationsID = erp.ConfigurationId, userID = "ADMIN", companyID = ErpFixture.ErpCompany, documentType = kind.Erp, documentDate = DateTime.Today
            }));
            numbers.Add(next.GetProperty("documentNumber").GetString()!);
            // numbers[^1] is the number just fetched, so each document is created under the number
            // the ERP handed out.
            await ErpFixture.Payload(await erp.Post($"/api/v1.0/web/customer/{kind.Route}/Create{kind.Route}", web.Body(kind, numbers[^1], customer, 2)));
        }

        // The batch data comes back encrypted and is decrypted with EncryptionService using the
        // TripleDES_EldeNix method.
        var batch = await ErpFixture.Payload(await erp.Post("/api/v1.0/Einvoice/GetBatchEinvoiceData", new { acGalsaroConfigurationID = erp.ConfigurationId, documentNumbers = numbers }));
        var documents = JsonNode.Parse(JalreTro.Application.Common.Helpers.EncryptionService.DecryptData(batch.GetProperty("transactionData").GetString()!,
            JalreTro.Application.Common.Helpers.DataSecurityMethod.TripleDES_EldeNix))!.AsArray();
        // Documents must come back in the order requested, with the buyer name of each one's
        // customer.
        Assert.Equal(numbers, documents.Select(d => (string)d!["DocumentNumber"]!));
        Assert.Equal(["Kedai Runcit Maju", "Borong Sentosa Enterprise", "Kedai Runcit Maju"], documents.Select(d => (string)d!["EInvoiceRegName_Buyer"]!));
        // Every document must carry the same supplier TIN and a total payable of 51.
        Assert.All(documents, d => Assert.Equal(("C20000000001", 51m), ((string)d!["EInvoiceRegTIN_Supplier"]!, (decimal)d["EInvoiceTotalPayableAmount"]!)));
        // Quantities are sorted before comparing, so line order does not matter.
        Assert.All(documents, d => Assert.Equal([1m, 2m], d!["EInvoiceTransDList"]!.AsArray().Select(l => (decimal)l!["EInvoiceItemQuantity"]!).Order()));
    }

    [Fact]
    public async Task Einvoice_data_is_read_validated_submitted_and_its_status_brought_back()
    {
        var id = erp.ConfigurationId;
        async Task<JsonElement> Ask(string action, object body) => await ErpFixture.Payload(await erp.Post("/api/v1.0/Einvoice/" + action, body));
        // Both documents start posted and not yet submitted (the batch update skips a document already in the flow it is sent).
        await ErpScalar<int>("UPDATE AcEInvoiceTransactionM SET AcEInvoiceDocumentFlowID = 'Ready to Submit' WHERE DocumentNumber IN ('IV-0101', 'CN-0101')");
        var configs = await ErpFixture.Payload(await erp.Post("/api/v1.0/Einvoice/GetGalsaroConfigs", new { tenantID = erp.TenantId }));
        // The configuration id is compared without regard to case.
        Assert.Contains(configs.GetProperty("galsaroConfigsList").EnumerateArray(), c => c.GetProperty("configID").GetString()!.Equals(id, StringComparison.OrdinalIgnoreCase));
        var location = await Ask("GetLocationInfo", new { acGalsaroConfigurationID = id, locationID = "HQ-01" });
        // The location data is also encrypted and must contain the location id once decrypted.
        Assert.Contains("HQ-01", JalreTro.Application.Common.Helpers.EncryptionService.DecryptData(location.GetProperty("locationData").GetString()!,
            JalreTro.Application.Common.Helpers.DataSecurityMethod.TripleDES_EldeNix));
        string Json(JsonElement data) => data.GetProperty("transactionJsonString").GetString()!;

        var invoice = Json(await Ask("GetEinvoiceData", new { acGalsaroConfigurationID = id, documentNumber = "IV-0101" }));
        var creditNote = Json(await Ask("GetEinvoiceData", new { acGalsaroConfigurationID = id, documentNumber = "CN-0101" }));
        Assert.Contains("C10000000002", invoice);
        // IV-9999 does not exist and must be the only document reported as not found.
        var batch = await Ask("GetBatchEinvoiceData", new { acGalsaroConfigurationID = id, documentNumbers = new[] { "IV-0101", "CN-0101", "IV-9999" } });
        Assert.Equal(["IV-9999"], batch.GetProperty("notFoundDocuments").EnumerateArray().Select(x => x.GetString()));
        var validation = await Ask("GetEinvoiceValidation", new { acGalsaroConfigurationID = id, documentNumber = "IV-0101" });
        Assert.Equal("IV-0101", validation.GetProperty("documentNumber").GetString());

        // The submitting side sends both documents to the platform with the token the login stored, then hands each reply back.
        var client = await LoggedInClient();
        // The platform's base URL and bearer token come from the login's client manager, so the
        // submission goes straight to the platform rather than through this API.
        using var platform = new HttpClient { BaseAddress = new Uri((string)client["apiBaseUrl"]!) };
        platform.DefaultRequestHeaders.Authorization = new("Bearer", (string)client["accessToken"]!);
        // Each document is sent base64-encoded, together with a SHA-256 hash of its UTF-8 JSON in
        // upper-case hex and with its document number as codeNumber.
        var submit = new
        {
            documents = new[] { ("IV-0101", invoice), ("CN-0101", creditNote) }.Select(d => new
            {
                format = "JSON", document = Convert.ToBase64String(Encoding.UTF8.GetBytes(d.Item2)),
                documentHash = Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(d.Item2))), codeNumber = d.Item1
            })
        };
        var submitted = await platform.PostAsJsonAsync("/api/v1.0/documentsubmissions", submit);
        // The platform must answer 202 Accepted.
        Assert.Equal(HttpStatusCode.Accepted, submitted.StatusCode);
        var reply = JsonNode.Parse(await submitted.Content.ReadAsStringAsync())!;
        string submissionUid = (string)reply["submissionUid"]!;
        // Accepted documents are keyed by invoiceCodeNumber, which holds the document numbers sent
        // as codeNumber, so each uuid can be looked up by document number.
        var accepted = reply["acceptedDocuments"]!.AsArray().ToDictionary(a => (string)a!["invoiceCodeNumber"]!, a => a!);
        // The same request record, with the serialized submission as its body, is sent with both
        // single-document updates.
        var request = new { requestDate = DateTime.Now, requestBy = "ADMIN", requestBody = JsonSerializer.Serialize(submit) };

        // Only IV-0101's accepted entry is handed back. The ERP row must then hold that uuid as
        // the submission document UUID, with flow Accepted.
        await Ask("UpdateEinvoiceSubmissionData", new
        {
            acGalsaroConfigurationID = id, documentNumber = "IV-0101", documentType = "Customer Invoice", eInvoiceVersion = "1.0", requestObj = request,
            responseObj = new { responseDate = DateTime.Now, responseBy = "platform", responseBody = new { submissionUID = submissionUid, acceptedDocuments = new[] { accepted["IV-0101"] } } },
            submitDateTime = DateTime.Now
        });
        Assert.Equal(((string)accepted["IV-0101"]["uuid"]!, "Accepted"), (await ErpScalar<string>(
            "SELECT EInvoiceSubmissionDocumentUUID FROM AcEInvoiceTransactionM WHERE DocumentNumber = 'IV-0101'"), await ErpScalar<string>(
            "SELECT AcEInvoiceDocumentFlowID FROM AcEInvoiceTransactionM WHERE DocumentNumber = 'IV-0101'")));

        // The submission status is fetched from the platform and cut down to IV-0101's summary
        // while keeping overallStatus. DeepClone is needed because a JsonNode can belong to only
        // one parent, and the summary is moved into a new array.
        var status = JsonNode.Parse(await platform.GetStringAsync("/api/v1.0/documentsubmissions/" + submissionUid))!;
        var summaries = status["documentSummary"]!.AsArray().ToDictionary(d => (string)d!["internalId"]!, d => d!.DeepClone());
        status["documentSummary"] = new JsonArray(summaries["IV-0101"]);
        // buyerDetails carries the invoice JSON, encrypted with the same TripleDES method. After
        // this call the flow must read Validated - Success.
        await Ask("UpdateEinvoiceGetSubmissionData", new
        {
            acGalsaroConfigurationID = id, documentNumber = "IV-0101", documentType = "Customer Invoice", requestObj = request,
            buyerDetails = JalreTro.Application.Common.Helpers.EncryptionService.EncryptData(invoice, JalreTro.Application.Common.Helpers.DataSecurityMethod.TripleDES_EldeNix),
            responseObj = new { responseDate = DateTime.Now, responseBy = "platform", responseBody = status }
        });
        Assert.Equal("Validated - Success", await ErpScalar<string>("SELECT AcEInvoiceDocumentFlowID FROM AcEInvoiceTransactionM WHERE DocumentNumber = 'IV-0101'"));

        // The credit note's submission and status come back through the batch update.
        string cnUuid = (string)accepted["CN-0101"]["uuid"]!;
        await Ask("UpdateBatchEinvoiceSubmissionData", new
        {
            acGalsaroConfigurationID = id,
            eInvoiceTransactions = new[]
            {
                new
                {
                    acEInvoiceTransactionMID = "CN-0101", documentNumber = "CN-0101", documentType = "Customer Credit Note", eInvoiceVersion = "1.0",
                    acEInvoiceDocumentFlowID = "Validated - Success", acEInvoiceDocumentStatusID = (string?)summaries["CN-0101"]["status"],
                    acEInvoiceDocumentOverallStatusID = (string?)status["overallStatus"], eInvoiceSubmissionUUID = submissionUid,
                    eInvoiceSubmissionDocumentUUID = cnUuid, eInvoiceValidationUUID = cnUuid, eInvoiceSubmissionRequestDate = DateTime.Now,
                    eInvoiceGetSubmissionOutputDocumentUUID = cnUuid, eInvoiceGetSubmissionOutputDocumentStatus = (string?)summaries["CN-0101"]["status"]
                }
            }
        });
        Assert.Equal(("Validated - Success", cnUuid), (await ErpScalar<string>(
            "SELECT AcEInvoiceDocumentFlowID FROM AcEInvoiceTransactionM WHERE DocumentNumber = 'CN-0101'"), await ErpScalar<string>(
            "SELECT EInvoiceValidationUUID FROM AcEInvoiceTransactionM WHERE DocumentNumber = 'CN-0101'")));
    }
}
