// Stand-in for the SmartSEPRestClient library of the e-invoice platform's maker, which no registry serves: only the members this project calls.
// It talks HTTP to the certificate portal at the base URL it is given:
//   POST {baseUrl}/api/auth/token                         JSON {"email","password"}          -> {"payload":{"accessToken"}}
//   GET  {baseUrl}/api/certificate/einvoice?isSandbox=..  Authorization: Bearer {accessToken} -> {"payload":{certificate info}}
// A reply that is empty or not JSON gives null; a reply without a payload gives a response whose payload is null.
using System.Net.Http.Headers;
using System.Net.Http.Json;
using System.Text.Json;
using SmartSEPRestClient.Model.Jsons;

namespace SmartSEPRestClient.SmartSEPRestClient;

public class SmartSEPRestClient
{
    private static readonly HttpClient Http = new();
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly string _baseUrl;

    public SmartSEPRestClient(string baseUrl)
    {
        _baseUrl = baseUrl;
    }

    public async Task<SEPApiResponse<SEPAccessToken>?> GetAccessTokenAsync(string email, string password)
    {
        using var request = new HttpRequestMessage(HttpMethod.Post, BuildUrl("api/auth/token"))
        {
            Content = JsonContent.Create(new { email, password })
        };
        return await SendAsync<SEPAccessToken>(request);
    }

    public async Task<SEPApiResponse<SEPCertificateInfo>?> GetCertificateInfoAsync(bool isSandbox, string accessToken)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, BuildUrl("api/certificate/einvoice?isSandbox=" + (isSandbox ? "true" : "false")));
        request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", accessToken);
        return await SendAsync<SEPCertificateInfo>(request);
    }

    private string BuildUrl(string relativePath)
    {
        return (_baseUrl ?? string.Empty).TrimEnd('/') + "/" + relativePath;
    }

    private static async Task<SEPApiResponse<T>?> SendAsync<T>(HttpRequestMessage request)
    {
        using HttpResponseMessage response = await Http.SendAsync(request);
        string body = await response.Content.ReadAsStringAsync();
        if (string.IsNullOrWhiteSpace(body))
        {
            return null;
        }

        try
        {
            return JsonSerializer.Deserialize<SEPApiResponse<T>>(body, JsonOptions);
        }
        catch (JsonException)
        {
            return null;
        }
    }
}
