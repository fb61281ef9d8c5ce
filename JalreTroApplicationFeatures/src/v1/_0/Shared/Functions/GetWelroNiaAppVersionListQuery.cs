/*
 * Fetches up to 200 release log entries from the license API and tags each with a VersionStatus
 * relative to the caller's app version and the local system version. The handler reads the local
 * version, posts a fixed search request, and runs every returned item through its own
 * GetVersionStatus and CompareVersions. Unlike the latest-version handler, failures surface: a
 * missing local row or a non-success HTTP status gives BadRequest, and an exception gives
 * ServerError. An absent payload gives an empty Ok list.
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

public class GetWelroNiaAppVersionListQuery : IRequest<Envelope<GetWelroNiaAppVersionListResponse>>
{
    /// <summary>
    /// Used as the left side of every item's comparison, so it must parse in CompareVersions.
    /// </summary>
    public string CurrentAppVersion { get; set; }
}

public class GetWelroNiaAppVersionListQueryHandler : IRequestHandler<GetWelroNiaAppVersionListQuery, Envelope<GetWelroNiaAppVersionListResponse>>
{
    private readonly IApplicationDbContext _dbContext;
    private readonly HttpClient _httpClient;
    public GetWelroNiaAppVersionListQueryHandler(IApplicationDbContext dbContext, ExceptionLogService exceptionLogService, HttpClient httpClient)
    {
        _dbContext = dbContext;
        _httpClient = httpClient;
    }

    public async Task<Envelope<GetWelroNiaAppVersionListResponse>> Handle(GetWelroNiaAppVersionListQuery request, CancellationToken cancellationToken)
    {
        try
        {
            string apiUrl = "https://api.license.example/api/v1.0/Logs/GetSysUpdateLogs";

            // Only page 1 with 200 rows sorted by systemVersion descending is requested, so
            // entries beyond that are not returned, though the server's paging totals still reach
            // the caller.
            var requestBody = new GetWelroNiaAppVersionListRequestLW
            {
                SearchText = "",
                SortBy = "systemVersion DESC",
                PageNumber = 1,
                RowsPerPage = 200,
                SearchType = "SmartWelroNiaApp2.0"
            };


            // Unlike the latest-version query, a missing "TellaNex" row here is a BadRequest.
            var sysDetails = await _dbContext.AcSystemTellaNex.Where(x => x.SystemDesc == "TellaNex").FirstOrDefaultAsync();
            if (sysDetails == null)
                return Envelope<GetWelroNiaAppVersionListResponse>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.General_Settings), false);

            // Same local format as the latest-version handler: SystemVersion, a dot, then
            // SystemBuildNumber.
            string sysVersion = sysDetails.SystemVersion + '.' + sysDetails.SystemBuildNumber;

            var jsonContent = new StringContent(JsonConvert.SerializeObject(requestBody), Encoding.UTF8, "application/json");
            var response = await _httpClient.PostAsync(apiUrl, jsonContent);

            if (!response.IsSuccessStatusCode)
            {
                Console.WriteLine($"HTTP ERROR: {response.StatusCode}");
                return Envelope<GetWelroNiaAppVersionListResponse>.Result.BadRequest(string.Format(AppResources.Resource.APIError_UnknownFailureOccured), false);
            }

            var responseJson = await response.Content.ReadAsStringAsync();
            var apiResponse = JsonConvert.DeserializeObject<ApiResponseLicensePortal<LogListPayload>>(responseJson);

            // A null response, payload or log list is treated as no data rather than as an error.
            if (apiResponse != null && apiResponse.Payload != null && apiResponse.Payload.LogList != null)
            {
                foreach (var log in apiResponse.Payload.LogList.Items)
                {
                    // Each item is compared with the caller's version, so releases older than the
                    // caller get -1 and the caller's own release gets 0.
                    log.VersionStatus = GetWelroNiaAppVersionListQueryHandler.GetVersionStatus(request.CurrentAppVersion, log.SystemVersion, sysVersion, log.MinAPIVersion ?? sysVersion); // App API Version, Backend API Version, Local System API Version
                }

                return Envelope<GetWelroNiaAppVersionListResponse>.Result.Ok(apiResponse.Payload.LogList);
            }
            else
                return Envelope<GetWelroNiaAppVersionListResponse>.Result.Ok(new GetWelroNiaAppVersionListResponse());

        }
        catch (Exception err)
        {
            return Envelope<GetWelroNiaAppVersionListResponse>.Result.ServerError(err.Message, false);
        }
    }

    /// <summary>
    /// These rules must stay identical to GetWelroNiaAppLatestVersionQueryHandler.GetVersionStatus,
    /// or the two endpoints will disagree on the same release.
    /// </summary>
    public static int GetVersionStatus(string currentAppVersion, string latestAppVersion, string currentSystemVersion, string minApiVersion)
    {
        int appVersionStatus = GetWelroNiaAppVersionListQueryHandler.CompareVersions(currentAppVersion, latestAppVersion);
        // Example: app 1.3 against entry 1.4, with local 5.0 and minimum 5.1, gives -1 and then
        // -1, so the result is 2.
        int systemVersionStatus = GetWelroNiaAppVersionListQueryHandler.CompareVersions(currentSystemVersion, minApiVersion);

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
    /// Numeric dotted parts are padded with zeros, then an optional '+' build is compared; "2.0+1"
    /// is greater than "2.0", and "2.0" equals "2.0.0".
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
