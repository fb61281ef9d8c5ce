// Part of the HTTPS stand-in: stands in for the e-invoice platform that MyInvoisClient calls (its base URL and paths are
// the ERP's AcEInvoiceStore row; stubs/GalsaRo/1x_einvoice.sql points APIBaseUrl at https://api.einvoice.example).
//   POST /connect/token  form grant_type=client_credentials, client_id, client_secret [+ header onbehalfof: TIN]
//        -> {"access_token" (a JWT whose payload the program reads: iat, exp, client_id...), "expires_in", "token_type"}
//        for a client it issued (a taxpayer client, or an intermediary acting for a taxpayer it holds), else 400
//        {"error":"invalid_client"}
//   GET  /api/v1.0/taxpayer/validate/{tin}?idType=&idValue=    -> 200 when the TIN is held with that ID, else 404
//   GET  /api/v1.0/taxpayer/search/tin?idType=&idValue=         -> {"tin"}, else 404
//   GET  /api/v1.0/taxpayers/qrcodeinfo/{qr text}               -> the taxpayer's fields, else 404
//   POST /api/v1.0/documentsubmissions {"documents":[{format, document (Base64), documentHash (SHA-256 hex), codeNumber}]}
//        -> 202 {submissionUid, acceptedDocuments:[{uuid, invoiceCodeNumber}], rejectedDocuments:[{invoiceCodeNumber, error}]}
//        (a document whose hash does not match, or a code number sent twice in one submission, is rejected)
//   GET  /api/v1.0/documentsubmissions/{submissionUid}          -> {submissionUid, documentCount, dateTimeReceived,
//        overallStatus, documentSummary:[{uuid, submissionUid, longId, internalId, typeName, status, ...}]}
//   GET  /api/v1.0/documents/{uuid}/details                     -> the document's summary with its status
// Every call but the login needs "Authorization: Bearer {token it issued}" (else 401). Accepted documents are
// 'Valid' from submission. All it holds is in memory.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace HttpsStandIn;

public static class EInvoicePlatform
{
    public static readonly string[] Hosts = { "api.einvoice.example" };

    public sealed record Client(string ClientId, string Secret, string Name, string? TaxpayerTin);

    public sealed record Taxpayer(string Tin, string Name, string IdType, string IdNumber, string Sst, string Email, string Contact,
                                  string Msic, string Address, string PostalZone, string City, string State, string QrCode);

    // The taxpayers it holds: the demo company (ERP company HQ) and its customers C0001 / C0002.
    private static readonly Taxpayer[] Taxpayers =
    {
        new("C20000000001", "Demo Trading Sdn Bhd", "BRN", "201901000001", "W10-1901-32000001", "office@demo.example", "60312345678",
            "46900", "1 Jalan Demo", "50000", "Kuala Lumpur", "14", "4f1c2a9e-0001-4c6b-9a51-demo00000001"),
        new("C10000000002", "First Customer Sdn Bhd", "BRN", "201801000002", "NA", "buyer1@customer.example", "60322223333",
            "47190", "2 Jalan Pelanggan", "40000", "Shah Alam", "10", "4f1c2a9e-0002-4c6b-9a51-demo00000002"),
        new("IG20000000003", "Second Customer", "NRIC", "800101105555", "NA", "buyer2@customer.example", "60123334444",
            "00000", "3 Jalan Pembeli", "47300", "Petaling Jaya", "10", "4f1c2a9e-0003-4c6b-9a51-demo00000003"),
    };

    // The clients it issued: the demo company's own taxpayer-system client (the ERP seed's 'demo-client') and two
    // intermediary clients (handed out by the certificate portal stand-in).
    private static readonly Client TaxpayerClient = new("demo-client", "demo-client-secret", "Demo Trading ERP", "C20000000001");
    public static readonly Client[] IntermediaryClients =
    {
        new("int-client-01", "int-secret-01", "Intermediary client 1", null),
        new("int-client-02", "int-secret-02", "Intermediary client 2", null),
    };

    private sealed record Session(string ClientId, string Tin, DateTime Expires);
    private sealed record Document(string Uuid, string SubmissionUid, string LongId, string InternalId, string IssuerTin, string IssuerName,
                                   string TypeName, DateTime Received, string Status);

    private static readonly ConcurrentDictionary<string, Session> Sessions = new();
    private static readonly ConcurrentDictionary<string, Document> Documents = new();
    private static readonly ConcurrentDictionary<string, List<string>> Submissions = new();
    private const int TokenSeconds = 3600;

    public static IEndpointRouteBuilder MapEInvoicePlatform(this IEndpointRouteBuilder app)
    {
        app.MapPost("/connect/token", async (HttpContext context) =>
        {
            var form = await context.Request.ReadFormAsync();
            string clientId = form["client_id"].ToString();
            string secret = form["client_secret"].ToString();
            string onBehalfOf = context.Request.Headers["onbehalfof"].ToString();
            var client = IntermediaryClients.Append(TaxpayerClient).FirstOrDefault(c => c.ClientId == clientId && c.Secret == secret);
            if (form["grant_type"] != "client_credentials" || client == null)
                return Results.Json(new { error = "invalid_client" }, statusCode: StatusCodes.Status400BadRequest);
            string tin;
            if (client.TaxpayerTin != null)
                tin = client.TaxpayerTin;
            else
            {
                // An intermediary logs in for a taxpayer it holds ("TIN" or, for a sole proprietor, "TIN:ID number").
                tin = onBehalfOf.Split(':')[0];
                if (!Taxpayers.Any(t => t.Tin == tin))
                    return Results.Json(new { error = "invalid_request", error_description = $"No taxpayer {onBehalfOf} to act for." },
                                        statusCode: StatusCodes.Status400BadRequest);
            }
            var now = DateTimeOffset.UtcNow;
            string token = Jwt(new JsonObject
            {
                ["iss"] = "https://" + context.Request.Host.Host,
                ["nbf"] = now.ToUnixTimeSeconds(),
                ["iat"] = now.ToUnixTimeSeconds(),
                ["exp"] = now.AddSeconds(TokenSeconds).ToUnixTimeSeconds(),
                ["client_id"] = clientId,
                ["IsTaxRepres"] = "0",
                ["IsIntermediary"] = client.TaxpayerTin == null ? "1" : "0",
                ["IntermedId"] = client.TaxpayerTin == null ? clientId : "0",
                ["IntermedTIN"] = client.TaxpayerTin == null ? tin : "",
                ["TaxId"] = tin,
                ["scope"] = new JsonArray("InvoicingAPI")
            });
            Sessions[token] = new Session(clientId, tin, now.UtcDateTime.AddSeconds(TokenSeconds));
            return Results.Json(new { access_token = token, token_type = "Bearer", expires_in = TokenSeconds, scope = "InvoicingAPI" });
        }).RequireHost(Hosts);

        app.MapGet("/api/v1.0/taxpayer/validate/{tin}", (HttpContext context, string tin, string? idType, string? idValue) =>
            Authorized(context) == null ? Unauthorized()
            : Taxpayers.Any(t => t.Tin == tin && t.IdType.Equals(idType, StringComparison.OrdinalIgnoreCase) && t.IdNumber == idValue)
                ? Results.Ok()
                : NotFound($"TIN {tin} with {idType} {idValue} is not a registered taxpayer.")).RequireHost(Hosts);

        app.MapGet("/api/v1.0/taxpayer/search/tin", (HttpContext context, string? idType, string? idValue) =>
        {
            if (Authorized(context) == null) return Unauthorized();
            var taxpayer = Taxpayers.FirstOrDefault(t => t.IdType.Equals(idType, StringComparison.OrdinalIgnoreCase) && t.IdNumber == idValue);
            return taxpayer == null ? NotFound($"No taxpayer with {idType} {idValue}.") : Results.Json(new { tin = taxpayer.Tin });
        }).RequireHost(Hosts);

        app.MapGet("/api/v1.0/taxpayers/qrcodeinfo/{qr}", (HttpContext context, string qr) =>
        {
            if (Authorized(context) == null) return Unauthorized();
            var t = Taxpayers.FirstOrDefault(x => x.QrCode == qr);
            if (t == null) return NotFound("The QR code is not a taxpayer's.");
            // Every taxpayer gets the same fixed ttx, the same business activity descriptions, and
            // empty second and third address lines here. The real platform returns each taxpayer's
            // own registered values.
            return Results.Json(new
            {
                tin = t.Tin, name = t.Name, idType = t.IdType, idNumber = t.IdNumber, sst = t.Sst, email = t.Email, contactNumber = t.Contact,
                ttx = "NA", businessActivityDescriptionBM = "Perdagangan", businessActivityDescriptionEN = "Trading", msic = t.Msic,
                addressLine0 = t.Address, addressLine1 = "", addressLine2 = "", postalZone = t.PostalZone, city = t.City, state = t.State,
                country = "MYS", generatedTimestamp = DateTime.UtcNow.ToString("yyyy-MM-ddTHH:mm:ssZ")
            });
        }).RequireHost(Hosts);

        app.MapPost("/api/v1.0/documentsubmissions", async (HttpContext context) =>
        {
            var session = Authorized(context);
            if (session == null) return Unauthorized();
            var body = await JsonNode.ParseAsync(context.Request.Body) as JsonObject;
            var documents = body?["documents"] as JsonArray;
            if (documents == null || documents.Count == 0)
                return Results.Json(new { error = new { code = "BadStructure", message = "No documents were sent." } }, statusCode: StatusCodes.Status400BadRequest);

            string submissionUid = NewId(26);
            var issuer = Taxpayers.First(t => t.Tin == session.Tin);
            var accepted = new List<object>();
            var rejected = new List<object>();
            var uuids = new List<string>();
            foreach (var item in documents.OfType<JsonObject>())
            {
                string code = item["codeNumber"]?.ToString() ?? string.Empty;
                string document = item["document"]?.ToString() ?? string.Empty;
                string hash = item["documentHash"]?.ToString() ?? string.Empty;
                string? problem = null;
                byte[] raw = Array.Empty<byte>();
                try { raw = Convert.FromBase64String(document); } catch (FormatException) { problem = "The document is not Base64."; }
                // Only the Base64 form, the hash, the presence of a code number and repeats within
                // this submission are checked. The document's content is never validated, whereas
                // the real platform validates each accepted document and can mark it Invalid.
                if (problem == null && !Convert.ToHexString(SHA256.HashData(raw)).Equals(hash, StringComparison.OrdinalIgnoreCase))
                    problem = "The document hash does not match the document.";
                if (problem == null && code.Length == 0)
                    problem = "The code number is missing.";
                if (problem == null && uuids.Any(u => Documents[u].InternalId == code))
                    problem = $"Document {code} is sent twice in this submission.";
                if (problem != null)
                {
                    rejected.Add(new { invoiceCodeNumber = code, error = new { code = "BadArgument", message = problem, target = code } });
                    continue;
                }
                string uuid = NewId(26);
                Documents[uuid] = new Document(uuid, submissionUid, NewId(40), code, issuer.Tin, issuer.Name, TypeName(raw), DateTime.UtcNow, "Valid");
                uuids.Add(uuid);
                accepted.Add(new { uuid, invoiceCodeNumber = code });
            }
            Submissions[submissionUid] = uuids;
            return Results.Json(new { submissionUid = uuids.Count > 0 ? submissionUid : null, acceptedDocuments = accepted, rejectedDocuments = rejected },
                                statusCode: StatusCodes.Status202Accepted);
        }).RequireHost(Hosts);

        app.MapGet("/api/v1.0/documentsubmissions/{submissionUid}", (HttpContext context, string submissionUid) =>
        {
            if (Authorized(context) == null) return Unauthorized();
            if (!Submissions.TryGetValue(submissionUid, out var uuids)) return NotFound($"No submission {submissionUid}.");
            var docs = uuids.Select(u => Documents[u]).ToList();
            return Results.Json(new
            {
                submissionUid,
                documentCount = docs.Count,
                dateTimeReceived = docs.Select(d => d.Received).DefaultIfEmpty(DateTime.UtcNow).Min(),
                overallStatus = docs.All(d => d.Status == "Valid") ? "Valid" : docs.Any(d => d.Status == "Valid") ? "Partially Valid" : "Invalid",
                documentSummary = docs.Select(Summary)
            });
        }).RequireHost(Hosts);

        app.MapGet("/api/v1.0/documents/{uuid}/details", (HttpContext context, string uuid) =>
            Authorized(context) == null ? Unauthorized()
            : Documents.TryGetValue(uuid, out var d) ? Results.Json(Summary(d)) : NotFound($"No document {uuid}.")).RequireHost(Hosts);
        return app;
    }

    /// <summary>
    /// dateTimeIssued is the time of receipt in this stub, while the real platform takes it from
    /// the issue date inside the document.
    /// </summary>
    private static object Summary(Document d) => new
    {
        uuid = d.Uuid, submissionUid = d.SubmissionUid, longId = d.LongId, internalId = d.InternalId, typeName = d.TypeName,
        typeVersionName = "1.0", issuerTin = d.IssuerTin, issuerName = d.IssuerName, dateTimeIssued = d.Received, dateTimeReceived = d.Received,
        dateTimeValidated = d.Received, status = d.Status, documentStatusReason = (string?)null
    };

    // The UBL JSON document's type code: 01 invoice, 02 credit note, 03 debit note, 04 refund note.
    private static string TypeName(byte[] raw)
    {
        try
        {
            var code = JsonNode.Parse(raw)?["Invoice"]?[0]?["InvoiceTypeCode"]?[0]?["_"]?.ToString();
            // Only codes 02 to 04 are named here. Any other code, including the self-billed types
            // 11 to 14 that the real platform names separately, becomes Invoice. A document that
            // is not JSON, such as an XML document the real platform would read, also becomes
            // Invoice through the JsonException catch.
            return code switch { "02" => "Credit Note", "03" => "Debit Note", "04" => "Refund Note", _ => "Invoice" };
        }
        catch (JsonException) { return "Invoice"; }
    }

    private static Session? Authorized(HttpContext context)
    {
        string auth = context.Request.Headers.Authorization.ToString();
        return auth.StartsWith("Bearer ") && Sessions.TryGetValue(auth["Bearer ".Length..], out var s) && s.Expires > DateTime.UtcNow ? s : null;
    }

    private static IResult Unauthorized() => Results.Json(new { error = "invalid_token" }, statusCode: StatusCodes.Status401Unauthorized);

    private static IResult NotFound(string message) =>
        Results.Json(new { error = new { code = "NotFound", message } }, statusCode: StatusCodes.Status404NotFound);

    private static string NewId(int length) =>
        string.Concat(RandomNumberGenerator.GetItems("ABCDEFGHJKMNPQRSTVWXYZ0123456789".AsSpan(), length));

    private static string Jwt(JsonObject payload)
    {
        static string B64(byte[] b) => Convert.ToBase64String(b).TrimEnd('=').Replace('+', '-').Replace('/', '_');
        string head = B64(Encoding.UTF8.GetBytes("{\"alg\":\"HS256\",\"typ\":\"JWT\"}")) + "." + B64(Encoding.UTF8.GetBytes(payload.ToJsonString()));
        return head + "." + B64(HMACSHA256.HashData(SigningKey, Encoding.UTF8.GetBytes(head)));
    }

    /// <summary>
    /// The signing key is new on each start, and sessions live only in memory, so a restart
    /// invalidates every token issued so far. Tokens from the real platform stay valid until their
    /// exp.
    /// </summary>
    private static readonly byte[] SigningKey = RandomNumberGenerator.GetBytes(32);
}
