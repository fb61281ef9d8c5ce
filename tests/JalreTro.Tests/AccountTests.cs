/*
 * Drives the account, identity, tenant and file-upload routes of the API through the fixture's
 * HTTP client and asserts on the JSON each one returns. Most calls go through Send, which adds the
 * versioned route prefix and a bearer token when one is given. Send then passes the response to
 * Payload, which checks the status code and unwraps a top-level payload property. Tokens come from
 * the web-token route via Token. Users other than the administrator are made by NewUser through
 * the application's user manager. Each test names its own users, groups, roles and tenants with
 * Unique, and MailTo reads mails back from a folder named by an environment variable.
 */
using System.Net;
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using System.Text.RegularExpressions;
using JalreTro.Application.Common.Managers;
using JalreTro.Domain.Entities.Identity;
using Microsoft.Extensions.DependencyInjection;

namespace JalreTro.Tests;

/// <summary>
/// Accounts and administration (users, login, forgot password) through the API. Users other than the
/// administrator are made with the program's own user manager, as no route creates one.
/// </summary>
public class AccountTests(ApiFixture api) : IClassFixture<ApiFixture>
{
    /// <summary>
    /// Shared password for every user NewUser creates, and the default of Token, so a test can log
    /// in a user it has just made without passing a password.
    /// </summary>
    private const string Password = "Clerk@12345";

    [Fact]
    public async Task GetAccessToken_lists_the_tenant_ERP_database_that_cannot_be_opened()
    {
        // The tenant's ERP connection string is base64-encoded UTF-8 that points at port 1 with a
        // two-second connect timeout, so opening that database is expected to fail. The
        // access-token reply must still carry a token and must name the database in
        // failedDatabases.
        var admin = await AdminToken();
        var database = "Erp" + Unique();
        var conStr = Convert.ToBase64String(System.Text.Encoding.UTF8.GetBytes($"Server=127.0.0.1,1;Database={database};User Id=sa;Password=x;Encrypt=False;Connect Timeout=2"));
        await Send(HttpMethod.Post, "Tenants/CreateTenant", admin, new { subdomainName = "t" + Unique(), enabled = true, galsaroConfigs = new[] { new { galsaroDesc = "ERP", galsaroConStr = conStr, databaseName = database } } });

        // Calls the GetAccessToken route rather than the GetAccessWebToken route that Token uses,
        // and sends no bearer token.
        var token = await Send(HttpMethod.Post, "Functions/GetAccessToken", null, new { email = "admin@jalretro.local", password = "Admin@12345", compatibleVersion = "2025.4 Build 0001" });

        Assert.False(string.IsNullOrEmpty(token.GetProperty("accessToken").GetString()));
        Assert.Contains(database, token.GetProperty("failedDatabases").EnumerateArray().Select(d => d.GetString()));
    }

    [Fact]
    public async Task a_user_updates_the_profile_and_changes_the_password_only_with_the_current_one()
    {
        var email = await NewUser();
        var token = await Token(email);

        await Send(HttpMethod.Put, "account/Manage/UpdateUserProfile", token, new { name = "Ann", surname = "Lee", phoneNumber = "0123" });
        // The wrong old password must be refused with 400 before the right one is accepted.
        await Send(HttpMethod.Post, "account/Manage/ChangePassword", token, new { oldPassword = "Wrong@12345", newPassword = "Newer@12345", confirmPassword = "Newer@12345" }, HttpStatusCode.BadRequest);
        await Send(HttpMethod.Post, "account/Manage/ChangePassword", token, new { oldPassword = Password, newPassword = "Newer@12345", confirmPassword = "Newer@12345" });

        // A fresh token is taken with the new password, which proves the change took effect. The
        // same read also proves that the earlier profile update was stored.
        var user = await Send(HttpMethod.Get, "account/Manage/GetCurrentUser", await Token(email, "Newer@12345"));
        Assert.Equal("Ann Lee", $"{user.GetProperty("name")} {user.GetProperty("surname")}");
    }

    [Fact]
    public async Task an_email_change_is_confirmed_with_the_code_mailed_to_the_new_address()
    {
        var email = await NewUser();
        var newEmail = "new" + Unique() + "@jalretro.local";
        // ChangeEmail mails a code to the new address. MailTo pulls the user id and code from that
        // mail, and the confirmation is then sent with no token at all.
        await Send(HttpMethod.Post, "account/Manage/ChangeEmail", await Token(email), new { email = newEmail });

        var (userId, code) = await MailTo(newEmail);
        await Send(HttpMethod.Put, "account/Manage/ConfirmEmailChange", null, new { userId, email = newEmail, code });

        var user = await Send(HttpMethod.Get, "account/Manage/GetCurrentUser", await Token(newEmail));
        // After confirmation the user logs in under the new address and userName equals it, so the
        // user name follows the confirmed email.
        Assert.Equal(newEmail, user.GetProperty("userName").GetString());
    }

    [Fact]
    public async Task the_verification_code_shown_grants_only_the_rights_of_the_users_group()
    {
        // NewUser puts the user in the ADMIN group by default, and that group decides which
        // access-right codes the verification code passes.
        var email = await NewUser();
        var token = await Token(email);
        var code = (await Send(HttpMethod.Post, "account/Manage/RefreshVerificationCode", token, new { })).GetProperty("newVerificationCode").GetString();

        var shown = await Send(HttpMethod.Post, "account/Manage/ShowVerificationCode", token, new { email, password = Password, accessRightCode = "" });
        // The code from RefreshVerificationCode must pass for Users.DELETE and fail for
        // Users.PRINT.
        var granted = await Send(HttpMethod.Post, "account/Manage/VerifyAccessRightByCode", token, new { verificationCode = code, accessRightCode = "Users.DELETE" });
        var refused = await Send(HttpMethod.Post, "account/Manage/VerifyAccessRightByCode", token, new { verificationCode = code, accessRightCode = "Users.PRINT" });

        Assert.Equal(code, shown.GetProperty("id").GetString());
        Assert.True(granted.GetProperty("isSuccess").GetBoolean());
        Assert.False(refused.GetProperty("isSuccess").GetBoolean());
        // The user's own rights must include an allowed entry for the Users object.
        Assert.Contains((await Send(HttpMethod.Get, "account/Manage/GetMyAccessRights", token)).GetProperty("accessRights").EnumerateArray(),
            r => r.GetProperty("objectID").GetString() == "Users" && r.GetProperty("isAllow").GetBoolean());
    }

    [Fact]
    public async Task roles_are_created_refused_twice_updated_with_permissions_and_deleted()
    {
        var admin = await AdminToken();
        var (first, second) = ("Role" + Unique(), "Role" + Unique());
        // The id of the first role is kept for the update, the permission read, the delete and the
        // final 404 check.
        var id = (await Send(HttpMethod.Post, "identity/Roles/CreateRole", admin, new { name = first })).GetProperty("id").GetString();
        await Send(HttpMethod.Post, "identity/Roles/CreateRole", admin, new { name = second });
        // A second create with the same name is refused with 400.
        await Send(HttpMethod.Post, "identity/Roles/CreateRole", admin, new { name = first }, HttpStatusCode.BadRequest);

        // UpdateRole sets the permission list to a single name, and GetRolePermissions must then
        // return exactly that name.
        await Send(HttpMethod.Put, "identity/Roles/UpdateRole", admin, new { id, name = first, selectedPermissions = new[] { "Common.Users.ACCESS" } });
        var permissions = await Send(HttpMethod.Post, "identity/Roles/GetRolePermissions", admin, new { roleId = id });
        // The role list is read before the delete, so both new roles must still be in it.
        var roles = await Send(HttpMethod.Post, "identity/Roles/GetRoleList", admin, new { });
        await Send(HttpMethod.Delete, $"identity/Roles/DeleteRole?id={id}", admin);

        Assert.Equal(["Common.Users.ACCESS"], permissions.GetProperty("selectedPermissions").EnumerateArray().Select(p => p.GetProperty("name").GetString()));
        // Superset lets the list hold other roles besides the two made here.
        Assert.Superset(new HashSet<string?> { first, second }, roles.GetProperty("roles").EnumerateArray().Select(r => r.GetProperty("name").GetString()).ToHashSet());
        await Send(HttpMethod.Post, "identity/Roles/GetRole", admin, new { id }, HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task user_group_rights_are_flipped_by_row_and_a_duplicate_or_empty_name_refused()
    {
        var admin = await AdminToken();
        var (first, second) = ("G" + Unique(), "G" + Unique());
        // Group allows StockTake and denies StockTransfer, both for the ACCESS action.
        await Send(HttpMethod.Post, "identity/UserGroups/CreateUserGroup", admin, Group(first, "StockTake"));
        await Send(HttpMethod.Post, "identity/UserGroups/CreateUserGroup", admin, Group(second, "StockTake"));
        // A lower-cased copy of an existing name is refused with 400, so the duplicate check on
        // group ids ignores case.
        await Send(HttpMethod.Post, "identity/UserGroups/CreateUserGroup", admin, Group(first.ToLower(), "StockTake"), HttpStatusCode.BadRequest);
        // An empty desc together with an empty rights list gives 422.
        await Send(HttpMethod.Post, "identity/UserGroups/CreateUserGroup", admin, new { id = "G" + Unique(), desc = "", accessRights = Array.Empty<object>() }, HttpStatusCode.UnprocessableEntity);

        // Every row of the first group's rights is sent back under its row id with isAllow
        // inverted. The assertion afterwards expects StockTransfer to be the only allowed object,
        // so the denied row became allowed and StockTake became denied.
        var flipped = (await Send(HttpMethod.Post, "identity/UserGroups/GetUserGroupAccessRights", admin, new { userGroupId = first })).GetProperty("accessRights")
            .EnumerateArray().Select(r => new { id = r.GetProperty("id").GetString(), isAllow = !r.GetProperty("isAllow").GetBoolean() }).ToArray();
        await Send(HttpMethod.Put, "identity/UserGroups/UpdateUserGroup", admin, new { id = first, desc = first, accessRights = flipped });
        var rights = await Send(HttpMethod.Post, "identity/UserGroups/GetUserGroupAccessRights", admin, new { userGroupId = first });
        var list = await Send(HttpMethod.Post, "identity/UserGroups/GetUserGroupList", admin, new { });
        // GetUserGroups is called only to check that it answers 200.
        await Send(HttpMethod.Post, "identity/UserGroups/GetUserGroups", admin, new { });
        await Send(HttpMethod.Delete, $"identity/UserGroups/DeleteUserGroup?id={second}", admin);

        Assert.Equal(["StockTransfer"], rights.GetProperty("accessRights").EnumerateArray().Where(r => r.GetProperty("isAllow").GetBoolean()).Select(r => r.GetProperty("objectID").GetString()));
        Assert.Contains(first, list.GetProperty("userGroupList").EnumerateArray().Select(g => g.GetProperty("id").GetString()));
        // The second group was deleted, so fetching it now gives 404.
        await Send(HttpMethod.Post, "identity/UserGroups/GetUserGroup", admin, new { id = second }, HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task a_restricted_group_sees_only_its_menu_entry_and_is_refused_the_user_list()
    {
        var admin = await AdminToken();
        var group = "G" + Unique();
        // This group's only allowed right is ACCESS on StockAdjustment.
        await Send(HttpMethod.Post, "identity/UserGroups/CreateUserGroup", admin, Group(group, "StockAdjustment"));
        var clerk = await Token(await NewUser(group));

        var adminMenu = await Send(HttpMethod.Post, "identity/UserGroups/GetNavMenu", admin, new { });
        var clerkMenu = await Send(HttpMethod.Post, "identity/UserGroups/GetNavMenu", clerk, new { });

        Assert.Contains("Common.Users", adminMenu.GetProperty("menuItems").EnumerateArray().Select(i => i.GetProperty("id").GetString()));
        // The clerk's menu must hold exactly the entry for the one allowed object, while the
        // administrator's menu includes Common.Users.
        Assert.Equal(["Integration.StockAdjustment"], clerkMenu.GetProperty("menuItems").EnumerateArray().Select(i => i.GetProperty("id").GetString()));
        // Without a Users right, the clerk is answered 403 on the user list.
        await Send(HttpMethod.Post, "identity/Users/GetUsers", clerk, new { }, HttpStatusCode.Forbidden);
    }

    [Fact]
    public async Task tenants_are_created_with_their_ERP_configuration_updated_and_deleted()
    {
        var admin = await AdminToken();
        var (first, second) = ("t" + Unique(), "t" + Unique());
        var config = new { galsaroDesc = "ERP", galsaroConStr = "eA==", databaseName = "ErpA" };
        // The first tenant is created with one ERP configuration and the second with none. The id
        // of the first is kept for the reads, the update and the delete.
        var id = (await Send(HttpMethod.Post, "Tenants/CreateTenant", admin, new { subdomainName = first, enabled = true, galsaroConfigs = new[] { config } })).GetProperty("id").GetString();
        await Send(HttpMethod.Post, "Tenants/CreateTenant", admin, new { subdomainName = second, enabled = true });
        // A repeated subdomain name is refused with 400.
        await Send(HttpMethod.Post, "Tenants/CreateTenant", admin, new { subdomainName = first, enabled = true }, HttpStatusCode.BadRequest);

        // The configuration's id is read back so that the update edits this configuration in
        // place.
        var configId = (await Send(HttpMethod.Post, "Tenants/GetTenant", admin, new { id })).GetProperty("galsaroConfigs")[0].GetProperty("id").GetString();
        await Send(HttpMethod.Put, "Tenants/UpdateTenant", admin, new { id, subdomainName = first + "b", enabled = true, galsaroConfigs = new[] { new { id = configId, galsaroDesc = "ERP B", galsaroConStr = "eA==", databaseName = "ErpB" } } });
        // The tenant is read after the update and before it is deleted.
        var tenant = await Send(HttpMethod.Post, "Tenants/GetTenant", admin, new { id });
        await Send(HttpMethod.Delete, $"Tenants/DeleteTenant?id={id}", admin);
        // A page size of 1000 is asked for so that one page lists the tenants. The renamed tenant
        // must be gone from it and the second tenant still present.
        var names = (await Send(HttpMethod.Post, "Tenants/GetTenants", admin, new { rowsPerPage = 1000 })).GetProperty("tenants").GetProperty("items").EnumerateArray().Select(t => t.GetProperty("subdomainName").GetString()).ToList();

        Assert.Equal("ERP B", tenant.GetProperty("galsaroConfigs")[0].GetProperty("galsaroDesc").GetString());
        Assert.Contains(second, names);
        Assert.DoesNotContain(first + "b", names);
    }

    [Fact]
    public async Task an_uploaded_profile_picture_is_kept_and_read_back_as_the_avatar()
    {
        var token = await Token(await NewUser());
        // Builds the multipart form by hand, because Send only sends JSON bodies. The file part
        // carries four bytes under the form field "file", with a unique name.
        var form = new MultipartFormDataContent { { new ByteArrayContent([0x89, 0x50, 0x4E, 0x47]), "file", $"{Unique()}.png" } };
        var request = new HttpRequestMessage(HttpMethod.Post, "/api/v1.0/FileUpload/UploadFile") { Content = form };
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        // The returned fileUri must serve back the same bytes before it is used as the avatar.
        var uri = (await Payload(await api.Client.SendAsync(request), HttpStatusCode.OK)).GetProperty("fileUri").GetString();
        Assert.Equal([0x89, 0x50, 0x4E, 0x47], await api.Client.GetByteArrayAsync(uri));

        await Send(HttpMethod.Put, "account/Manage/UpdateUserAvatar", token, new { avatarUri = uri });

        Assert.Equal(uri, (await Send(HttpMethod.Get, "account/Manage/GetUserAvatar", token)).GetProperty("avatarUri").GetString());
    }

    [Fact]
    public async Task Users_are_listed_updated_linked_to_ERP_users_and_deleted()
    {
        var admin = await AdminToken();
        var email = await NewUser();
        // A second user gives the search text something to leave out. The first item returned is
        // taken as the user being searched for.
        await NewUser();
        var users = await Send(HttpMethod.Post, "identity/Users/GetUsers", admin, new { searchText = email });
        var user = users.GetProperty("users").GetProperty("items")[0];
        var id = user.GetProperty("id").GetString();

        // An empty name, sent with a made-up concurrency stamp, is rejected with 422.
        await Send(HttpMethod.Put, "identity/Users/UpdateUser", admin, new { id, email, name = "", assignedUserGroupId = "ADMIN", concurrencyStamp = "x" }, HttpStatusCode.UnprocessableEntity);
        var stamp = await Stamp(email);
        // This update sends the stored ConcurrencyStamp that Stamp read from the user manager.
        await Send(HttpMethod.Put, "identity/Users/UpdateUser", admin, new { id, email, name = "Bo", assignedUserGroupId = "ADMIN", concurrencyStamp = stamp });
        // Links one ERP user with a fresh random configuration id. The link is then read back and
        // its galsaroAcUserID must be ADMIN.
        await Send(HttpMethod.Put, "identity/LinkedGalsaroUsers/UpdateLinkedGalsaroUserList", admin, new { id, galsaroUsers = new[] { new { galsaroUserLinkID = Unique(), galsaroAcUserID = "ADMIN", galsaroConfigurationID = Guid.NewGuid().ToString() } } });
        var linked = await Send(HttpMethod.Post, "identity/LinkedGalsaroUsers/GetLinkedGalsaroUserList", admin, new { id });
        await Send(HttpMethod.Delete, $"identity/Users/DeleteUser?id={id}", admin);

        Assert.Equal(email, user.GetProperty("email").GetString());
        Assert.Equal("ADMIN", linked.GetProperty("assignedGalsaroUsers")[0].GetProperty("galsaroAcUserID").GetString());
        // A second delete of the same id gives 404.
        await Send(HttpMethod.Delete, $"identity/Users/DeleteUser?id={id}", admin, null, HttpStatusCode.NotFound);
    }

    [Fact]
    public async Task Login_from_a_device_is_logged_and_a_wrong_password_refused()
    {
        var admin = await AdminToken();
        var email = await NewUser();
        // A mobile login that carries device details. The administrator later reads this device
        // name back from the user's app login log.
        var login = await Send(HttpMethod.Post, "account/Account/Login", null, new { email, password = Password, isMobileLogin = true, deviceID = "D1", deviceName = "Scanner", appType = "WelroNia", appVersion = "1.0" });
        // The test expects the wrong-password attempt to be answered with status 500.
        await Send(HttpMethod.Post, "account/Account/Login", null, new { email, password = "Wrong@12345" }, HttpStatusCode.InternalServerError);

        // The access token nested in authResponse of the login reply is used to find the user's
        // id.
        var userId = (await Send(HttpMethod.Get, "account/Manage/GetCurrentUser", login.GetProperty("authResponse").GetProperty("accessToken").GetString())).GetProperty("id").GetString();
        var logs = await Send(HttpMethod.Post, "identity/Users/GetUserAppLoginLogs", admin, new { userID = userId, appType = "All" });

        Assert.Equal("Scanner", logs.GetProperty("appLoginLogs").GetProperty("items")[0].GetProperty("deviceName").GetString());
    }

    [Fact]
    public async Task Forgot_password_mails_a_reset_code_and_refuses_an_unknown_email()
    {
        var email = await NewUser();

        // An address that no user has gives 422.
        await Send(HttpMethod.Post, "account/Account/ForgetPassword", null, new { email = "nobody" + Unique() + "@jalretro.local" }, HttpStatusCode.UnprocessableEntity);
        await Send(HttpMethod.Post, "account/Account/ForgetPassword", null, new { email });

        // A known address gets a mail, and the Code line in it must not be empty.
        Assert.False(string.IsNullOrEmpty((await MailTo(email)).Code));
    }

    /// <summary>
    /// Gives the first 8 hex characters of a new Guid in N format (32 digits, no hyphens), for
    /// example 3f2a9c01. Emails, group ids, role names and tenant names built from it differ
    /// between tests and between runs.
    /// </summary>
    private static string Unique() => Guid.NewGuid().ToString("N")[..8];

    /// <summary>
    /// Builds a user-group body with one allowed and one denied ACCESS right. The description is
    /// the id itself.
    /// </summary>
    private static object Group(string id, string objectId, string deniedObjectId = "StockTransfer") =>
        new { id, desc = id, enablePortalLogin = true, accessRights = new[] { new { objectID = objectId, action = "ACCESS", isAllow = true }, new { objectID = deniedObjectId, action = "ACCESS", isAllow = false } } };

    /// <summary>
    /// Creates a user with a confirmed email in the administrator's tenant, in the given group,
    /// ADMIN by default, with the shared Password. The Succeeded assert stops the test if the user
    /// manager refuses the user. Returns the email, which is also the user name.
    /// </summary>
    private async Task<string> NewUser(string group = "ADMIN")
    {
        // The user manager is resolved from a scope created here, which is disposed when the
        // method returns.
        using var scope = api.Services.CreateScope();
        var users = scope.ServiceProvider.GetRequiredService<ApplicationUserManager>();
        var email = "u" + Unique() + "@jalretro.local";
        var user = new ApplicationUser { UserName = email, Email = email, EmailConfirmed = true, Name = "User", AcTellaNexUserGroupID = group, TenantId = (await users.FindByNameAsync("admin@jalretro.local"))!.TenantId };
        Assert.True((await users.CreateAsync(user, Password)).Succeeded);
        return email;
    }

    private async Task<string?> Stamp(string email)
    {
        using var scope = api.Services.CreateScope();
        // UpdateUser needs this stamp to accept an update. The null-forgiving operator assumes the
        // user exists.
        return (await scope.ServiceProvider.GetRequiredService<ApplicationUserManager>().FindByNameAsync(email))!.ConcurrencyStamp;
    }

    private Task<string> AdminToken() => Token("admin@jalretro.local", "Admin@12345");

    /// <summary>
    /// Logs in through GetAccessWebToken without a bearer token and returns accessToken from the
    /// unwrapped payload. A status other than 200 fails the test inside Payload.
    /// </summary>
    private async Task<string> Token(string email, string password = Password) =>
        (await Send(HttpMethod.Post, "Functions/GetAccessWebToken", null, new { email, password, compatibleVersion = "2025.4 Build 0001" })).GetProperty("accessToken").GetString()!;

    private async Task<JsonElement> Send(HttpMethod method, string route, string? token, object? body = null, HttpStatusCode expected = HttpStatusCode.OK)
    {
        // A JSON body is attached only when one is given; the GET and DELETE calls pass none.
        var request = new HttpRequestMessage(method, "/api/v1.0/" + route) { Content = body == null ? null : JsonContent.Create(body) };
        if (token != null)
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", token);
        // The expected status is 200 unless the caller names another one.
        return await Payload(await api.Client.SendAsync(request), expected);
    }

    private static async Task<JsonElement> Payload(HttpResponseMessage response, HttpStatusCode expected)
    {
        var text = await response.Content.ReadAsStringAsync();
        // The failure message carries the URI, the numeric status and the raw body, so a wrong
        // status shows the server's reason.
        Assert.True(response.StatusCode == expected, $"{response.RequestMessage!.RequestUri}: {(int)response.StatusCode} {text}");
        // An empty reply yields a default JsonElement, whose ValueKind is Undefined. The next line
        // returns it unchanged.
        var body = text.Length == 0 ? default : JsonDocument.Parse(text).RootElement;
        // A reply such as {"payload": {...}} gives back the inner value. Any other object, or any
        // non-object, is returned whole.
        return body.ValueKind == JsonValueKind.Object && body.TryGetProperty("payload", out var payload) ? payload : body;
    }

    /// <summary>The user id and code of the last mail to the address in the SMTP stand-in's folder (quoted-printable body).</summary>
    private static async Task<(string UserId, string Code)> MailTo(string address)
    {
        // Throws at once when the folder variable is not set, instead of polling.
        var folder = Environment.GetEnvironmentVariable("JALRETRO_MAIL_DIR") ?? throw new InvalidOperationException("JALRETRO_MAIL_DIR is not set");
        // Makes up to 50 passes with a 100 ms pause after each, about five seconds in all, because
        // the mail may be written after the request has returned. Files are scanned in descending
        // name order, and the first one addressed to the recipient is used.
        for (var i = 0; i < 50; i++, await Task.Delay(100))
            foreach (var file in Directory.GetFiles(folder, "*.eml").OrderDescending())
            {
                // Reverses quoted-printable encoding. Soft line breaks (an equals sign before
                // CRLF) are dropped, then each equals sign followed by two upper-case hex digits
                // becomes that character; for example, =3D becomes an equals sign.
                var text = Regex.Replace(File.ReadAllText(file).Replace("=\r\n", ""), "=([0-9A-F]{2})", m => ((char)Convert.ToByte(m.Groups[1].Value, 16)).ToString());
                if (text.Contains($"To: {address}"))
                    return (Regex.Match(text, @"UserId: (\S+)").Groups[1].Value, Regex.Match(text, @"Code: ([\w-]+)").Groups[1].Value);
            }
        // Reached only when every pass found no mail to the address.
        throw new Xunit.Sdk.XunitException($"No mail to {address} in {folder}");
    }
}
