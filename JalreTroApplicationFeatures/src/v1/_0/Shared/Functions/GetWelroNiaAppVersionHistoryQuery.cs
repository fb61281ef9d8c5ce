/*
 * Asks a remote license API for the newest app release and labels it relative to the caller's
 * version. The handler reads the local system version from the database, posts the caller's app
 * version, deserializes the payload, and sets VersionStatus through GetVersionStatus, which relies
 * on CompareVersions. Every failure path returns Ok with LatestVersion null: a missing local row,
 * a non-success HTTP status, or any exception. Callers therefore cannot tell an error apart from
 * having no update information.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using Microsoft.EntityFrameworkCore;
using AppResources = JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using Newtonsoft.Json;
using System.Text;
using JalreTro.Application.Common.Services;

namespace JalreTro.Application.Features.v1._0.Shared.Functions;

public class GetWelroNiaAppLatestVersionQuery : IRequest<Envelope<GetWelroNiaAppLatestVersionResponse>>
{
    /// <summary>
    /// Dotted numeric version, optionally followed by '+' and a numeric build; a part that
    /// CompareVersions cannot parse ends in the catch block.
    /// </summary>
    public string CurrentAppVersion { get; set; }
}

public class GetWelroNiaAppLatestVersionQueryHandler : IRequestHandler<GetWelroNiaAppLatestVersionQuery, Envelope<GetWelroNiaAppLatestVersionResponse>>
{
    private readonly IApplicationDbContext _dbContext;
    private readonly HttpClient _httpClient;
    public GetWelroNiaAppLatestVersionQueryHandler(IApplicationDbContext dbContext, ExceptionLogService exceptionLogService, HttpClient httpClient)
    {
        _dbContext = dbContext;
        _httpClient = httpClient;
    }

    public async Task<Envelope<GetWelroNiaAppLatestVersionResponse>> Handle(GetWelroNiaAppLatestVersionQuery request, CancellationToken cancellationToken)
    {
        try
        {
            string apiUrl = "https://api.license.example/api/v1.0/Logs/CheckLatestSysUpdateExist";

            var requestBody = new GetWelroNiaAppLatestVersionRequestLW
            {
                SystemVersion = request.CurrentAppVersion,
                SystemType = "SmartWelroNiaApp2.0"
            };


            // The local system version comes from the row whose SystemDesc is "TellaNex". If that
            // row is missing, the caller gets no version information rather than an error.
            var sysDetails = await _dbContext.AcSystemTellaNex.Where(x => x.SystemDesc == "TellaNex").FirstOrDefaultAsync();
            if (sysDetails == null)
                return Envelope<GetWelroNiaAppLatestVersionResponse>.Result.Ok(new GetWelroNiaAppLatestVersionResponse() { LatestVersion = null });

            // Builds the local version as SystemVersion, a dot, then SystemBuildNumber; for
            // example "2.1" and 7 give "2.1.7", so the build is just another dotted part in
            // CompareVersions.
            string sysVersion = sysDetails.SystemVersion + '.' + sysDetails.SystemBuildNumber;

            var jsonContent = new StringContent(JsonConvert.SerializeObject(requestBody), Encoding.UTF8, "application/json");
            var response = await _httpClient.PostAsync(apiUrl, jsonContent);

            if (!response.IsSuccessStatusCode)
            {
                Console.WriteLine($"HTTP ERROR: {response.StatusCode}");
                return Envelope<GetWelroNiaAppLatestVersionResponse>.Result.Ok(new GetWelroNiaAppLatestVersionResponse() { LatestVersion = null });
            }

            var responseJson = await response.Content.ReadAsStringAsync();
            var apiResponse = JsonConvert.DeserializeObject<ApiResponseLicensePortal<GetWelroNiaAppLatestVersionResponse>>(responseJson);

            // A null payload makes this line throw, and the catch turns that into the same null
            // result.
            if (apiResponse.Payload.LatestVersion != null)
            {
                // When the server sends no MinAPIVersion, the local version is compared with
                // itself and yields 0, so an older app gets 1 (optional), never 2.
                apiResponse.Payload.LatestVersion.VersionStatus = GetWelroNiaAppLatestVersionQueryHandler.GetVersionStatus(request.CurrentAppVersion, apiResponse.Payload.LatestVersion.SystemVersion, sysVersion, apiResponse.Payload.LatestVersion.MinAPIVersion ?? sysVersion); // App API Version, Backend API Version, Local System API Version
            }

            return Envelope<GetWelroNiaAppLatestVersionResponse>.Result.Ok(new GetWelroNiaAppLatestVersionResponse() { LatestVersion = apiResponse.Payload.LatestVersion });
        }
        catch (Exception err)
        {
            return Envelope<GetWelroNiaAppLatestVersionResponse>.Result.Ok(new GetWelroNiaAppLatestVersionResponse() { LatestVersion = null });
        }
    }

    /// <summary>
    /// Returns 0 when the app equals the latest release and -1 when it is newer. Otherwise it
    /// returns 2 if the local system is below the minimum API version, else 1. Example: app 1.0.15,
    /// latest 1.0.20, system 2.1.7 and minimum 2.2 give 2; with minimum 2.1 the result is 1.
    /// </summary>
    public static int GetVersionStatus(string currentAppVersion, string latestAppVersion, string currentSystemVersion, string minApiVersion)
    {
        int appVersionStatus = GetWelroNiaAppLatestVersionQueryHandler.CompareVersions(currentAppVersion, latestAppVersion);
        int systemVersionStatus = GetWelroNiaAppLatestVersionQueryHandler.CompareVersions(currentSystemVersion, minApiVersion);

        if (appVersionStatus == 0)
            return 0; // Latest
        else if (appVersionStatus < 0)
        {
            if (systemVersionStatus < 0)
                return 2; // Mandatory Update
            else
                return 1; // Optional Update
        }
        else
            return -1; // Beyond Verion

    }

    /// <summary>
    /// Returns 1, -1 or 0 when version1 is greater, smaller or equal. Parts compare as integers, so
    /// "1.10" beats "1.9", and missing parts count as zero, so "1.0" equals "1.0.0". int.Parse
    /// throws FormatException on an empty or non-numeric part.
    /// </summary>
    public static int CompareVersions(string version1, string version2)
    {
        // Split versions into core and suffix (if any)
        var version1Parts = version1.Split('+');
        var version2Parts = version2.Split('+');

        // Compare the core version numbers (1.0.15 vs 1.0.05)
        var v1 = version1Parts[0].Split('.').Select(int.Parse).ToList();
        var v2 = version2Parts[0].Split('.').Select(int.Parse).ToList();

        // Normalize the length of v1 and v2 by padding with zeros
        while (v1.Count < v2.Count) v1.Add(0);
        while (v2.Count < v1.Count) v2.Add(0);

        // Compare the core versions
        for (int i = 0; i < v1.Count; i++)
        {
            if (v1[i] > v2[i]) return 1;
            if (v1[i] < v2[i]) return -1;
        }

        // If core versions are equal, compare suffixes (if applicable)
        // Compare the suffix (build number) if provided
        int suffix1 = version1Parts.Length > 1 ? int.Parse(version1Parts[1]) : 0;
        int suffix2 = version2Parts.Length > 1 ? int.Parse(version2Parts[1]) : 0;

        if (suffix1 > suffix2) return 1;
        if (suffix1 < suffix2) return -1;

        // If everything is equal
        return 0;
    }
}
