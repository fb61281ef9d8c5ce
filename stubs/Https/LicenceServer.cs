// Part of the HTTPS stand-in: stands in for the maker's licence server (api.license.example, license-portal.example).
// It always refuses: every call to those hosts, whatever its route, gets 403 Forbidden, which the callers
// (GetWelroNiaAppVersionList, GetWelroNiaAppLatestVersion, CheckWelroNiaAppVersion) treat as a failed call.
namespace HttpsStandIn;

public static class LicenceServer
{
    public static readonly string[] Hosts = { "api.license.example", "license-portal.example" };

    public static IEndpointRouteBuilder MapLicenceServer(this IEndpointRouteBuilder app)
    {
        app.Map("{**path}", (HttpContext context) => Results.Json(
                new { message = $"{context.Request.Method} {context.Request.Path}: refused, no licence is served here" },
                statusCode: StatusCodes.Status403Forbidden))
            .RequireHost(Hosts);
        return app;
    }
}
