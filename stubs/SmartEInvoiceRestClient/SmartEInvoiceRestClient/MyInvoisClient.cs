// Stand-in for the MyInvois client of the SmartEInvoiceRestClient library of the e-invoice platform's maker, which no registry serves: only the members this project calls.
// It talks HTTP to the e-invoice platform at the base URL it is given, on the endpoints it is given:
//   login         POST {base}{LoginAsTaxpayerSystemEndpoint | LoginAsIntermediarySystemEndpoint}, form
//                 grant_type=client_credentials, client_id, client_secret; the intermediary login adds the header
//                 "onbehalfof: {TIN}"                                    -> {"access_token","expires_in"}
//   validate TIN  GET  {base}{ValidateTaxpayerTinEndpoint}/{tin}?idType=..&idValue=..  ("{tin}" in the endpoint is
//                 replaced instead when present)
//   search TIN    GET  {base}/api/v1.0/taxpayer/search/tin?idType=..&idValue=..      -> {"tin"}
//   QR code info  GET  {base}/api/v1.0/taxpayers/qrcodeinfo/{qr text}               -> taxpayer fields
// The non-login calls send "Authorization: {tokenType} {accessToken}" when a token was given.
using System.Net.Http.Headers;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SmartEInvoiceRestClient.SmartEInvoiceRestClient;

public class MyInvoisClient
{
    private const string SearchTaxpayerTinPath = "/api/v1.0/taxpayer/search/tin";
    private const string SearchTaxpayerQRPath = "/api/v1.0/taxpayers/qrcodeinfo/";

    private static readonly HttpClient Http = new();
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private readonly string _apiBaseUrl;
    private readonly MyInvoisEndpoints _endpoints;
    private readonly string _accessToken;
    private readonly string _tokenType;

    public MyInvoisClient(string apiBaseUrl, MyInvoisEndpoints endpoints, string accessToken = "", string tokenType = "Bearer")
    {
        _apiBaseUrl = apiBaseUrl ?? string.Empty;
        _endpoints = endpoints ?? new MyInvoisEndpoints();
        _accessToken = accessToken ?? string.Empty;
        _tokenType = string.IsNullOrEmpty(tokenType) ? "Bearer" : tokenType;
    }

    // The client manager that holds a client travels as JSON (it serializes as {}); reading it back makes a
    // client with no base URL, whose calls fail until the caller builds a new one.
    [JsonConstructor]
    private MyInvoisClient() : this(string.Empty, new MyInvoisEndpoints())
    {
    }

    public Task<MyInvoisApiResponse<MyInvoisLoginResponse, MyInvoisLoginErrorResponse>> LoginAsTaxpayerSystem(MyInvoisLoginRequest loginRequest)
    {
        return LoginAsync(_endpoints.LoginAsTaxpayerSystemEndpoint, loginRequest, null);
    }

    public Task<MyInvoisApiResponse<MyInvoisLoginResponse, MyInvoisLoginErrorResponse>> LoginAsIntermediarySystem(MyInvoisLoginRequest loginRequest, string onBehalfOf)
    {
        return LoginAsync(_endpoints.LoginAsIntermediarySystemEndpoint, loginRequest, onBehalfOf ?? string.Empty);
    }

    public Task<MyInvoisApiResponse<object, object>> ValidateTaxpayerTin(string? tin, string? idType, string? idValue)
    {
        string endpoint = _endpoints.ValidateTaxpayerTinEndpoint ?? string.Empty;
        string escapedTin = Uri.EscapeDataString(tin ?? string.Empty);
        string path = endpoint.Contains("{tin}") ? endpoint.Replace("{tin}", escapedTin) : endpoint.TrimEnd('/') + "/" + escapedTin;
        return GetAsync<object>(path + "?idType=" + Uri.EscapeDataString(idType ?? string.Empty) + "&idValue=" + Uri.EscapeDataString(idValue ?? string.Empty));
    }

    public Task<MyInvoisApiResponse<MyInvoisTaxpayerTin, object>> SearchTaxpayerTin(string? idType, string? idValue)
    {
        return GetAsync<MyInvoisTaxpayerTin>(SearchTaxpayerTinPath + "?idType=" + Uri.EscapeDataString(idType ?? string.Empty) + "&idValue=" + Uri.EscapeDataString(idValue ?? string.Empty));
    }

    public Task<MyInvoisApiResponse<MyInvoisTaxpayerQRCodeInfo, object>> SearchTaxpayerQR(string? qrCodeText)
    {
        return GetAsync<MyInvoisTaxpayerQRCodeInfo>(SearchTaxpayerQRPath + Uri.EscapeDataString(qrCodeText ?? string.Empty));
    }

    private async Task<MyInvoisApiResponse<MyInvoisLoginResponse, MyInvoisLoginErrorResponse>> LoginAsync(string endpoint, MyInvoisLoginRequest loginRequest, string? onBehalfOf)
    {
        string clientId = loginRequest?.client_id ?? string.Empty;
        string clientSecret = loginRequest?.client_secret ?? string.Empty;

        using var request = new HttpRequestMessage(HttpMethod.Post, BuildUrl(endpoint))
        {
            Content = new FormUrlEncodedContent(new[]
            {
                new KeyValuePair<string, string>("grant_type", "client_credentials"),
                new KeyValuePair<string, string>("client_id", clientId),
                new KeyValuePair<string, string>("client_secret", clientSecret)
            })
        };
        if (onBehalfOf != null)
        {
            request.Headers.TryAddWithoutValidation("onbehalfof", onBehalfOf);
        }

        // The secret is not echoed back in the recorded request.
        string recordedBody = "grant_type=client_credentials&client_id=" + Uri.EscapeDataString(clientId) + "&client_secret=***";
        return await SendAsync<MyInvoisLoginResponse, MyInvoisLoginErrorResponse>(request, recordedBody);
    }

    private async Task<MyInvoisApiResponse<TData, object>> GetAsync<TData>(string pathAndQuery)
    {
        using var request = new HttpRequestMessage(HttpMethod.Get, BuildUrl(pathAndQuery));
        if (!string.IsNullOrEmpty(_accessToken))
        {
            request.Headers.Authorization = new AuthenticationHeaderValue(_tokenType, _accessToken);
        }
        return await SendAsync<TData, object>(request, "GET " + request.RequestUri);
    }

    private static async Task<MyInvoisApiResponse<TData, TError>> SendAsync<TData, TError>(HttpRequestMessage request, string recordedBody)
    {
        using HttpResponseMessage response = await Http.SendAsync(request);
        var result = new MyInvoisApiResponse<TData, TError>
        {
            StatusCode = (int)response.StatusCode,
            Body = await response.Content.ReadAsStringAsync(),
            RequestBody = recordedBody
        };

        if (result.IsSuccessStatusCode && !string.IsNullOrWhiteSpace(result.Body))
        {
            try
            {
                result.Data = JsonSerializer.Deserialize<TData>(result.Body, JsonOptions);
            }
            catch (JsonException)
            {
                // A reply that is not the expected JSON leaves Data empty; Body keeps the text.
            }
        }

        return result;
    }

    private string BuildUrl(string? endpoint)
    {
        endpoint ??= string.Empty;
        if (Uri.TryCreate(endpoint, UriKind.Absolute, out Uri? absolute) && (absolute.Scheme == Uri.UriSchemeHttp || absolute.Scheme == Uri.UriSchemeHttps))
        {
            return absolute.ToString();
        }
        return _apiBaseUrl.TrimEnd('/') + "/" + endpoint.TrimStart('/');
    }
}
