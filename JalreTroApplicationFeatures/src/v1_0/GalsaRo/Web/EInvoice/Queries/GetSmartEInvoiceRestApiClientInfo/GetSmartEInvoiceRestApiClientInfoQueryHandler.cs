/*
 * Builds the e-invoice REST client settings for one tenant configuration and company. Handle finds
 * the configuration row and passes its encoded connection string to InitData. InitData reads the
 * company's invoice store through a stored procedure and copies it into the handler's client
 * field. When the login method is Random it takes its credentials from a secret-group procedure.
 * For an intermediary-system store whose soft certificate has expired,
 * DoDownloadNewIntermediarySoftCert fetches new certificate and client data from a REST service,
 * stores them through procedures and calls InitData again to reload. The filled client is returned
 * in an Ok envelope, and any exception becomes a BadRequest.
 */
using Dapper;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using JalreTro.Application.Common.Models;
using SmartSEPRestClient.SmartSEPRestClient;
using JalreTro.Application.Common.Services.EncryptionMethod;
using CollectionUtilities = JalreTro.Application.NullOrEmptyExtensions;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.EInvoice.Queries.GetSmartEInvoiceRestApiClientInfo;

public class GetSmartEInvoiceRestApiClientInfoQueryHandler : IRequestHandler<GetSmartEInvoiceRestApiClientInfoQuery, Envelope<GetSmartEInvoiceRestApiClientInfoResponse>>
{
    private readonly IApplicationDbContext _dbContext;

    /// <summary>
    /// InitData and the certificate download both read and write this object. Handle returns this
    /// same instance, so every field set during those calls, including the download attempt
    /// counter, ends up in the response.
    /// </summary>
    private EInvoiceRestApiClientManager client { get; set; } = new EInvoiceRestApiClientManager();
    public GetSmartEInvoiceRestApiClientInfoQueryHandler(IApplicationDbContext dbContext)
    {
        _dbContext = dbContext;
    }
    
    public async Task<Envelope<GetSmartEInvoiceRestApiClientInfoResponse>> Handle(GetSmartEInvoiceRestApiClientInfoQuery request, CancellationToken cancellationToken)
    {
        try
        {
            GetSmartEInvoiceRestApiClientInfoResponse response = new GetSmartEInvoiceRestApiClientInfoResponse();
            // This placeholder is replaced by the handler's own client once InitData finishes.
            response.clientManager = new EInvoiceRestApiClientManager();

            // Tenant and configuration IDs are compared as upper-cased strings, so a request ID in
            // any letter case matches. Only the first matching row is used.
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations
                .Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper()
                && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper())
                .FirstOrDefaultAsync(cancellationToken);

            // If no configuration row matched, galsaroConfig is null and reading its connection
            // string throws, which the catch below turns into a BadRequest.
            await InitData(galsaroConfig.GalsaroConStr, request.UserID, request.CompanyID);

            response.clientManager = this.client;

            return Envelope<GetSmartEInvoiceRestApiClientInfoResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // Any exception from the lookup, the database or the loading ends here, and only its
            // message reaches the caller.
            return Envelope<GetSmartEInvoiceRestApiClientInfoResponse>.Result.BadRequest(ex.Message);
        }
    }

    /// <summary>
    /// Returns null when loading finishes without a download error, or else the error text from the
    /// certificate download. It can run more than once per request, because the download calls it
    /// again to reload the refreshed store.
    /// </summary>
    private async Task<string> InitData(string encConnectionString, string userId, string companyID)
    {
        // Only the first row the procedure returns is mapped, for the company given in the
        // request.
        string invoiceStoreSQL = "EXEC pfGetAcEInvoiceStoreForEInvoiceProcess @AcCompanyID;";

        // The stored connection string is Base64-encoded and is decoded again for every connection
        // opened in this class.
        using (var conn = new SqlConnection(EncryptionService.DecodeFromBase64(encConnectionString)))
        {
            var queryResult = await conn.QueryFirstOrDefaultAsync<EInvoiceStore>(invoiceStoreSQL, new { AcCompanyID = companyID });

            // With no row, dtAcEInvoiceStore keeps whatever it held before, which on a reload is
            // the store read by the earlier pass.
            if (queryResult != null)
            {
                client.dtAcEInvoiceStore = queryResult;
            }
        }

        if (client != null)
        {
            // Fields are copied one to one from the store row, so the manager mirrors the database
            // after each pass.
            client.IsReadyToUse = true;
            client.AcEInvoiceStoreID = client.dtAcEInvoiceStore.AcEInvoiceStoreID;
            client.AcEInvoiceProjectMID = client.dtAcEInvoiceStore.AcEInvoiceProjectMID;

            client.APIBaseUrl = client.dtAcEInvoiceStore.APIBaseUrl;
            client.ClientLoginOption = client.dtAcEInvoiceStore.ClientLoginOption;
            client.ClientLoginMethod = client.dtAcEInvoiceStore.ClientLoginMethod;
            client.ClientID = client.dtAcEInvoiceStore.ClientID;
            client.ClientSecret_Encrypted = client.dtAcEInvoiceStore.ClientSecret;
            client.AccessTokenLoginDateTime = client.dtAcEInvoiceStore.AccessTokenLoginDateTime;
            client.AccessTokenOnBehalfOf = client.dtAcEInvoiceStore.AccessTokenOnBehalfOf;
            client.AccessToken = client.dtAcEInvoiceStore.AccessToken;
            client.AccessTokenExpiresIn = client.dtAcEInvoiceStore.AccessTokenExpiresIn;
            client.AccessTokenExpiresDateTime = client.dtAcEInvoiceStore.AccessTokenExpiresDateTime;

            if (client.ClientLoginOption == "IS") //intermediary system
            {
                // For the Random login method, the store's own client ID and secret are replaced
                // by the pair the secret-group procedure returns. If that procedure returns no
                // row, the store's values stay.
                if (client.ClientLoginMethodEnum == EInvoiceRestApiClientManager.ClientLoginMethods.Random)
                {
                    string invoiceStoreSecretSQL = "EXEC pfGetAcEInvoiceClientSecretGroupRandom @AcEInvoiceStoreID; ";
                    using (var conn = new SqlConnection(EncryptionService.DecodeFromBase64(encConnectionString)))
                    {
                        var queryResult = await conn.QueryFirstOrDefaultAsync<ClientInfo>(invoiceStoreSecretSQL, new { AcEInvoiceStoreID = client.AcEInvoiceStoreID });

                        if (queryResult != null)
                        {
                            client.ClientID = queryResult.ClientID;
                            client.ClientSecret_Encrypted = queryResult.ClientSecret;
                        }
                    }
                }
            }

            // Built after the optional credential swap, so the login request carries whichever
            // client ID was chosen above.
            client.myLoginRequest = new SmartEInvoiceRestClient.SmartEInvoiceRestClient.MyInvoisLoginRequest
            {
                client_id = client.ClientID,
                client_secret = client.ClientSecret
            };
            client.EInvoiceVersion = client.dtAcEInvoiceStore.EInvoiceVersion;
            client.InvoicingPortalUrl = client.dtAcEInvoiceStore.InvoicingPortalUrl;
            client.EInvoiceRegTIN = client.dtAcEInvoiceStore.EInvoiceRegTIN;
            // Only the exact string "Y" sets true; null, "N" or a lower-case "y" all give false.
            if (client.dtAcEInvoiceStore.EInvoiceRegTIN_IsSoleProprietor == "Y")
            {
                client.EInvoiceRegTIN_IsSoleProprietor = true;
            }
            else
            {
                client.EInvoiceRegTIN_IsSoleProprietor = false;
            }
            client.EInvoiceRegType = client.dtAcEInvoiceStore.EInvoiceRegType;
            client.EInvoiceRegNumber = client.dtAcEInvoiceStore.EInvoiceRegNumber;
            client.TaxpayerSoftCertFileAttachment = client.dtAcEInvoiceStore.TaxpayerSoftCertFileAttachment ?? null;
            client.TaxpayerSoftCertFileName = client.dtAcEInvoiceStore.TaxpayerSoftCertFileName ?? string.Empty;
            client.TaxpayerSoftCertFilePassword_Encrypted = client.dtAcEInvoiceStore.TaxpayerSoftCertFilePassword ?? string.Empty;
            client.IntermediarySoftCertFileAttachment = client.dtAcEInvoiceStore.IntermediarySoftCertFileAttachment ?? null;
            client.IntermediarySoftCertFileName = client.dtAcEInvoiceStore.IntermediarySoftCertFileName ?? string.Empty;
            client.IntermediarySoftCertFilePassword_Encrypted = client.dtAcEInvoiceStore.IntermediarySoftCertFilePassword ?? string.Empty;
            // Missing certificate dates fall back to 1 January 1899. For an intermediary store
            // this makes the expiry check below true, so a store with no recorded expiration tries
            // a download while attempts remain.
            client.IntermediarySoftCertEffectiveDate = client.dtAcEInvoiceStore.IntermediarySoftCertEffectiveDate ?? new DateTime(1899, 1, 1);
            client.IntermediarySoftCertExpirationDate = client.dtAcEInvoiceStore.IntermediarySoftCertExpirationDate ?? new DateTime(1899, 1, 1);

            client.myEndpoints = new SmartEInvoiceRestClient.SmartEInvoiceRestClient.MyInvoisEndpoints
            {
                LoginAsTaxpayerSystemEndpoint = client.dtAcEInvoiceStore.LoginAsTaxPayerSystemEndpoint,
                LoginAsIntermediarySystemEndpoint = client.dtAcEInvoiceStore.LoginAsIntermediarySystemEndpoint,
                GetAllDocumentTypesEndpoint = client.dtAcEInvoiceStore.GetAllDocumentTypesEndpoint,
                GetDocumentTypeEndpoint = client.dtAcEInvoiceStore.GetDocumentTypeEndpoint,
                ValidateTaxpayerTinEndpoint = client.dtAcEInvoiceStore.ValidateTaxpayerTINEndpoint,
                SubmitDocumentEndpoint = client.dtAcEInvoiceStore.SubmitDocumentsEndpoint,
                GetDocumentEndpoint = client.dtAcEInvoiceStore.GetDocumentEndpoint,
                GetSubmissionEndpoint = client.dtAcEInvoiceStore.GetSubmissionEndpoint,
                GetDocumentDetailsEndpoint = client.dtAcEInvoiceStore.GetDocumentDetailsEndpoint,
                CancelDocumentEndpoint = client.dtAcEInvoiceStore.CancelDocumentEndpoint,
                RejectDocumentEndpoint = client.dtAcEInvoiceStore.RejectDocumentEndpoint,
            };

            //control to reload softcert once expired for intermediaries
            if (client.ClientLoginOption == "IS") //intermediary system
            {
                // Every download call raises the attempt counter. Each download reloads through
                // InitData, which can start another download, so this bound limits how often that
                // cycle repeats while the certificate still reads as expired.
                if (client.IntermediarySoftCertExpirationDate <= DateTime.Now && client.iDownloadNewSoftCertAttemp <= 3)
                {
                    var doDownloadResult = await DoDownloadNewIntermediarySoftCert(encConnectionString, userId, companyID);
                    // A non-empty message from the download becomes InitData's result. An empty or
                    // null one lets InitData finish with null.
                    if (!(CollectionUtilities.IsNullOrEmpty(doDownloadResult)))
                    {
                        return doDownloadResult;
                    }
                }
            }
        }
        return null;
    }

    /// <summary>
    /// Returns null on success or when the token or the certificate info is missing. Otherwise it
    /// returns one of three error texts that tell which stage failed.
    /// </summary>
    private async Task<string> DoDownloadNewIntermediarySoftCert(string encConnectionString, string userID, string companyID)
    {
        string baseUrl = "https://api.certportal.example";
        SmartSEPRestClient.SmartSEPRestClient.SmartSEPRestClient restClient = new SmartSEPRestClient.SmartSEPRestClient.SmartSEPRestClient(baseUrl);
        // Counted before the try, so failed attempts also count toward the limit checked in
        // InitData.
        client.iDownloadNewSoftCertAttemp += 1;

        try
        {
            string email = "YOUR_SEP_API_EMAIL";
            string password = "YOUR_SEP_API_PASSWORD";

            var accessTokenResponse = await restClient.GetAccessTokenAsync(email, password);
            // Without a token payload nothing is written or reloaded, and the method returns null.
            if ((accessTokenResponse != null) && (accessTokenResponse.payload != null))
            {
                string accessToken = accessTokenResponse.payload.accessToken;
                Console.WriteLine("Access Token retrieved.");

                bool isSandbox = true;
                // Sandbox mode is chosen only when the store's API base URL contains "preprod" in
                // any letter case. For example, a URL with "PreProd" gives true and anything else
                // gives false.
                if (!(client.APIBaseUrl.ToString().ToLower().Contains("preprod")))
                {
                    isSandbox = false;
                }
                var certificateInfoResponse = await restClient.GetCertificateInfoAsync(isSandbox, accessToken);
                if ((certificateInfoResponse != null) && (certificateInfoResponse.payload != null))
                {
                    var certInfo = certificateInfoResponse.payload;
                    // The client ID and secret arrive encrypted and are decrypted with the key and
                    // IV from EldeNixSecureKey. The same encryptor instance is later reused to
                    // decrypt the certificate password.
                    var myEncryptorClientID = new EldeNixSecurity(EldeNixSecureKey.SmartTripleDesKey(), EldeNixSecureKey.SmartTripleDesIV());
                    string clientIDEncrypted = certInfo.eInvoiceClientID;
                    string clientIDDecrypted = myEncryptorClientID.Decrypt(clientIDEncrypted);

                    var myEncryptorClientSecret = new EldeNixSecurity(EldeNixSecureKey.SmartTripleDesKey(), EldeNixSecureKey.SmartTripleDesIV());
                    string clientSecretEncrypted = certInfo.eInvoiceClientSecret1;
                    string clientSecretDecrypted = myEncryptorClientSecret.Decrypt(clientSecretEncrypted);

                    // Stays at 1 January 1899 unless the service sends a real date; a value that
                    // converts to 0001-01-01, such as DateTime.MinValue, keeps the default. A
                    // value Convert.ToDateTime cannot parse throws into the catch that reports the
                    // expiry date failure.
                    DateTime dtClientSecretExpiryDate = new DateTime(1899, 1, 1);
                    try
                    {
                        if (!(Convert.ToDateTime(certInfo.eInvoiceClientSecretExpiryDate).ToString("yyyy-MM-dd").Equals("0001-01-01")))
                        {
                            dtClientSecretExpiryDate = Convert.ToDateTime(certInfo.eInvoiceClientSecretExpiryDate);
                        }

                        // The certificate bytes are stored as decoded. The password is passed on
                        // in the encrypted form it arrived in and is decrypted only to open the
                        // certificate.
                        byte[] myIntermediarySoftCertFileAttachment = Convert.FromBase64String(certInfo.eInvoiceSoftCertFileAttachment);
                        string myIntermediarySoftCertFileName = certInfo.eInvoiceSoftCertFileName;
                        string myIntermediarySoftCertFilePassword = certInfo.eInvoiceSoftCertFilePassword;

                        DateTime dtIntermediarySoftCertEffectiveDate = client.IntermediarySoftCertEffectiveDate;
                        DateTime dtIntermediarySoftCertExpirationDate = client.IntermediarySoftCertEffectiveDate;
                        try
                        {
                            var certFileAttachment = Convert.FromBase64String(certInfo.eInvoiceSoftCertFileAttachment);
                            var certPasswordDecrypted = myEncryptorClientID.Decrypt(certInfo.eInvoiceSoftCertFilePassword);

                            // Opening the certificate with the decrypted password yields its
                            // validity dates. A wrong password or a corrupt file throws into the
                            // inner catch, so nothing below is written.
                            var myX509Cert2 = new System.Security.Cryptography.X509Certificates.X509Certificate2(certFileAttachment, certPasswordDecrypted);
                            dtIntermediarySoftCertEffectiveDate = Convert.ToDateTime(myX509Cert2.GetEffectiveDateString());
                            dtIntermediarySoftCertExpirationDate = Convert.ToDateTime(myX509Cert2.GetExpirationDateString());

                            int iUpdate = 0;
                            string sbUpdateIntermediarySoftCertInfo = "EXEC pfAcEInvoiceIntermediarySoftCertInfoUpdate @AcEInvoiceStoreID, @ClientID, @ClientSecret,@ClientSecretExpiryDate, @IntermediaryClientID,@IntermediaryClientSecret, @IntermediarySoftCertFileAttachment,@IntermediarySoftCertFileName, @IntermediarySoftCertFilePassword,@IntermediarySoftCertEffectiveDate, @IntermediarySoftCertExpirationDate,@AcUserID; ";
                            using (var conn = new SqlConnection(EncryptionService.DecodeFromBase64(encConnectionString)))
                            {
                                // Dates go to the procedure as formatted strings: the expiry as a
                                // date only and the certificate window with time of day. The
                                // decrypted client pair is sent both as the store's credentials
                                // and as the intermediary ones.
                                iUpdate = await conn.QueryFirstOrDefaultAsync<int>(sbUpdateIntermediarySoftCertInfo, new
                                {
                                    AcEInvoiceStoreID = client.AcEInvoiceStoreID,
                                    ClientID = clientIDDecrypted,
                                    ClientSecret = clientSecretDecrypted,
                                    ClientSecretExpiryDate = dtClientSecretExpiryDate.ToString("yyyy-MM-dd"),
                                    IntermediaryClientID = clientIDDecrypted,
                                    IntermediaryClientSecret = clientSecretDecrypted,
                                    IntermediarySoftCertFileAttachment = myIntermediarySoftCertFileAttachment,
                                    IntermediarySoftCertFileName = myIntermediarySoftCertFileName,
                                    IntermediarySoftCertFilePassword = myIntermediarySoftCertFilePassword,
                                    IntermediarySoftCertEffectiveDate = dtIntermediarySoftCertEffectiveDate.ToString("yyyy-MM-dd HH:mm:ss"),
                                    IntermediarySoftCertExpirationDate = dtIntermediarySoftCertExpirationDate.ToString("yyyy-MM-dd HH:mm:ss"),
                                    AcUserID = userID
                                });
                            }

                            // The secret-group table for the store is rebuilt: one batch deletes
                            // all of its rows and then runs the add-or-update procedure once per
                            // downloaded client. An empty client list leaves the existing groups
                            // as they are.
                            if (certInfo.clients.Count > 0)
                            {
                                System.Text.StringBuilder sbQueryClients = new System.Text.StringBuilder();
                                sbQueryClients.AppendLine("DELETE AcEInvoiceClientSecretGroup WHERE AcEInvoiceStoreID = @AcEInvoiceStoreID;");

                                // The store and user parameters are added once and are shared by
                                // every EXEC in the batch.
                                var clientParameters = new DynamicParameters();
                                clientParameters.Add("AcEInvoiceStoreID", client.AcEInvoiceStoreID);
                                clientParameters.Add("AcUserID", userID);
                                // Suffixes each client's parameter names so they stay distinct
                                // within one batch; two clients produce @ClientID0 and @ClientID1.
                                int clientIndex = 0;

                                foreach (var clientGroup in certInfo.clients)
                                {
                                    // Reuses the outer expiry variable. A client without an expiry
                                    // date gets 1 January 1899 and is therefore marked inactive
                                    // below.
                                    dtClientSecretExpiryDate = clientGroup.clientSecretExpiryDate ?? new DateTime(1899, 1, 1);
                                    string strClientName = clientGroup.clientName;

                                    var myExtraEncryptorClientID = new EldeNixSecurity(EldeNixSecureKey.SmartTripleDesKey(), EldeNixSecureKey.SmartTripleDesIV());
                                    string extraClientIDEncrypted = clientGroup.clientID;
                                    string extraClientIDDecrypted = myExtraEncryptorClientID.Decrypt(extraClientIDEncrypted);

                                    var myExtraEncryptorClientSecret = new EldeNixSecurity(EldeNixSecureKey.SmartTripleDesKey(), EldeNixSecureKey.SmartTripleDesIV());
                                    string extraClientSecretEncrypted = clientGroup.clientSecret;
                                    string extraClientSecretDecrypted = myExtraEncryptorClientSecret.Decrypt(extraClientSecretEncrypted);

                                    string isActive = string.Empty;
                                    // A secret that expires exactly now still counts as active,
                                    // because the comparison includes equality.
                                    if (dtClientSecretExpiryDate >= DateTime.Now)
                                    {
                                        isActive = "Y";
                                    }
                                    else
                                    {
                                        isActive = "N";
                                    }

                                    sbQueryClients.AppendLine($"EXEC pfAcEInvoiceClientSecretGroupAddNewUpdateExists @AcEInvoiceStoreID, @ClientID{clientIndex}, @ClientSecret{clientIndex}, @ClientName{clientIndex}, @ClientSecretExpiryDate{clientIndex}, @IsActive{clientIndex}, @AcUserID; ");
                                    clientParameters.Add($"ClientID{clientIndex}", extraClientIDDecrypted);
                                    clientParameters.Add($"ClientSecret{clientIndex}", extraClientSecretEncrypted);
                                    clientParameters.Add($"ClientName{clientIndex}", strClientName);
                                    clientParameters.Add($"ClientSecretExpiryDate{clientIndex}", dtClientSecretExpiryDate.ToString("yyyy-MM-dd"));
                                    clientParameters.Add($"IsActive{clientIndex}", isActive);
                                    clientIndex++;
                                }

                                using (var conn = new SqlConnection(EncryptionService.DecodeFromBase64(encConnectionString)))
                                {
                                    // The whole batch is sent in one call on its own connection.
                                    var queryResult = await conn.ExecuteAsync(sbQueryClients.ToString(), clientParameters);
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // Reached when opening the certificate, saving its data or rebuilding
                            // the client groups fails.
                            return "New Intermediary SoftCert Download : Failed to retrieve certificate information. Please check the certificate file and password.";
                        }
                    }
                    catch (Exception ex)
                    {
                        // Reached when the expiry date cannot be converted or the certificate text
                        // is not valid Base64.
                        return "New Intermediary SoftCert Download : Failed to retrieve Client Secret Expiry Date.";
                    }
                    finally
                    {
                        // Runs after success and after either catch above. It reloads the manager
                        // from the database so the manager reflects what was just stored, and the
                        // message chosen by a catch is still what the method returns. An exception
                        // thrown here replaces that result and is handled by the outermost catch.
                        await InitData(encConnectionString, userID, companyID);
                    }
                }
            }
            return null;
        }
        catch (Exception ex)
        {
            // Covers failures of the token and certificate-info calls and anything the reload
            // throws.
            return "New Intermediary SoftCert Download : An error occurred: " + ex.Message;
        }
    }
}
