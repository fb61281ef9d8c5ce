// Stand-in for the MyInvois client of the SmartEInvoiceRestClient library of the e-invoice platform's maker, which no registry serves: only the members this project calls.
namespace SmartEInvoiceRestClient.SmartEInvoiceRestClient;

/// <summary>
/// One platform reply: its status, its raw text, what was sent, and on success the text read as TData.
/// TError names the platform's error reply; no caller reads one, so a refusal stays as text in Body.
/// </summary>
public class MyInvoisApiResponse<TData, TError>
{
    public int StatusCode { get; set; }
    public bool IsSuccessStatusCode => StatusCode >= 200 && StatusCode <= 299;
    public string Body { get; set; } = string.Empty;
    public string RequestBody { get; set; } = string.Empty;
    public TData? Data { get; set; }
}
