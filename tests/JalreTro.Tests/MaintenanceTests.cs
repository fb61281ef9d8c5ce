/*
 * Starts the API in-process through WebApplicationFactory and checks its maintenance side: the
 * update and licence routes, the Hangfire log-clearing job, health, the dashboard hub, a second
 * start over the same database, and reloading of the job file. Every class here joins one xUnit
 * collection with parallelization disabled, so their programs start one at a time, and each class
 * gets its own fixture instance, so each starts its own program. Tests that wait on background
 * work poll through Wait.Within, and each database read is done in a fresh DI scope.
 */
using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.Json.Nodes;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Domain.Entities;
using JalreTro.WebAPI;
using Microsoft.AspNetCore.Http.Connections;
using Microsoft.AspNetCore.Mvc.Testing;
using Microsoft.AspNetCore.TestHost;
using Microsoft.AspNetCore.SignalR.Client;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;

namespace JalreTro.Tests;

/// <summary>
/// The API as Program joins it, with its services at hand to lay and read log rows.
/// </summary>
public sealed class MaintenanceFixture : IDisposable
{
    /// <summary>
    /// Built with no overrides, so this program reads the same configuration, and so the same
    /// database, as the other fixtures.
    /// </summary>
    private readonly WebApplicationFactory<Program> _factory = new();

    public MaintenanceFixture() => Client = _factory.CreateClient();

    public HttpClient Client { get; }

    /// <summary>
    /// The root provider; tests open their own scopes on it to resolve the database context.
    /// </summary>
    public IServiceProvider Services => _factory.Services;

    /// <summary>
    /// The in-memory server, whose handler carries the SignalR connections of the hub test, so no
    /// network socket is opened.
    /// </summary>
    public TestServer Server => _factory.Server;

    public void Dispose() => _factory.Dispose();
}

/// <summary>
/// Maintenance jobs, run on the SQL Server, FTP (update server) and HTTPS (licence server) stand-ins that CI starts.
/// </summary>
[Collection("Programs started alone")]
public class MaintenanceTests : IClassFixture<MaintenanceFixture>
{
    private const string Functions = "/api/v1.0/Functions/";
    private readonly MaintenanceFixture _api;
    private readonly HttpClient _client;

    public MaintenanceTests(MaintenanceFixture api)
    {
        _api = api;
        _client = api.Client;
    }

    /// <summary>
    /// Returns the parsed body whatever the status code, so callers can read either payload or
    /// errorMessage; a body that is not JSON makes the read throw.
    /// </summary>
    private async Task<JsonElement> Post(string route, object body)
    {
        var response = await _client.PostAsJsonAsync(Functions + route, body);
        return await response.Content.ReadFromJsonAsync<JsonElement>();
    }

    [Fact]
    public async Task CheckUpdate_reads_the_latest_update_and_upgrade_from_the_update_server()
    {
        var payload = (await Post("CheckUpdate", new { })).GetProperty("payload");

        Assert.Equal("2025.4 Build 0003", payload.GetProperty("latestUpdateVersion").GetString());
        Assert.Equal("2026.1 Build 0002", payload.GetProperty("latestUpgradeVersion").GetString());
    }

    [Fact]
    public async Task the_licence_server_refuses_and_each_app_version_route_answers_as_on_a_refusal()
    {
        // Kept as the raw response, unlike the two calls below, because its status code is
        // asserted.
        var list = await _client.PostAsJsonAsync(Functions + "GetWelroNiaAppVersionList", new { currentAppVersion = "2.0.1" });
        var latest = await Post("GetWelroNiaAppLatestVersion", new { currentAppVersion = "2.0.1" });
        var check = await Post("CheckWelroNiaAppVersion", new { currentAppVersion = "2.0.1" });

        Assert.Equal(HttpStatusCode.BadRequest, list.StatusCode);
        Assert.Equal("An unknown failure occurred.", (await list.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("errorMessage").GetString());
        Assert.Equal(JsonValueKind.Null, latest.GetProperty("payload").GetProperty("latestVersion").ValueKind);
        Assert.False(check.GetProperty("payload").GetProperty("isForceUpdateRequired").GetBoolean());
        Assert.Equal("", check.GetProperty("payload").GetProperty("latestSystemVersion").GetString());
    }

    [Fact]
    public async Task ClearSystemLog_triggered_from_hangfire_keeps_only_the_logs_of_today()
    {
        // Three rows around the start of today in UTC: one three days back, one a second before
        // midnight (the last moment of yesterday) and one now, spread over both log tables so the
        // job must clear each.
        var old = new SysExceptionErrorLog { ID = Guid.NewGuid(), FunctionName = "ClearSystemLogTest", CreatedBy = "test", CreatedOn = DateTime.UtcNow.Date.AddDays(-3) };
        var yesterday = new SysAPILog { ID = Guid.NewGuid(), APIType = "ClearSystemLogTest", CreatedBy = "test", CreatedOn = DateTime.UtcNow.Date.AddSeconds(-1) };
        var today = new SysExceptionErrorLog { ID = Guid.NewGuid(), FunctionName = "ClearSystemLogTest", CreatedBy = "test", CreatedOn = DateTime.UtcNow };
        using (var scope = _api.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<IApplicationDbContext>();
            db.SysExceptionErrorLogs.AddRange(old, today);
            db.SysAPILogs.Add(yesterday);
            await db.SaveChangesAsync(CancellationToken.None);
        }

        // Posts the dashboard's own trigger form, which queues the recurring job named
        // ClearSystemLog at once instead of waiting for its schedule.
        var trigger = await _client.PostAsync("/hangfire/recurring/trigger",
            new FormUrlEncodedContent(new[] { KeyValuePair.Create("jobs[]", "ClearSystemLog") }));
        Assert.True(trigger.IsSuccessStatusCode);

        // The job runs on a Hangfire worker, so this polls for up to 60 seconds until both older
        // rows are gone, opening a new scope and context on every poll.
        Assert.True(await Wait.Within(60, async () =>
        {
            using var scope = _api.Services.CreateScope();
            var db = scope.ServiceProvider.GetRequiredService<IApplicationDbContext>();
            return !await db.SysExceptionErrorLogs.AnyAsync(x => x.ID == old.ID) && !await db.SysAPILogs.AnyAsync(x => x.ID == yesterday.ID);
        }));
        // Checked only after the deletions, so the surviving row shows the cut-off lies after the
        // previous midnight, not that the job had yet to run.
        using (var scope = _api.Services.CreateScope())
        {
            var db = scope.ServiceProvider.GetRequiredService<IApplicationDbContext>();
            Assert.True(await db.SysExceptionErrorLogs.AnyAsync(x => x.ID == today.ID));
        }
    }

    [Fact]
    public async Task health_is_Healthy_and_the_hangfire_dashboard_opens()
    {
        Assert.Equal("Healthy", await _client.GetStringAsync("/health"));
        Assert.Equal(HttpStatusCode.OK, (await _client.GetAsync("/hangfire")).StatusCode);
    }
}

/// <summary>
/// Runs its classes one by one after all the others. Hangfire keeps its logger and storage process-wide, set by
/// the program started last; a second start or a sign-in of the administrator must not race another class, nor a
/// first start another first start on a fresh database.
/// </summary>
[CollectionDefinition("Programs started alone", DisableParallelization = true)]
public class ProgramsStartedAloneCollection
{
}

/// <summary>
/// Shares the serial collection with MaintenanceTests but gets its own MaintenanceFixture instance,
/// so it starts one more program.
/// </summary>
[Collection("Programs started alone")]
public class StartVersionAndHubTests : IClassFixture<MaintenanceFixture>
{
    private const string Functions = "/api/v1.0/Functions/";
    private readonly MaintenanceFixture _api;
    private readonly HttpClient _client;

    public StartVersionAndHubTests(MaintenanceFixture api)
    {
        _api = api;
        _client = api.Client;
    }

    /// <summary>
    /// Takes the client as a parameter so it can sign in against either the fixture's program or
    /// one a test starts itself.
    /// </summary>
    private async Task<string> SignIn(HttpClient client)
    {
        var signIn = await client.PostAsJsonAsync(Functions + "GetAccessWebToken",
            new { email = "admin@jalretro.local", password = "Admin@12345", compatibleVersion = "2025.4 Build 0001" });
        return (await signIn.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("payload").GetProperty("accessToken").GetString()!;
    }

    [Fact]
    public async Task CheckVersion_finds_the_started_database_at_this_build_and_sign_in_and_the_update_go_on()
    {
        // on a database of its own: the sandbox flag it sets is read by the other tests
        var shared = _api.Services.GetRequiredService<IConfiguration>().GetConnectionString("MultiTenantSharedDbConnection")!;
        // The override applies only when the configured string contains Database=JalreTro;
        // exactly, giving a JalreTroVersion database on the same server; the factory is disposed
        // when the test ends.
        using var own = new WebApplicationFactory<Program>().WithWebHostBuilder(b => b.ConfigureAppConfiguration((_, c) => c.AddInMemoryCollection(
            new Dictionary<string, string?> { ["ConnectionStrings:MultiTenantSharedDbConnection"] = shared.Replace("Database=JalreTro;", "Database=JalreTroVersion;") })));
        var client = own.CreateClient();
        var check = await client.PostAsJsonAsync(Functions + "CheckVersion", new { });
        // The token is fetched while this request is built, after CheckVersion has returned, so
        // the order is CheckVersion, sign-in, sandbox flag, version read, login and update script;
        // every assertion waits until all calls are done.
        var sandbox = await client.SendAsync(new HttpRequestMessage(HttpMethod.Post, Functions + "UpdateSystemSetting")
            { Content = JsonContent.Create(new { isSandbox = true }), Headers = { Authorization = new("Bearer", await SignIn(client)) } });
        var version = (await (await client.PostAsJsonAsync(Functions + "GetSystemVersion", new { })).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("payload");
        var login = await client.PostAsJsonAsync("/api/v1.0/account/Account/Login", new { email = "admin@jalretro.local", password = "Admin@12345" });
        var update = (await (await client.PostAsJsonAsync(Functions + "UpdateScript", new { })).Content.ReadFromJsonAsync<JsonElement>()).GetProperty("payload");

        Assert.Equal(HttpStatusCode.OK, check.StatusCode);
        var payload = (await check.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("payload");
        Assert.Equal("DatabaseAndApplicationMatch", payload.GetProperty("versionStatus").GetString());
        Assert.Equal("2025.4 Build 0001", payload.GetProperty("currentDbVersion").GetString());
        Assert.Equal("2025.4 Build 0001", payload.GetProperty("currentAppVersion").GetString());
        Assert.Equal(HttpStatusCode.OK, sandbox.StatusCode);
        Assert.True(version.GetProperty("isSandbox").GetBoolean());
        Assert.True(version.GetProperty("isUpdatedLatestVersion").GetBoolean());
        Assert.Equal(HttpStatusCode.OK, login.StatusCode);
        Assert.True(update.GetProperty("isSuccess").GetBoolean());
        Assert.Equal(0, update.GetProperty("failedResults").GetArrayLength());
    }

    [Fact]
    public async Task a_second_start_over_the_same_database_doubles_nothing_and_loses_nothing()
    {
        using var scope = _api.Services.CreateScope();
        var db = scope.ServiceProvider.GetRequiredService<IApplicationDbContext>();
        // IgnoreQueryFilters counts rows that a global query filter would hide, so the before and
        // after counts cover the whole table.
        var tenants = await db.Tenants.IgnoreQueryFilters().CountAsync();
        // A second program over the same configuration and database; CreateClient starts it, a
        // non-empty token shows it came up and answers, and disposal stops it before the recount.
        using (var second = new WebApplicationFactory<Program>())
        {
            var client = second.CreateClient();
            var token = await SignIn(client);
            Assert.False(string.IsNullOrEmpty(token));
        }

        Assert.Equal(tenants, await db.Tenants.IgnoreQueryFilters().CountAsync());
        // One TellaNex row and no repeated permission name show the second start's seeding
        // inserted no duplicates, and the known permission shows nothing was removed.
        Assert.Equal(1, await db.AcSystemTellaNex.IgnoreQueryFilters().CountAsync(x => x.SystemDesc == "TellaNex"));
        var permissions = await db.ApplicationPermissions.Select(p => p.Name).ToListAsync();
        Assert.Equal(permissions.Count, permissions.Distinct().Count());
        Assert.Contains("Common.Users.ACCESS", permissions);
    }

    [Fact]
    public async Task the_dashboard_hub_accepts_a_signed_in_client_and_refuses_one_without_a_token()
    {
        var token = await SignIn(_client);

        await using var signedIn = Hub(token);
        await signedIn.StartAsync();
        Assert.Equal(HubConnectionState.Connected, signedIn.State);

        // With a null token the connection carries no bearer header, so the hub refuses with 401
        // and StartAsync throws an HttpRequestException carrying that status.
        await using var anonymous = Hub(null);
        var refused = await Assert.ThrowsAsync<HttpRequestException>(() => anonymous.StartAsync());
        Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
    }

    private HubConnection Hub(string? token) => new HubConnectionBuilder()
        .WithUrl(new Uri(_api.Server.BaseAddress, "Hubs/DashboardHub"), options =>
        {
            // Sends every request through the in-memory server's handler; long polling is chosen
            // because it runs over ordinary HTTP requests through that handler.
            options.HttpMessageHandlerFactory = _ => _api.Server.CreateHandler();
            options.Transports = HttpTransportType.LongPolling;
            options.AccessTokenProvider = () => Task.FromResult(token);
        })
        .Build();
}

/// <summary>
/// The program this class starts is the last started, so the reload uses it, and the only one watching the file.
/// </summary>
[Collection("Programs started alone")]
public class JobConfigurationTests : IClassFixture<ApiFixture>
{
    private readonly HttpClient _client;

    public JobConfigurationTests(ApiFixture api)
    {
        _client = api.Client;
    }

    [Fact]
    public async Task a_job_disabled_in_hangfirejobs_json_leaves_the_recurring_jobs_and_comes_back_when_enabled()
    {
        // The relative path resolves against the process's current directory; the original text is
        // kept so the finally block can restore it.
        var original = await File.ReadAllTextAsync("hangfirejobs.json");
        var config = JsonNode.Parse(original)!;
        // Single throws unless exactly one job has the JobId SyncAllStockList, so a missing or
        // duplicated entry fails before the file is touched.
        config["Jobs"]!.AsArray().Single(j => (string)j!["JobId"]! == "SyncAllStockList")!["Enabled"] = false;
        try
        {
            // Confirms the job is listed before the edit, so its disappearance below follows from
            // the edit.
            Assert.Contains("SyncAllStockList", await _client.GetStringAsync("/hangfire/recurring"));
            await File.WriteAllTextAsync("hangfirejobs.json", config.ToJsonString());
            Assert.True(await Wait.Within(20, async () => !(await _client.GetStringAsync("/hangfire/recurring")).Contains("SyncAllStockList")));
        }
        finally
        {
            // Restores the file even when an assertion fails, leaving it as found for later tests
            // and runs.
            await File.WriteAllTextAsync("hangfirejobs.json", original);
        }
        // Outside the try so the job's return is awaited after the restore, relying on the same
        // file reload that removed it.
        Assert.True(await Wait.Within(20, async () => (await _client.GetStringAsync("/hangfire/recurring")).Contains("SyncAllStockList")));
    }
}

internal static class Wait
{
    /// <summary>
    /// Checks, then waits 500 ms, up to seconds × 2 times, then checks once more: Within(20, …)
    /// checks at most 41 times over about 20 seconds plus the checks' own time. It returns true at
    /// the first success and false only if the final check also fails; exceptions from the
    /// condition propagate.
    /// </summary>
    public static async Task<bool> Within(int seconds, Func<Task<bool>> condition)
    {
        for (var waited = 0; waited < seconds * 2; waited++)
        {
            if (await condition())
                return true;
            await Task.Delay(500);
        }
        return await condition();
    }
}
