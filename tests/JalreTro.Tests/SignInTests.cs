/*
 * Starts the API in-process and exercises sign-in through GetAccessWebToken: a valid token opening
 * the current user, creating and listing a role, a wrong password, a client version ahead of the
 * server, and a call with no token. All tests of the class share one ApiFixture, so they run
 * against one started program and one database; a random suffix keeps the created role name
 * distinct between runs.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using JalreTro.WebAPI;
using Microsoft.AspNetCore.Mvc.Testing;

namespace JalreTro.Tests;

/// <summary>
/// Runs the API as Program joins it, on the SQL Server stand-in that CI starts on 127.0.0.1,14330.
/// </summary>
public sealed class ApiFixture : IDisposable
{
    /// <summary>
    /// One program per test class that takes this fixture; disposing the fixture stops it.
    /// </summary>
    private readonly WebApplicationFactory<Program> _factory = new();

    public ApiFixture() => Client = _factory.CreateClient();

    public HttpClient Client { get; }

    public IServiceProvider Services => _factory.Services;

    public void Dispose() => _factory.Dispose();
}

public class SignInTests : IClassFixture<ApiFixture>
{
    private const string SignInRoute = "/api/v1.0/Functions/GetAccessWebToken";
    private readonly HttpClient _client;

    public SignInTests(ApiFixture api)
    {
        _client = api.Client;
    }

    [Fact]
    public async Task The_administrator_signs_in_and_the_token_opens_the_current_user()
    {
        var signIn = await _client.PostAsJsonAsync(SignInRoute,
            new { email = "admin@jalretro.local", password = "Admin@12345", compatibleVersion = "2025.4 Build 0001" });
        Assert.Equal(HttpStatusCode.OK, signIn.StatusCode);
        // The token comes from the envelope's payload and is sent as a bearer header on the next
        // request.
        var token = (await signIn.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("payload").GetProperty("accessToken").GetString();

        var request = new HttpRequestMessage(HttpMethod.Get, "/api/v1.0/account/Manage/GetCurrentUser");
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        var currentUser = await _client.SendAsync(request);

        Assert.Equal(HttpStatusCode.OK, currentUser.StatusCode);
        var payload = (await currentUser.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("payload");
        Assert.Equal("admin@jalretro.local", payload.GetProperty("email").GetString());
    }

    [Fact]
    public async Task A_role_created_by_the_administrator_is_listed_with_its_creator()
    {
        var signIn = await _client.PostAsJsonAsync(SignInRoute,
            new { email = "admin@jalretro.local", password = "Admin@12345", compatibleVersion = "2025.4 Build 0001" });
        var token = (await signIn.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("payload").GetProperty("accessToken").GetString();
        // A random six-hex-character suffix makes the name new, so Single below finds just the
        // role created here.
        var name = "Clerk" + Guid.NewGuid().ToString("N")[..6];

        var created = await _client.SendAsync(WithToken(HttpMethod.Post, "/api/v1.0/identity/Roles/CreateRole", token, new { name }));
        var listed = await _client.SendAsync(WithToken(HttpMethod.Post, "/api/v1.0/identity/Roles/GetRoleList", token, new { }));

        Assert.Equal(HttpStatusCode.OK, created.StatusCode);
        var roles = (await listed.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("payload").GetProperty("roles");
        // Single fails if the name is missing or listed twice.
        var role = roles.EnumerateArray().Single(r => r.GetProperty("name").GetString() == name);
        Assert.False(string.IsNullOrEmpty(role.GetProperty("createdBy").GetString()));

        // the administrator holds Admin, so the role list marks it as one that can't be deleted
        var withUsers = await _client.SendAsync(WithToken(HttpMethod.Post, "/api/v1.0/identity/Roles/GetRoles", token, new { searchText = "Admin" }));
        // GetRoles pages its result, so the roles sit under an items array, unlike GetRoleList.
        var items = (await withUsers.Content.ReadFromJsonAsync<JsonElement>()).GetProperty("payload").GetProperty("roles").GetProperty("items");
        Assert.True(items.EnumerateArray().Single(r => r.GetProperty("name").GetString() == "Admin").GetProperty("isNotAllowDelete").GetBoolean());
    }

    /// <summary>
    /// Builds the request without sending it; a null token still sets the Bearer scheme, with no
    /// parameter.
    /// </summary>
    private static HttpRequestMessage WithToken(HttpMethod method, string route, string? token, object body)
    {
        var request = new HttpRequestMessage(method, route) { Content = JsonContent.Create(body) };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        return request;
    }

    [Fact]
    public async Task A_wrong_password_gives_the_error_envelope_and_no_token()
    {
        var signIn = await _client.PostAsJsonAsync(SignInRoute,
            new { email = "admin@jalretro.local", password = "Wrong@12345", compatibleVersion = "2025.4 Build 0001" });

        // A failed login comes back with status 500, and its envelope carries errorMessage with no
        // payload property.
        Assert.Equal(HttpStatusCode.InternalServerError, signIn.StatusCode);
        var body = await signIn.Content.ReadFromJsonAsync<JsonElement>();
        Assert.Equal("Invalid login attempt.", body.GetProperty("errorMessage").GetString());
        Assert.False(body.TryGetProperty("payload", out _));
    }

    [Fact]
    public async Task A_client_newer_than_the_server_is_refused()
    {
        // Same credentials as a successful sign-in, with only the compatible version changed, so
        // the 400 comes from the version alone.
        var signIn = await _client.PostAsJsonAsync(SignInRoute,
            new { email = "admin@jalretro.local", password = "Admin@12345", compatibleVersion = "2025.5 Build 0001" });

        Assert.Equal(HttpStatusCode.BadRequest, signIn.StatusCode);
    }

    [Fact]
    public async Task The_current_user_route_needs_a_token()
    {
        var currentUser = await _client.GetAsync("/api/v1.0/account/Manage/GetCurrentUser");

        // Sent with no Authorization header, unlike the bearer requests above.
        Assert.Equal(HttpStatusCode.Unauthorized, currentUser.StatusCode);
    }
}
