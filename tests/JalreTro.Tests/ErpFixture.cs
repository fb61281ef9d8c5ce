using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text;
using System.Text.Json;
using JalreTro.WebAPI;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace JalreTro.Tests;

/// <summary>
/// Runs the API and, through its own routes, creates a tenant whose ERP configuration points at the ERP stand-in
/// database (GalsaRoDemo, loaded by stubs/GalsaRo on the same server as the project's database), and a WelroNia
/// connection for company HQ on that configuration. Names are unique per fixture.
/// </summary>
public sealed class ErpFixture : IAsyncLifetime
{
    public const string ErpDatabase = "GalsaRoDemo";
    public const string ErpCompany = "HQ";

    private readonly WebApplicationFactory<Program> _factory = new();

    public HttpClient Client { get; }
    public string Token { get; private set; } = "";
    public string TenantId { get; private set; } = "";
    public string ConfigurationId { get; } = Guid.NewGuid().ToString();
    public string ConnectionId { get; private set; } = "";
    /// <summary>The plain ERP connection string (its Base64 form is what the configuration stores).</summary>
    public string ErpConnectionString { get; private set; } = "";
    /// <summary>The project's database, as the API is configured.</summary>
    public string SharedConnectionString { get; private set; } = "";

    public ErpFixture() => Client = _factory.CreateClient();

    public async Task InitializeAsync()
    {
        var signIn = await Client.PostAsJsonAsync("/api/v1.0/Functions/GetAccessWebToken",
            new { email = "admin@jalretro.local", password = "Admin@12345", compatibleVersion = "2025.4 Build 0001" });
        Token = (await signIn.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("payload").GetProperty("accessToken").GetString()!;

        SharedConnectionString = _factory.Services.GetRequiredService<IConfiguration>().GetConnectionString("MultiTenantSharedDbConnection")!;
        var shared = new SqlConnectionStringBuilder(SharedConnectionString);
        ErpConnectionString = $"Server={shared.DataSource};Database={ErpDatabase};User Id={shared.UserID};Password={shared.Password};Encrypt=False;TrustServerCertificate=True;";

        var tenant = await Payload(await Post("/api/v1.0/Tenants/CreateTenant", new
        {
            subdomainName = "erp" + Guid.NewGuid().ToString("N")[..8],
            enabled = true,
            galsaroConfigs = new[]
            {
                new
                {
                    id = ConfigurationId, galsaroDesc = "ERP stand-in", dbServerFullName = shared.DataSource,
                    galsaroConStr = Convert.ToBase64String(Encoding.UTF8.GetBytes(ErpConnectionString)),
                    galsaroUsername = shared.UserID, galsaroPwd = shared.Password, databaseName = ErpDatabase
                }
            }
        }));
        TenantId = tenant.GetProperty("id").GetString()!;

        var connection = await Payload(await Post("/api/v1.0/WelroNia/CreateSysSetup", new { galsaRoConfigurationID = ConfigurationId, companyID = ErpCompany }));
        ConnectionId = connection.GetProperty("id").GetString()!;
    }

    /// <summary>POSTs a JSON body with the administrator's token.</summary>
    public Task<HttpResponseMessage> Post(string route, object body)
    {
        var request = new HttpRequestMessage(HttpMethod.Post, route) { Content = JsonContent.Create(body) };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token);
        return Client.SendAsync(request);
    }

    /// <summary>The envelope's payload; fails with the body when the call did not succeed.</summary>
    public static async Task<JsonElement> Payload(HttpResponseMessage response)
    {
        var body = await response.Content.ReadAsStringAsync();
        if (!response.IsSuccessStatusCode)
            throw new InvalidOperationException($"{response.RequestMessage?.RequestUri} gave {(int)response.StatusCode}: {body}");
        return JsonDocument.Parse(body).RootElement.GetProperty("payload");
    }

    public Task DisposeAsync()
    {
        _factory.Dispose();
        return Task.CompletedTask;
    }
}
