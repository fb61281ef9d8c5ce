/*
 * Drives the web customer-document, report and report-mail endpoints and checks their effects by
 * querying the ERP database directly. DocumentRoundTrip runs one kind through a fixed sequence. It
 * reads the series' last number, creates and posts two documents, lists them and reads one back,
 * updates it, and finally sends a create spoilt by the test's delegate. Numbers are predicted from
 * the series counter before each create, so the checks depend on nothing else taking numbers from
 * these series meanwhile. Body, Line and Erp build the JSON bodies, and Scalar and LastNumber read
 * the database.
 */
using System.Net;
using System.Text;
using System.Text.Json;
using Microsoft.Data.SqlClient;

namespace JalreTro.Tests;

/// <summary>
/// The web front end's customer documents, reports and report e-mail through the API on the ERP
/// stand-in: numbers come from the ERP's running-number series, each create posts, and a create the code refuses
/// leaves nothing behind.
/// </summary>
public class WebDocumentTests(ErpFixture erp) : IClassFixture<ErpFixture>
{
    /// <summary>A document kind: its route, the JSON name of its header/lines, its ERP object, series, and how posting shows (outstanding, or statement and e-invoice flags).</summary>
    public record Kind(string Route, string Json, string Erp, string Series, string Prefix, string PostedSql, string Posted);

    /// <summary>
    /// A quotation counts as posted when its header's IsOutstanding reads back as Y.
    /// </summary>
    static readonly Kind Quotation = new("Quotation", "quotation", "AcCusQuotation", "QT-HQ", "QT", "SELECT IsOutstanding FROM AcCusQuotationM WHERE AcCusQuotationMID = @No", "Y");
    static readonly Kind SalesOrder = new("SalesOrder", "salesOrder", "AcCusSalesOrder", "SO-HQ", "SO", "SELECT IsOutstanding FROM AcCusSalesOrderM WHERE AcCusSalesOrderMID = @No", "Y");
    /// <summary>
    /// The query joins the statement row to the invoice header and joins four fields with single
    /// spaces: the statement's local amount, the e-invoice flow, the document type, and the
    /// document-level tax type. It also takes the tax type of the ITEM003 line. The 51.0000 is the
    /// two-line body's 21 + 30.
    /// </summary>
    internal static readonly Kind Invoice = new("Invoice", "invoice", "AcCusInvoice", "IV-HQ", "IV", "SELECT CAST(s.LocalAmount AS nvarchar(30)) + ' ' + m.AcEInvoiceDocumentFlowID + ' ' + m.AcEInvoiceDocumentTypeID + ' ' + m.AcEInvoiceItemTaxTypeID_Document + ' ' + (SELECT d.AcEInvoiceItemTaxTypeID FROM AcCusInvoiceD d WHERE d.AcCusInvoiceMID = m.AcCusInvoiceMID AND d.AcStockID = 'ITEM003') FROM AcCusStatementM s JOIN AcCusInvoiceM m ON m.AcCusInvoiceMID = s.DocumentNo WHERE s.DocumentNo = @No", "51.0000 Ready to Submit 01 06 01");
    /// <summary>
    /// The prefix carries the current two-digit year and month, so Number gives CN + yyMM + six
    /// digits. The statement amount is the two-line total negated, and no line-level tax type is
    /// read for this kind.
    /// </summary>
    internal static readonly Kind CreditNote = new("CreditNote", "creditNote", "AcCusCreditNote", "CN-HQ", "CN" + DateTime.Today.ToString("yyMM"), "SELECT CAST(s.LocalAmount AS nvarchar(30)) + ' ' + m.AcEInvoiceDocumentFlowID + ' ' + m.AcEInvoiceDocumentTypeID + ' ' + m.AcEInvoiceItemTaxTypeID_Document FROM AcCusStatementM s JOIN AcCusCreditNoteM m ON m.AcCusCreditNoteMID = s.DocumentNo WHERE s.DocumentNo = @No", "-51.0000 Ready to Submit 02 06");

    /// <summary>
    /// Refused because the header names a customer code that is absent.
    /// </summary>
    [Fact]
    public Task Quotations_with_an_unknown_customer_refused() => DocumentRoundTrip(Quotation, (b, _) => Header(b, Quotation)["acCustomerID"] = "C9999", "Customer not exists. Customer ID: C9999");

    [Fact]
    public Task SalesOrders_with_an_unknown_location_refused() => DocumentRoundTrip(SalesOrder, (b, _) => Header(b, SalesOrder)["acLocationID"] = "HQ-99", "Location not exists. Location ID: HQ-99");

    /// <summary>
    /// Index 1 is the ITEM003 PACK line of the two-line body.
    /// </summary>
    [Fact]
    public Task Invoices_with_an_unknown_stock_refused() => DocumentRoundTrip(Invoice, (b, _) => ((List<Dictionary<string, object?>>)b["invoiceDetails"]!)[1]["acStockID"] = "NOSUCH", "Stock not exists. Stock ID: NOSUCH");

    /// <summary>
    /// The spoiler is handed the first created number, so the refused create reuses a number that
    /// already exists.
    /// </summary>
    [Fact]
    public Task CreditNotes_with_a_duplicate_number_refused() => DocumentRoundTrip(CreditNote, (b, first) => Header(b, CreditNote)["acCusCreditNoteMID"] = first, "Record already exists. CreditNote Number");

    [Fact]
    public async Task Invoice_report_is_a_pdf_of_its_figures()
    {
        // A fresh invoice of two lines, whose total is 51.0000 (2 × 10.5 + 1 × 30).
        var number = await CreateInvoice();
        // The report RPT-IV-01 must be one of the formats offered for the invoice object, since
        // Report asks for it by that ID.
        var formats = await Text(await erp.Post("/api/v1.0/web/Report/GetReportFormats", Erp(new() { ["objectID"] = "AcCusInvoice" })));
        Assert.Contains("\"reportID\":\"RPT-IV-01\"", formats);

        // Latin1 maps every byte to exactly one char, so text markers can be searched for inside
        // the raw PDF bytes.
        var pdf = Encoding.Latin1.GetString(await Report(number));
        Assert.StartsWith("%PDF-1.4", pdf);
        Assert.Contains(number, pdf);
        Assert.Contains("DocumentFinalAmount=51.0000", pdf);
        Assert.Contains("Mineral water 1.5L", pdf);

        // A second invoice takes the next number, so the two form a from/to range for the range
        // report.
        var second = await CreateInvoice();
        var range = Encoding.Latin1.GetString(await Report(number, second));
        Assert.Contains(number, range);
        Assert.Contains(second, range);
    }

    [Fact]
    public async Task Report_email_lands_with_the_pdf_attached()
    {
        // The PDF to be mailed is the one the report endpoint produced for this invoice.
        var number = await CreateInvoice();
        var pdf = await Report(number);
        // The GUID makes the subject unique, so exactly one mail file in the folder can match it
        // even when earlier runs left files behind.
        var subject = $"Invoice {number} ({Guid.NewGuid():N})";
        var response = await erp.Post("/api/v1.0/web/Report/SendReportEmail", Erp(new()
        {
            ["reportInfo"] = new { reportStream = Convert.ToBase64String(pdf), attachmentMediaType = "application/pdf", attachmentName = number + ".pdf" },
            ["emailInfo"] = new { emailTo = "buyer@customer.example", subject, body = "Your invoice." },
            ["emailSettingID"] = "EMAIL01", ["companyID"] = ErpFixture.ErpCompany
        }));
        // Success only says the API accepted the mail; the lines below read the written message
        // back from disk.
        Assert.Equal(HttpStatusCode.OK, response.StatusCode);

        // The mail folder comes from the environment, and the test fails at once if it is not set.
        var folder = Environment.GetEnvironmentVariable("JALRETRO_MAIL_DIR") ?? throw new InvalidOperationException("JALRETRO_MAIL_DIR is not set");
        // Single fails if no file or more than one file carries this subject.
        var mail = Directory.GetFiles(folder, "*.eml").Select(File.ReadAllText).Single(m => m.Contains("Subject: " + subject));
        Assert.Contains("From: office@demo.example", mail);
        // MIME wraps base64 bodies over several lines, so CRLFs are stripped before the attachment
        // is compared with the unwrapped encoding of the PDF.
        Assert.Contains(Convert.ToBase64String(pdf), mail.Replace("\r\n", ""));
    }

    /// <summary>
    /// Two documents of two lines take the series' next numbers and are posted; both are listed and got back; the first
    /// is updated to three lines and reposted; a create spoilt by <paramref name="spoil"/> (given the first number) gets the code's answer and
    /// leaves no document, number or lock behind.
    /// </summary>
    async Task DocumentRoundTrip(Kind kind, Action<Dictionary<string, object?>, string> spoil, string refusal)
    {
        // For a series numbered by month this is the current month's counter, and 0 if the month
        // has none yet.
        var last = await LastNumber(kind);
        // With last = 41 and prefix QT these are QT000042 and QT000043.
        string[] numbers = [Number(kind, last + 1), Number(kind, last + 2)];
        // Each number is paired with its own customer, so the two creates differ by customer as
        // well as by number.
        foreach (var (number, customer) in numbers.Zip(new[] { "C0001", "C0002" }))
        {
            var created = await Text(await erp.Post($"/api/v1.0/web/customer/{kind.Route}/Create{kind.Route}", Body(kind, number, customer, 2)));
            Assert.Contains($"\"id\":\"{number}\"", created);
            Assert.Equal(kind.Posted, await Scalar(kind.PostedSql, number));
        }
        // The counter must have moved by exactly the two creates.
        Assert.Equal(last + 2, await LastNumber(kind));

        var listing = await Text(await erp.Post($"/api/v1.0/web/customer/{kind.Route}/Get{kind.Route}s", Erp(new()
        {
            ["documentListingFilter"] = new { isOutstandingFilter = "A", pageSort = new { pageNo = 1, pageSize = 100, sortByColumn = "", sortDirection = "", filterConditions = Array.Empty<object>() } }
        })));
        // A page size of 100 with filter A is expected to include both new documents in one page.
        Assert.All(numbers, n => Assert.Contains($"\"documentNumber\":\"{n}\"", listing));

        // The id field name comes from Id, e.g. acCusQuotationMID, and the record is read from the
        // response's payload.
        var got = JsonDocument.Parse(await Text(await erp.Post($"/api/v1.0/web/customer/{kind.Route}/Get{kind.Route}ForEdit", Erp(new() { [Id(kind)] = numbers[0] })))).RootElement.GetProperty("payload");
        Assert.Equal(2, got.GetProperty(kind.Json + "Details").GetArrayLength());

        // The same number with three lines, so the update overwrites the first document rather
        // than adding one.
        await Text(await erp.Post($"/api/v1.0/web/customer/{kind.Route}/Update{kind.Route}", Body(kind, numbers[0], "C0001", 3)));
        // Three lines total 96.5: 3 × 10.5 + 2 × 30 + 1 × 5.
        Assert.Equal("96.5000", await Scalar($"SELECT CAST(DocumentFinalAmount AS nvarchar(30)) FROM {kind.Erp}M WHERE {kind.Erp}MID = @No", numbers[0]));
        // an e-invoiced line takes its stock's tax type (the ERP's ITEM003 PACK has its own)
        if (kind == Invoice || kind == CreditNote)
            Assert.Equal("01", await Scalar($"SELECT AcEInvoiceItemTaxTypeID FROM {kind.Erp}D WHERE {kind.Erp}MID = @No AND AcStockID = 'ITEM003'", numbers[0]));

        // Number last + 3 is the one a successful create would have taken.
        var spoilt = Body(kind, Number(kind, last + 3), "C0001", 2);
        // The spoiler edits the body in place.
        spoil(spoilt, numbers[0]);
        var refused = await erp.Post($"/api/v1.0/web/customer/{kind.Route}/Create{kind.Route}", spoilt);
        Assert.Equal(HttpStatusCode.BadRequest, refused.StatusCode);
        Assert.Contains(refusal, await refused.Content.ReadAsStringAsync());
        // No header row exists under the number the refused create would have used.
        Assert.Null(await Scalar($"SELECT {kind.Erp}MID FROM {kind.Erp}M WHERE {kind.Erp}MID = @No", Number(kind, last + 3)));
        // The first document still has its updated total, so the refusal changed nothing already
        // saved.
        Assert.Equal("96.5000", await Scalar($"SELECT CAST(DocumentFinalAmount AS nvarchar(30)) FROM {kind.Erp}M WHERE {kind.Erp}MID = @No", numbers[0]));
        // The counter is still last + 2, so the refused create took no number.
        Assert.Equal(last + 2, await LastNumber(kind));
        // The series is keyed in the lock table by its ID, and no row may remain once the request
        // ends.
        Assert.Null(await Scalar("SELECT AcDocumentAsID FROM AcDocumentLockAs WHERE AcDocumentAsID = @No", kind.Series));
    }

    internal Dictionary<string, object?> Body(Kind kind, string number, string customer, int lines)
    {
        // Header field names are camelCase forms of the ERP columns; the header's own id field is
        // named by Id.
        var header = new Dictionary<string, object?>
        {
            [Id(kind)] = number, ["acCustomerID"] = customer, ["acLocationID"] = "HQ-01", ["acCurrencyID"] = "MYR", ["acTermID"] = "30 DAYS",
            ["acSalesmanID"] = "S001", ["createBy"] = "ADMIN", ["editBy"] = "ADMIN", ["currencyRate"] = 1, ["documentDate"] = DateTime.Today,
            ["deliveryDate"] = DateTime.Today.AddDays(7), ["isEnableGST"] = "N", ["isEnableSLT"] = "N", ["isEnableSVT"] = "N", ["isRoundCent"] = "N",
            ["eInvoiceBuyerIsMalaysian"] = "Y", ["eInvoiceBuyerRegType"] = "BRN"
        };
        // The quantities follow the line count. With 2 lines, ITEM001 is 2 × 10.5 and ITEM003 is 1
        // × 30 PACK, for 51. With 3 lines, ITEM001 becomes 3, ITEM003 becomes 2, and ITEM002 1 × 5
        // is added, for 96.5. Take keeps only the first `lines` entries.
        var details = new[] { Line("ITEM001", 2 + lines - 2, 10.5m), Line("ITEM003", lines - 1, 30m, "PACK"), Line("ITEM002", 1, 5m) }.Take(lines).ToList();
        return Erp(new()
        {
            [kind.Json + "Header"] = header, [kind.Json + "Details"] = details,
            ["documentAsID"] = kind.Series, ["objectTarget"] = kind.Erp, ["documentDID"] = kind.Erp, ["isDefault"] = true
        });
    }

    static Dictionary<string, object?> Line(string stock, decimal quantity, decimal price, string uom = "UNIT")
    {
        var line = new Dictionary<string, object?> { ["acStockID"] = stock, ["acStockUOMID"] = uom, ["acTaxID"] = "SR", ["itemQuantity"] = quantity, ["itemUnitPrice"] = price, ["itemCurrencyRate"] = 1, ["itemIsGSTInclusive"] = "N", ["itemDiscountType"] = "" };
        // Every gross, total and local total, with and without GST, is set to quantity × price,
        // matching tax disabled and no discount.
        foreach (var name in new[] { "itemGrossTotal", "itemTotalPrice", "itemLocalGrossTotal", "itemLocalTotalPrice", "itemGrossTotalWithoutGST", "itemTotalPriceWithoutGST", "itemLocalGrossTotalWithoutGST", "itemLocalTotalPriceWithoutGST" })
            line[name] = quantity * price;
        return line;
    }

    /// <summary>
    /// The cast holds only for bodies built by Body, whose header is a dictionary.
    /// </summary>
    static Dictionary<string, object?> Header(Dictionary<string, object?> body, Kind kind) => (Dictionary<string, object?>)body[kind.Json + "Header"]!;
    /// <summary>
    /// Lower-cases only the first letter: AcCusInvoice becomes acCusInvoiceMID.
    /// </summary>
    static string Id(Kind kind) => char.ToLowerInvariant(kind.Erp[0]) + kind.Erp[1..] + "MID";
    /// <summary>
    /// The number is zero-padded to six digits, e.g. QT and 42 give QT000042; an n of more than six
    /// digits is written in full.
    /// </summary>
    static string Number(Kind kind, long n) => kind.Prefix + n.ToString("D6");

    Dictionary<string, object?> Erp(Dictionary<string, object?> body)
    {
        // Adds the fixture's tenant and configuration IDs to the same dictionary and returns it,
        // with the IDs as the fixture holds them and not upper-cased.
        body["erpTenantID"] = erp.TenantId;
        body["galsaroConfigurationsID"] = erp.ConfigurationId;
        return body;
    }

    async Task<string> CreateInvoice()
    {
        // The number is predicted before the create, which holds because test classes run one
        // after another.
        var number = Number(Invoice, await LastNumber(Invoice) + 1);
        // Text asserts success, so a refused create fails here, before the number is used.
        await Text(await erp.Post("/api/v1.0/web/customer/Invoice/CreateInvoice", Body(Invoice, number, "C0001", 2)));
        return number;
    }

    /// <summary>The invoice report of one document, or of the range from number to the given last.</summary>
    async Task<byte[]> Report(string number, string? to = null)
    {
        // Filter type 2 is sent in both cases; only the document selection fields below differ.
        var filtering = new Dictionary<string, object?> { ["acCompanyID"] = ErpFixture.ErpCompany, ["acUserID"] = "ADMIN", ["filterCriteriaType"] = 2, ["documentType"] = "AcCusInvoice" };
        // One document is passed as a one-element documentsSelected list, and a range as
        // documentFrom/documentTo.
        if (to == null)
            filtering["documentsSelected"] = new[] { new { id = number } };
        else
            (filtering["documentFrom"], filtering["documentTo"]) = (number, to);
        var report = await Text(await erp.Post("/api/v1.0/web/Report/GetReportData", Erp(new()
        {
            ["reportID"] = "RPT-IV-01", ["isCustomReport"] = "N", ["reportFiltering"] = filtering
        })));
        // The PDF arrives base64-encoded in payload.reportStream.
        return JsonDocument.Parse(report).RootElement.GetProperty("payload").GetProperty("reportStream").GetBytesFromBase64();
    }

    static async Task<string> Text(HttpResponseMessage response)
    {
        var text = await response.Content.ReadAsStringAsync();
        // The response body is the assertion message, so a failed call shows the server's answer.
        Assert.True(response.IsSuccessStatusCode, text);
        return text;
    }

    /// <summary>The series' last number used (of this month where the series runs by month).</summary>
    async Task<long> LastNumber(Kind kind) => Convert.ToInt64(await Scalar(
        "SELECT CASE WHEN a.EnableRunningNumberByYearMonth = 'Y' THEN ISNULL((SELECT y.LastNumber FROM AcDocumentYearMonth y WHERE y.AcDocumentAsID = a.AcDocumentAsID AND y.YearMonthID = "
        + DateTime.Today.ToString("yyyyMM") + "), 0) ELSE a.LastNumber END FROM AcDocumentAs a WHERE a.AcDocumentAsID = @No", kind.Series));

    async Task<string?> Scalar(string sql, string no)
    {
        // Each query opens its own connection, which is disposed when the method returns.
        await using var connection = new SqlConnection(erp.ErpConnectionString);
        await connection.OpenAsync();
        await using var command = new SqlCommand(sql, connection);
        // Every query used here takes its one value through @No, whether a document number or a
        // series ID.
        command.Parameters.AddWithValue("@No", no);
        var value = await command.ExecuteScalarAsync();
        // A missing row and a SQL NULL both become null. Invariant formatting keeps decimals such
        // as 96.5000 comparable as text.
        return value is null or DBNull ? null : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }
}
