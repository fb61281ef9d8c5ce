// Part of the HTTPS stand-in: stands in for the certificate portal (https://api.certportal.example, written in
// GetSmartEInvoiceRestApiClientInfoQueryHandler), which SmartSEPRestClient calls when an intermediary's stored soft
// certificate has expired:
//   POST /api/auth/token {email, password} -> {"payload":{"accessToken"}} for the account it holds, else 401
//   GET  /api/certificate/einvoice?isSandbox=.. (Bearer token it issued) -> {"payload":{certificate info}}, else 401
// The certificate info is the intermediary's e-invoice client credentials, encrypted with Triple DES (CBC, PKCS7,
// Base64; key and IV from JALRETRO_TRIPLEDES_KEY / _IV, the same the program decrypts with), and a soft certificate
// it generates on each call: a self-signed PKCS#12 file valid from yesterday for one year, its password encrypted
// the same way. The clients are issued by the e-invoice platform stand-in (EInvoicePlatform.IntermediaryClients).
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json.Nodes;

namespace HttpsStandIn;

public static class CertPortal
{
    public static readonly string[] Hosts = { "api.certportal.example" };

    // The portal account the program signs in with (the handler's placeholder credentials).
    private static readonly Dictionary<string, string> Accounts = new(StringComparer.OrdinalIgnoreCase)
    {
        ["YOUR_SEP_API_EMAIL"] = "YOUR_SEP_API_PASSWORD"
    };

    private static readonly ConcurrentDictionary<string, string> Tokens = new();

    public static IEndpointRouteBuilder MapCertPortal(this IEndpointRouteBuilder app)
    {
        app.MapPost("/api/auth/token", async (HttpContext context) =>
        {
            var body = await JsonNode.ParseAsync(context.Request.Body) as JsonObject ?? new JsonObject();
            string email = body["email"]?.GetValue<string>() ?? string.Empty;
            string password = body["password"]?.GetValue<string>() ?? string.Empty;
            if (!Accounts.TryGetValue(email, out var known) || known != password)
                return Results.Json(new { message = "Wrong e-mail or password." }, statusCode: StatusCodes.Status401Unauthorized);
            string token = Convert.ToHexString(RandomNumberGenerator.GetBytes(24));
            Tokens[token] = email;
            return Results.Json(new { payload = new { accessToken = token } });
        }).RequireHost(Hosts);

        app.MapGet("/api/certificate/einvoice", (HttpContext context, bool isSandbox) =>
        {
            string auth = context.Request.Headers.Authorization.ToString();
            if (!auth.StartsWith("Bearer ") || !Tokens.ContainsKey(auth["Bearer ".Length..]))
                return Results.Json(new { message = "Not signed in." }, statusCode: StatusCodes.Status401Unauthorized);

            var clients = EInvoicePlatform.IntermediaryClients;
            var main = clients[0];
            string certPassword = Convert.ToHexString(RandomNumberGenerator.GetBytes(8));
            byte[] pfx = MakeSoftCert(isSandbox, certPassword);
            DateTime secretExpiry = DateTime.Today.AddYears(1);
            return Results.Json(new
            {
                payload = new
                {
                    eInvoiceClientID = Encrypt(main.ClientId),
                    eInvoiceClientSecret1 = Encrypt(main.Secret),
                    eInvoiceClientSecretExpiryDate = secretExpiry,
                    eInvoiceSoftCertFileAttachment = Convert.ToBase64String(pfx),
                    eInvoiceSoftCertFileName = $"intermediary-{DateTime.Today:yyyyMMdd}.p12",
                    eInvoiceSoftCertFilePassword = Encrypt(certPassword),
                    clients = clients.Select(c => new
                    {
                        clientID = Encrypt(c.ClientId),
                        clientSecret = Encrypt(c.Secret),
                        clientName = c.Name,
                        clientSecretExpiryDate = secretExpiry
                    })
                }
            });
        }).RequireHost(Hosts);
        return app;
    }

    private static byte[] MakeSoftCert(bool isSandbox, string password)
    {
        using var rsa = RSA.Create(2048);
        var request = new CertificateRequest($"CN=Intermediary soft certificate{(isSandbox ? " (sandbox)" : string.Empty)}",
                                             rsa, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
        using var cert = request.CreateSelfSigned(DateTimeOffset.Now.AddDays(-1), DateTimeOffset.Now.AddYears(1));
        return cert.Export(X509ContentType.Pkcs12, password);
    }

    public static string Encrypt(string plainText)
    {
        using var tripleDes = TripleDES.Create();
        tripleDes.Key = Convert.FromBase64String(Environment.GetEnvironmentVariable("JALRETRO_TRIPLEDES_KEY") ?? string.Empty);
        tripleDes.IV = Convert.FromBase64String(Environment.GetEnvironmentVariable("JALRETRO_TRIPLEDES_IV") ?? string.Empty);
        using var encryptor = tripleDes.CreateEncryptor();
        byte[] bytes = Encoding.UTF8.GetBytes(plainText);
        return Convert.ToBase64String(encryptor.TransformFinalBlock(bytes, 0, bytes.Length));
    }
}
