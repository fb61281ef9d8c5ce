// Stand-in for the SmartSEPRestClient library of the e-invoice platform's maker, which no registry serves: only the members this project calls.
namespace SmartSEPRestClient.Model.Jsons;

/// <summary>The portal's reply envelope; callers read only its payload.</summary>
public class SEPApiResponse<T>
{
    public T? payload { get; set; }
}

public class SEPAccessToken
{
    public string accessToken { get; set; } = string.Empty;
}

/// <summary>
/// The intermediary's e-invoice credentials and soft certificate as the portal sends them: client ID, secret and
/// certificate password encrypted, the certificate file as Base64.
/// </summary>
public class SEPCertificateInfo
{
    public string eInvoiceClientID { get; set; } = string.Empty;
    public string eInvoiceClientSecret1 { get; set; } = string.Empty;
    public DateTime? eInvoiceClientSecretExpiryDate { get; set; }
    public string eInvoiceSoftCertFileAttachment { get; set; } = string.Empty;
    public string eInvoiceSoftCertFileName { get; set; } = string.Empty;
    public string eInvoiceSoftCertFilePassword { get; set; } = string.Empty;
    public List<SEPCertificateClient> clients { get; set; } = new();
}

public class SEPCertificateClient
{
    public string clientID { get; set; } = string.Empty;
    public string clientSecret { get; set; } = string.Empty;
    public string clientName { get; set; } = string.Empty;
    public DateTime? clientSecretExpiryDate { get; set; }
}
