// Stand-in for the MyInvois client of the SmartEInvoiceRestClient library of the e-invoice platform's maker, which no registry serves: only the members this project calls.
namespace SmartEInvoiceRestClient.SmartEInvoiceRestClient;

/// <summary>Paths on the platform, relative to the API base URL (or absolute).</summary>
public class MyInvoisEndpoints
{
    public string LoginAsTaxpayerSystemEndpoint { get; set; } = string.Empty;
    public string LoginAsIntermediarySystemEndpoint { get; set; } = string.Empty;
    public string GetAllDocumentTypesEndpoint { get; set; } = string.Empty;
    public string GetDocumentTypeEndpoint { get; set; } = string.Empty;
    public string ValidateTaxpayerTinEndpoint { get; set; } = string.Empty;
    public string SubmitDocumentEndpoint { get; set; } = string.Empty;
    public string GetDocumentEndpoint { get; set; } = string.Empty;
    public string GetSubmissionEndpoint { get; set; } = string.Empty;
    public string GetDocumentDetailsEndpoint { get; set; } = string.Empty;
    public string CancelDocumentEndpoint { get; set; } = string.Empty;
    public string RejectDocumentEndpoint { get; set; } = string.Empty;
}

public class MyInvoisLoginRequest
{
    public string client_id { get; set; } = string.Empty;
    public string client_secret { get; set; } = string.Empty;
}

public class MyInvoisLoginResponse
{
    public string access_token { get; set; } = string.Empty;
    public int expires_in { get; set; }
}

/// <summary>The type of a refused login's reply; callers only name it, the reply's text stays in Body.</summary>
public class MyInvoisLoginErrorResponse
{
}

public class MyInvoisTaxpayerTin
{
    public string? tin { get; set; }
}

public class MyInvoisTaxpayerQRCodeInfo
{
    public string? tin { get; set; }
    public string? name { get; set; }
    public string? idType { get; set; }
    public string? idNumber { get; set; }
    public string? sst { get; set; }
    public string? email { get; set; }
    public string? contactNumber { get; set; }
    public string? ttx { get; set; }
    public string? businessActivityDescriptionBM { get; set; }
    public string? businessActivityDescriptionEN { get; set; }
    public string? msic { get; set; }
    public string? addressLine0 { get; set; }
    public string? addressLine1 { get; set; }
    public string? addressLine2 { get; set; }
    public string? postalZone { get; set; }
    public string? city { get; set; }
    public string? state { get; set; }
    public string? country { get; set; }
    public string? generatedTimestamp { get; set; }
}
