using MediatR;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1._0.Shared.Functions;


public class CheckWelroNiaAppVersionCommand : IRequest<Envelope<CheckWelroNiaAppVersionResponse>>
{
    /// <summary>
    /// System Version from Tenant DB
    /// </summary>
    public string CurrentAppVersion { get; set; }
}

/// <summary>
/// Every path returns Ok. On any failure the result is an empty response with "" strings and false
/// flags, so callers cannot tell a failure from "no update".
/// </summary>
public class CheckWelroNiaAppVersionCommandHandler : IRequestHandler<CheckWelroNiaAppVersionCommand, Envelope<CheckWelroNiaAppVersionResponse>>
{
    private readonly IApplicationDbContext _dbContext;
    private readonly HttpClient _httpClient;
    public CheckWelroNiaAppVersionCommandHandler(
        IApplicationDbContext dbContext,
        ExceptionLogService exceptionLogService,
        HttpClient httpClient)
    {
        _dbContext = dbContext;
        _httpClient = httpClient;

    }

    public async Task<Envelope<CheckWelroNiaAppVersionResponse>> Handle(CheckWelroNiaAppVersionCommand request, CancellationToken cancellationToken)
    {
        try
        {

            // 1. GET WEB API VERSION 
            var sysDetails = await _dbContext.AcSystemTellaNex.Where(x => x.SystemDesc == "TellaNex").FirstOrDefaultAsync();
            // With no TellaNex system row, the licensing service is never called.
            if (sysDetails == null) return Envelope<CheckWelroNiaAppVersionResponse>.Result.Ok(new CheckWelroNiaAppVersionResponse());

            // The build is joined with "." rather than "+". For example, version "1.2" and build
            // "187" give "1.2.187", which CompareVersions reads as three dotted parts.
            var apiVersion = sysDetails.SystemVersion + "." + sysDetails.SystemBuildNumber;

            // 2. CALL API TO OTA VERSION 
            // WEBAPI ENDPOINT
            string apiUrl = "https://license-portal.example/api/v1.0/Logs/CheckSysUpdate";

            // REQUEST BODY
            var requestBody = new CheckWelroNiaAppVersionRequestLW
            {
                SystemVersion = request.CurrentAppVersion,
                WebAPIVersion = apiVersion,
                SystemType = "SmartWelroNiaApp2.0"
            };

            // SERIALIZE TO JSON
            var jsonContent = new StringContent(
                JsonConvert.SerializeObject(requestBody),
                Encoding.UTF8,
                "application/json"
            );

            // SEND REQUEST
            var response = await _httpClient.PostAsync(apiUrl, jsonContent);

            // CHECK RESPONSE
            if (!response.IsSuccessStatusCode)
            {
                Console.WriteLine($"HTTP ERROR: {response.StatusCode}");
                // A non-success status is written only to the console.
                return Envelope<CheckWelroNiaAppVersionResponse>.Result.Ok(new CheckWelroNiaAppVersionResponse());
            }

            // GET JSON RESPONSE
            var responseJson = await response.Content.ReadAsStringAsync();

            // DESERIALIZE
            var apiResponse = JsonConvert.DeserializeObject<ApiResponseLicensePortal<CheckWelroNiaAppVersionResponse>>(responseJson);

            return  Envelope<CheckWelroNiaAppVersionResponse>.Result.Ok(apiResponse.Payload);
        }
        catch (Exception ex)
        {
            // Handle HTTP or other errors
            return Envelope<CheckWelroNiaAppVersionResponse>.Result.Ok(new CheckWelroNiaAppVersionResponse());
        }

    }

    /// <summary>
    /// Returns 0 when the app equals the latest version. It returns 1 when the app is older but the
    /// system version is at least the minimum API version, and 2 when both are older. It returns -1
    /// when the app is newer than the latest. The system comparison matters only when the app is
    /// older.
    /// </summary>
    public static int GetVersionStatus(string currentAppVersion, string latestAppVersion, string currentSystemVersion, string minApiVersion)
    {
        var appStatus = CompareVersions(currentAppVersion, latestAppVersion);
        var systemStatus = CompareVersions(currentSystemVersion, minApiVersion);
        if (appStatus == 0)
        {
            // Current App Version is Latest
            return 0;
        }
        else if (appStatus < 0)
        {
            // Current App Version is Outdated
            if (systemStatus < 0)
            {
                // Current API Version is Outdated
                return 2;
            }
            else
            {
                // API Version is Compatible
                return 1;
            }
        }

        return -1;

    }
    /// <summary>
    /// Expects "major.minor.patch+build" and returns 1, -1 or 0. Any non-numeric part makes
    /// int.Parse throw FormatException. Only the first two "+" segments are read. For example,
    /// "1.2.187+35" against "1.2.187+40" gives -1.
    /// </summary>
    public static int CompareVersions(string version1, string version2)
    {

        // Split the version to main version and build. 1.2.187+35
        string[] parts1 = version1.Split('+');
        string[] parts2 = version2.Split('+');

        // Separate version and build number
        List<int> mainVersion1 = parts1[0].Split('.').Select(int.Parse).ToList();
        List<int> mainVersion2 = parts2[0].Split('.').Select(int.Parse).ToList();

        // Ensure both lists have the same length (1.1.1.1 vs 1.1.1)
        while (mainVersion1.Count < mainVersion2.Count) mainVersion1.Add(0);
        while (mainVersion2.Count < mainVersion1.Count) mainVersion2.Add(0);

        // Compare each part of the version
        for (int i = 0; i < mainVersion1.Count; i++)
        {
            if (mainVersion1[i] > mainVersion2[i]) return 1;  // version1 greater
            if (mainVersion1[i] < mainVersion2[i]) return -1; // version1 smaller
        }

        // Compare build numbers if versions are same
        int build1 = parts1.Length > 1 ? int.Parse(parts1[1]) : 0;
        int build2 = parts2.Length > 1 ? int.Parse(parts2[1]) : 0;

        if (build1 > build2) return 1;
        if (build1 < build2) return -1;

        return 0; // Both are equal
    }
}
