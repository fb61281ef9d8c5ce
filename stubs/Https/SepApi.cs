// Part of the HTTPS stand-in: stands in for the SEP REST API (sepsettings.json: SEPBaseApiUrl https://api.sep.example,
// SEPBaseApiUrlSandbox https://sandbox-api.sep.example), which SEPRegistration and SEPRecovery call through
// ApiService.CallWebApi. The paths are the deployment's AcApiEndpoint rows (Type 'SEP', Desc 'SEPRegistration' /
// 'SEPRecovery'); this service answers them on:
//   POST /api/v1.0/tenants/register  {CompanyName, SepDomainName, TIN, BRN, Address, Email, Contact, EInvoiceCutOffDay,
//        UserInfo{Username,UserEmail}, ERPInfo{ERPTenantID}, SEPUserInfo{Username,Password}}
//        -> {"payload":{id, sepqrPrivateKey, sepUrl, createdBy, successMessage}}; a TIN or sub-domain already registered
//        to another ERP tenant -> 422 {"Status":"422","ValidationErrors":[{"Name","Reason"}]}
//   POST /api/v1.0/tenants/recover   {TIN} -> {"payload":{ERPTenantID, SEPTenantID, SEPCompanyName, ...}}; unknown TIN -> 422
// It keeps each company it is sent (in memory, for the life of the process), keyed by TIN.
using System.Collections.Concurrent;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace HttpsStandIn;

public static class SepApi
{
    public static readonly string[] Hosts = { "api.sep.example", "sandbox-api.sep.example" };

    private sealed record Company(string SepTenantId, string ErpTenantId, string CreatedBy, string QrPrivateKey, string Host, JsonObject Request);

    private static readonly ConcurrentDictionary<string, Company> CompaniesByTin = new(StringComparer.OrdinalIgnoreCase);

    // Refusals keep the member names as written (Status, ValidationErrors, Name, Reason), which the SEP handlers read.
    private static readonly JsonSerializerOptions AsNamed = new();

    public static IEndpointRouteBuilder MapSepApi(this IEndpointRouteBuilder app)
    {
        app.MapPost("/api/v1.0/tenants/register", async (HttpContext context) =>
        {
            var body = await JsonNode.ParseAsync(context.Request.Body) as JsonObject ?? new JsonObject();
            string tin = Text(body, "TIN");
            string domain = Text(body, "SepDomainName");
            string erpTenantId = Text(body["ERPInfo"] as JsonObject, "ERPTenantID");
            var errors = new List<object>();
            if (tin.Length == 0) errors.Add(new { Name = "TIN", Reason = "TIN is required." });
            if (domain.Length == 0) errors.Add(new { Name = "SepDomainName", Reason = "Sub-domain name is required." });
            if (erpTenantId.Length == 0) errors.Add(new { Name = "ERPTenantID", Reason = "ERP tenant ID is required." });
            if (CompaniesByTin.TryGetValue(tin, out var byTin) && !byTin.ErpTenantId.Equals(erpTenantId, StringComparison.OrdinalIgnoreCase))
                errors.Add(new { Name = "TIN", Reason = $"TIN {tin} is already registered to another tenant." });
            if (CompaniesByTin.Values.Any(c => Text(c.Request, "SepDomainName").Equals(domain, StringComparison.OrdinalIgnoreCase)
                                                && !c.ErpTenantId.Equals(erpTenantId, StringComparison.OrdinalIgnoreCase)))
                errors.Add(new { Name = "SepDomainName", Reason = $"Sub-domain {domain} is taken." });
            if (errors.Count > 0)
                return Results.Json(new { Status = "422", ValidationErrors = errors }, AsNamed, statusCode: StatusCodes.Status422UnprocessableEntity);

            // Registering the same tenant again keeps its SEP identifiers.
            var company = CompaniesByTin.AddOrUpdate(tin,
                _ => new Company(Guid.NewGuid().ToString(), erpTenantId, Guid.NewGuid().ToString(),
                                 Convert.ToBase64String(RandomNumberGenerator.GetBytes(32)), context.Request.Host.Host, body),
                (_, old) => old with { Request = body });
            return Results.Json(new
            {
                payload = new
                {
                    id = company.SepTenantId,
                    sepqrPrivateKey = company.QrPrivateKey,
                    sepUrl = $"https://{domain}.{SubmitHost(company.Host)}",
                    createdBy = company.CreatedBy,
                    successMessage = $"{Text(body, "CompanyName")} is registered with SEP as {domain}."
                }
            });
        }).RequireHost(Hosts);

        app.MapPost("/api/v1.0/tenants/recover", async (HttpContext context) =>
        {
            var body = await JsonNode.ParseAsync(context.Request.Body) as JsonObject ?? new JsonObject();
            string tin = Text(body, "TIN");
            if (!CompaniesByTin.TryGetValue(tin, out var company))
                return Results.Json(new { Status = "422", ValidationErrors = new[] { new { Name = "TIN", Reason = $"No company with TIN {tin} is registered." } } },
                                    AsNamed, statusCode: StatusCodes.Status422UnprocessableEntity);
            var r = company.Request;
            return Results.Json(new
            {
                payload = new
                {
                    ERPTenantID = company.ErpTenantId,
                    SEPTenantID = company.SepTenantId,
                    SEPCompanyName = Text(r, "CompanyName"),
                    SEPSubdomainName = Text(r, "SepDomainName"),
                    SEPCompanyTIN = Text(r, "TIN"),
                    SEPCompanyBRN = Text(r, "BRN"),
                    SEPCompanyEmail = Text(r, "Email"),
                    SEPCompanyContactNo = Text(r, "Contact"),
                    SEPCompanyAddress = Text(r, "Address"),
                    SEPEInvoiceCutOffDay = r["EInvoiceCutOffDay"]?.GetValue<int>() ?? 0,
                    Enabled = true
                }
            });
        }).RequireHost(Hosts);
        return app;
    }

    // The submission platform that goes with the API host (sepsettings.json's SEPSubmitPlatformUrl[Sandbox]).
    private static string SubmitHost(string apiHost) => apiHost.StartsWith("sandbox-") ? "sandbox-submit.sep.example" : "submit.sep.example";

    private static string Text(JsonObject? node, string name)
    {
        if (node == null) return string.Empty;
        var value = node.FirstOrDefault(p => p.Key.Equals(name, StringComparison.OrdinalIgnoreCase)).Value;
        return value is JsonValue v && v.TryGetValue<string>(out var s) ? s.Trim() : string.Empty;
    }
}
