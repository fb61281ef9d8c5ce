/*
 * EInvoiceMYSHelper runs Dapper queries on a caller-supplied SqlConnection and passes its optional
 * transaction to each one. It uses them to decide whether e-invoicing is on for a company on a
 * given date, and to fetch company, customer, supplier, store version, validation UUID and
 * document type data. When a lookup finds nothing it returns null or fixed fallback text. It also
 * offers static checks against four fixed TIN values and Y/N string conversion.
 * EInvoiceRestApiClientManager holds the settable state for one API client: endpoints, encrypted
 * secrets that are decrypted on each read, login option and method parsed from strings, token
 * fields and client objects. The remaining classes are data shapes with no logic.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Authentication;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using System.Web;

using Newtonsoft.Json;
using Dapper;

using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.WebUtilities;
using Microsoft.IdentityModel.Tokens;
using Microsoft.Extensions.Primitives;

using JalreTro.Application.Common.Services.EncryptionMethod;
using JalreTro.Application.Common.Helpers.GalsaRo.Inventory.AcStockCategoryObjects;


using SmartEInvoiceRestClient.SmartEInvoiceRestClient;

namespace JalreTro.Application.Common.Helpers.GalsaRo.Web
{
    /// <summary>
    /// Keeps only the connection and transaction, which the caller owns; this class never opens,
    /// closes, commits or disposes them.
    /// </summary>
    public class EInvoiceMYSHelper
    {

        private readonly SqlConnection Conn;
        private readonly SqlTransaction? Tx;
        /// <summary>
        /// SqlClient rejects a command on a connection that has a pending local transaction unless
        /// that transaction is attached to it. So the transaction given here must be the one open
        /// on conn, and every query below passes Tx for that reason.
        /// </summary>
        public EInvoiceMYSHelper(SqlConnection conn, SqlTransaction? transaction = null)
        {
            Conn = conn;
            Tx = transaction;
        }


        /// <summary>
        /// Uses no instance state: true gives Y and false gives N. StringYNToBoolean performs the
        /// reverse conversion.
        /// </summary>
        public string BooleanToStringYN(bool value)
        {
            return value ? "Y" : "N";
        }
        /// <summary>
        /// Returns false when the company has no settings row; otherwise the result comes from
        /// IsEInvoiceMYSEffective. Each call queries the database again.
        /// </summary>
        public async Task<bool> IsEnableEInvoiceMYS(DateTime paramDocumentDate, string userDefaultCompanyID)
        {
            CompanySystemSetting? companySetting = await GetCompanySystemSetting(userDefaultCompanyID);
            if (companySetting != null)
            {
                return IsEInvoiceMYSEffective(companySetting, paramDocumentDate);
            }
            return false;
        }

        /// <summary>
        /// Accepts Y or N in any letter case. Null, empty or any other text throws
        /// ArgumentException, so callers passing unchecked column values must handle that.
        /// </summary>
        public static bool StringYNToBoolean(string value)
        {
            if (string.Equals(value, "Y", StringComparison.OrdinalIgnoreCase))
                return true;
            if (string.Equals(value, "N", StringComparison.OrdinalIgnoreCase))
                return false;

            throw new ArgumentException("Invalid input string. Expected 'Y' or 'N'.");
        }

        /// <summary>
        /// Only the exact text N switches it off; null, lowercase n or any other value falls
        /// through to the date check. Both bounds are inclusive and compared with the time of day.
        /// A document dated exactly at EInvoiceMYSEffectiveToDate counts, but one later that same
        /// day does not if the bound is stored at midnight.
        /// </summary>
        private bool IsEInvoiceMYSEffective(CompanySystemSetting companySetting, DateTime paramDocumentDate)
        {
            if (companySetting.IsEnableEInvoiceMYS == "N")
            {
                return false;
            }


            return companySetting.EInvoiceMYSEffectiveFromDate <= paramDocumentDate &&
                   companySetting.EInvoiceMYSEffectiveToDate >= paramDocumentDate;
        }


        /// <summary>
        /// SELECT * lets Dapper map columns to CompanySystemSetting properties by name. The result
        /// is null when the company has no row, and the first row when several match.
        /// </summary>
        public async Task<CompanySystemSetting?> GetCompanySystemSetting(string companyId)
        {
           return await Conn.QueryFirstOrDefaultAsync<CompanySystemSetting>(
                    "SELECT *" +
                    " FROM AcCompanySystemSetting WHERE AcCompanyID = @AcCompanyID", new { AcCompanyID = companyId }, transaction: Tx);

            
        }

        public async Task<AcCompany?> GetAcCompany(string companyId)
        {
            return await Conn.QueryFirstOrDefaultAsync<AcCompany>(
                 "SELECT * FROM AcCompany WHERE AcCompanyID = @AcCompanyID",
                 new { AcCompanyID = companyId }, transaction: Tx);
        }

        public async Task<AcCustomer?> GetAcCustomer(string customerId)
        {
            return await Conn.QueryFirstOrDefaultAsync<AcCustomer>(
                 "SELECT * FROM AcCustomer WHERE AcCustomerID = @AcCustomerID",
                 new { AcCustomerID = customerId }, transaction: Tx);
        }


        /// <summary>
        /// The argument, though named customerId, is matched against AcSupplierID.
        /// </summary>
        public async Task<AcSupplier?> GetAcSupplier(string customerId)
        {
            return await Conn.QueryFirstOrDefaultAsync<AcSupplier>(
                 "SELECT * FROM AcSupplier WHERE AcSupplierID = @AcSupplierID",
                 new { AcSupplierID = customerId }, transaction: Tx);
        }

        /// <summary>
        /// Only four columns are selected, so every other AcCustomer property is left unset by this
        /// query; GetAcCustomer returns the full row.
        /// </summary>
        public async Task<AcCustomer?> GetCustomerSettings(string customerId)
        {
            return await Conn.QueryFirstOrDefaultAsync<AcCustomer>(
                     "SELECT AcCustomerID, AcTermID, AcSalesmanID, AcCurrencyID FROM AcCustomer WHERE AcCustomerID = @AcCustomerID",
                new { AcCustomerID = customerId }
            , transaction: Tx);

        }

        /// <summary>
        /// Reads the EInvoiceVersion of the first store row whose AcCompanyID matches, ordered by
        /// project id and then store id. A project joins to its store by store id and is skipped
        /// unless its own company row exists. The method only reads; nothing is written.
        /// </summary>
        public async Task<string?> InitEInvoiceData(string companyId)
        {
            string? EInvoiceVersion = await Conn.QueryFirstOrDefaultAsync<string>(@"SELECT TOP 1 s.EInvoiceVersion 
                FROM AcEInvoiceProjectM a
                JOIN AcEInvoiceStore s ON s.AcEInvoiceStoreID = a.AcEInvoiceStoreID
                JOIN AcCompany c ON c.AcCompanyID = a.AcCompanyID
                WHERE s.AcCompanyID = @AcCompanyID
                ORDER BY a.AcEInvoiceProjectMID, s.AcEInvoiceStoreID", new { AcCompanyID = companyId }, transaction: Tx);


            

            // An empty version is returned as null, so callers have one value to test for "no
            // version".
            if (!EInvoiceVersion.IsNullOrEmpty())
            {
                return EInvoiceVersion;
            }

            return null;
        }

        /// <summary>
        /// Returns the text NA, not null, when no transaction row matches or its UUID is null or
        /// empty, so callers detect absence by comparing against NA.
        /// </summary>
        public async Task<string> GetEInvoiceValidationUUID_ByDocumentNumber(string paramDocumentType, string paramDocumentNumber)
        {
            string strResult = "NA";
            string? EInvoiceValidationUUID = await Conn.QueryFirstOrDefaultAsync<string?>($@" SELECT EInvoiceValidationUUID 
            FROM AcEInvoiceTransactionM 
            WHERE DocumentType = @DocumentType 
              AND DocumentNumber = @DocumentNumber",
            new
            {
                DocumentType = paramDocumentType,
                DocumentNumber = paramDocumentNumber
            }, transaction: Tx);

            if (!EInvoiceValidationUUID.IsNullOrEmpty())
            {
                strResult = EInvoiceValidationUUID;
            }

            return strResult;

        }

        /// <summary>
        /// The same fallback pattern as above, with "Not Applicable" as the text when the type id
        /// is unknown or its description is empty.
        /// </summary>
        public async Task<string> GetEInvoiceDocumentTypeDescription(string paramDocumentType)
        {
            string strResult = "Not Applicable"; 
            string? EInvoiceDocumentTypeDesc = await Conn.QueryFirstOrDefaultAsync<string?>($@" SELECT AcEInvoiceDocumentTypeDesc 
            FROM AcEInvoiceDocumentType 
            WHERE AcEInvoiceDocumentTypeID = @DocumentType", new { DocumentType = paramDocumentType }, transaction: Tx);

            if (!EInvoiceDocumentTypeDesc.IsNullOrEmpty())
            {
                strResult = EInvoiceDocumentTypeDesc;
            }
            

            return strResult;

        }

        /// <summary>
        /// An exact, case-sensitive match against four fixed values; null or any other text returns
        /// false.
        /// </summary>
        public static bool IsGeneralTIN(string paramValue)
        {
            if (paramValue == "EI00000000010" ||
                paramValue == "EI00000000020" ||
                paramValue == "EI00000000030" ||
                paramValue == "EI00000000040")
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Each registration type accepts a fixed subset of the four values: NRIC accepts
        /// EI00000000010, PASSPORT accepts EI00000000020, BRN accepts the 10, 20 or 30 values, and
        /// ARMY accepts EI00000000040. Any other type, including a lowercase one, gives false.
        /// Example: (BRN, EI00000000020) is true, while (NRIC, EI00000000020) is false.
        /// </summary>
        public static bool IsValidGeneralTINByRegistrationType(string paramRegType, string paramTINValue)
        {
            bool isValid = false;
            if (paramRegType == "NRIC" && paramTINValue == "EI00000000010")
            {
                isValid = true;
            }
            else if (paramRegType == "PASSPORT" && paramTINValue == "EI00000000020")
            {
                isValid = true;
            }
            else if (paramRegType == "BRN" &&
                (paramTINValue == "EI00000000010" || paramTINValue == "EI00000000020" || paramTINValue == "EI00000000030"))
            {
                isValid = true;
            }
            else if (paramRegType == "ARMY" && paramTINValue == "EI00000000040")
            {
                isValid = true;
            }
            return isValid;
        }
    }

    /// <summary>
    /// A settable state holder for one API client. Its two methods do not touch its own properties,
    /// so whatever uses it must fill the credentials and endpoints and keep the token and login
    /// fields up to date.
    /// </summary>
    public class EInvoiceRestApiClientManager
    {
        /// <summary>
        /// Starts false, and no code in this class ever sets it.
        /// </summary>
        public bool IsReadyToUse { get; set; } = false;
        public EInvoiceStore? dtAcEInvoiceStore { get; set; }

        public string AcEInvoiceStoreID { get; set; } = String.Empty;
        public string AcEInvoiceProjectMID { get; set; } = String.Empty;

        public string APIBaseUrl { get; set; } = String.Empty;


        public string ClientID { get; set; } = String.Empty;
        public byte[]? TaxpayerSoftCertFileAttachment { get; set; }
        public string TaxpayerSoftCertFileName { get; set; } = String.Empty;
        public byte[]? IntermediarySoftCertFileAttachment { get; set; }
        public string IntermediarySoftCertFileName { get; set; } = String.Empty;

        public DateTime IntermediarySoftCertEffectiveDate { get; set; } = new DateTime(1899, 1, 1);
        public DateTime IntermediarySoftCertExpirationDate { get; set; } = new DateTime(1899, 1, 1);
        /// <summary>
        /// Each read builds a new EldeNixSecurity and decrypts again. Nothing is cached.
        /// </summary>
        public string ClientSecret
        {
            get
            {
                return ClientSecret_Decrypted;
            }
        }

        public string ClientSecret_Encrypted { get; set; }
        /// <summary>
        /// On every read, builds a new EldeNixSecurity with the key and IV from EldeNixSecureKey.
        /// If Decrypt throws, the exception is caught and the stored encrypted text is returned as
        /// it is, so callers cannot tell that result apart from a decrypted one.
        /// </summary>
        public string ClientSecret_Decrypted
        {
            get
            {
                string decryptedValue = ClientSecret_Encrypted;
                var securityHelper = new EldeNixSecurity(EldeNixSecureKey.SmartTripleDesKey(), EldeNixSecureKey.SmartTripleDesIV());
                try
                {
                    decryptedValue = securityHelper.Decrypt(ClientSecret_Encrypted);
                }
                catch (Exception)
                {

                }
                return decryptedValue;

            }
        }

        public string TaxpayerSoftCertFilePassword_Encrypted { get; set; }
        /// <summary>
        /// Passes straight through to the _Decrypted property, so each read decrypts again.
        /// </summary>
        public string TaxpayerSoftCertFilePassword
        {
            get
            {
                return TaxpayerSoftCertFilePassword_Decrypted;
            }
        }

        /// <summary>
        /// Follows the same decrypt-or-return-as-is rule as ClientSecret_Decrypted, applied to the
        /// taxpayer certificate password.
        /// </summary>
        public string TaxpayerSoftCertFilePassword_Decrypted
        {
            get
            {
                string decryptedValue = TaxpayerSoftCertFilePassword_Encrypted;
                var securityHelper = new EldeNixSecurity(EldeNixSecureKey.SmartTripleDesKey(), EldeNixSecureKey.SmartTripleDesIV());
                try
                {
                    decryptedValue = securityHelper.Decrypt(TaxpayerSoftCertFilePassword_Encrypted);
                }
                catch (Exception)
                {

                }
                return decryptedValue;

            }
        }

        public string IntermediarySoftCertFilePassword_Encrypted { get; set; }
        public string IntermediarySoftCertFilePassword
        {
            get
            {
                return IntermediarySoftCertFilePassword_Decrypted;
            }
        }

        /// <summary>
        /// Follows the same decrypt-or-return-as-is rule, applied to the intermediary certificate
        /// password.
        /// </summary>
        public string IntermediarySoftCertFilePassword_Decrypted
        {
            get
            {
                string decryptedValue = IntermediarySoftCertFilePassword_Encrypted;
                var securityHelper = new EldeNixSecurity(EldeNixSecureKey.SmartTripleDesKey(), EldeNixSecureKey.SmartTripleDesIV());
                try
                {
                    decryptedValue = securityHelper.Decrypt(IntermediarySoftCertFilePassword_Encrypted);
                }
                catch (Exception)
                {

                }
                return decryptedValue;

            }
        }

        public string ClientLoginOption { get; set; }
        public string ClientLoginMethod { get; set; }

        /// <summary>
        /// Defaults to TPS. Only the exact text IS selects IS, so null, empty, lowercase or unknown
        /// strings all give TPS.
        /// </summary>
        public ClientLoginOptions ClientLoginOptionEnum
        {
            get
            {
                ClientLoginOptions _clientLoginOption = ClientLoginOptions.TPS;
                if (!String.IsNullOrEmpty(ClientLoginOption))
                {
                    if (ClientLoginOption == "IS")
                    {
                        _clientLoginOption = ClientLoginOptions.IS;
                    }
                    else if (ClientLoginOption == "TPS")
                    {
                        _clientLoginOption = ClientLoginOptions.TPS;
                    }
                }
                return _clientLoginOption;
            }
        }
        /// <summary>
        /// Only the exact text Random selects Random; any other value, null included, gives Static.
        /// </summary>
        public ClientLoginMethods ClientLoginMethodEnum
        {
            get
            {
                ClientLoginMethods _clientLoginMethod = ClientLoginMethods.Static;
                if (!string.IsNullOrEmpty(ClientLoginMethod))
                {
                    if (ClientLoginMethod == "Random")
                    {
                        _clientLoginMethod = ClientLoginMethods.Random;
                    }
                    else if (ClientLoginMethod == "Static")
                    {
                        _clientLoginMethod = ClientLoginMethods.Static;
                    }
                }
                return _clientLoginMethod;
            }
        }

        /// <summary>
        /// Members start at 1, so default(ClientLoginOptions) is 0, which no named member has; the
        /// same holds for ClientLoginMethods.
        /// </summary>
        public enum ClientLoginOptions
        {
            TPS = 1
           , IS = 2
        }

        public enum ClientLoginMethods
        {
            Static = 1
            , Random = 2
        }


        /// <summary>
        /// The client, endpoints and login request objects are only held here; this class never
        /// creates or configures them.
        /// </summary>
        public MyInvoisClient myAPIClient { get; set; }

        public MyInvoisEndpoints myEndpoints { get; set; }

        public MyInvoisLoginRequest myLoginRequest { get; set; }

        public string GetDebugSql(SqlCommand cmd)
        {
            var debug = new StringBuilder();
            debug.AppendLine("EXEC " + cmd.CommandText);
            foreach (SqlParameter p in cmd.Parameters)
            {
                string val;
                if (p.Value == null || p.Value == DBNull.Value)
                    val = "NULL";
                else if (p.Value is string || p.Value is DateTime)
                    val = "'" + p.Value.ToString().Replace("'", "''") + "'";
                else if (p.Value is byte[])
                    val = "0x" + BitConverter.ToString((byte[])p.Value).Replace("-", "");
                else
                    val = p.Value.ToString();

                debug.AppendLine($"@{p.ParameterName} = {val},");
            }

            // Trim first removes the newline that AppendLine left at the end, so EndsWith can see
            // the last parameter's comma and [..^1] strips it.
            string debugSql = debug.ToString().Trim();
            if (debugSql.EndsWith(","))
                debugSql = debugSql[..^1];

            return debugSql;
        }
        /// <summary>
        /// Expects only the middle, payload segment of a JWT; passing the whole dotted token
        /// throws, since '.' is not a Base64 character. It returns the decoded JSON text without
        /// parsing it or checking any signature.
        /// </summary>
        public string DecodeJwtPayloadBase64(string payload)
        {
            // JWT uses URL-safe Base64, pad it
            payload = payload.Replace('-', '+').Replace('_', '/');
            // Example: a 10-character segment has 10 % 4 = 2, so pad is 2 and two '=' are
            // appended. A length divisible by 4 gives pad 4, which adds nothing. A remainder of 1
            // gives pad 3, which is never valid Base64, and FromBase64String then throws
            // FormatException.
            int pad = 4 - (payload.Length % 4);
            if (pad < 4)
                payload = payload.PadRight(payload.Length + pad, '=');

            byte[] bytes = Convert.FromBase64String(payload);
            return Encoding.UTF8.GetString(bytes);
        }

        /// <summary>
        /// AccessToken and BearerAccessToken are separate properties, and nothing in this class
        /// keeps them in step.
        /// </summary>
        public string AccessToken { get; set; } = String.Empty;
        public int AccessTokenExpiresIn { get; set; } = 3600;
        public DateTime AccessTokenExpiresDateTime { get; set; } = new DateTime(1899, 1, 1);

        public string EInvoiceRegTIN { get; set; } = String.Empty;
        public bool EInvoiceRegTIN_IsSoleProprietor { get; set; } = false;
        /// <summary>
        /// Defaults to BRN, one of the registration types that IsValidGeneralTINByRegistrationType
        /// recognises.
        /// </summary>
        public string EInvoiceRegType { get; set; } = "BRN";
        public string EInvoiceRegNumber { get; set; } = String.Empty;
        public string EInvoiceVersion { get; set; } = "1.0";
        public string InvoicingPortalUrl { get; set; } = String.Empty;

        /// <summary>
        /// Stays null until a response is assigned; IsLoginSuccess is a separate flag that nothing
        /// here derives from it.
        /// </summary>
        public MyInvoisApiResponse<MyInvoisLoginResponse, MyInvoisLoginErrorResponse>? myLoginResponse { get; set; } = null;


        public bool IsLoginSuccess { get; set; } = false;

        public string BearerAccessToken { get; set; } = String.Empty;
        public DateTime AccessTokenLoginDateTime { get; set; } = new DateTime(1899, 1, 1);
        public string AccessTokenOnBehalfOf { get; set; } = String.Empty;


        /// <summary>
        /// Starts as an empty instance rather than null, so its fields and lists can be read before
        /// anything is assigned.
        /// </summary>
        public EInvoiceAccessToken Generated_AccessToken { get; set; } = new EInvoiceAccessToken();

        /// <summary>
        /// A public field rather than a property; it starts at 0 and no code in this class changes
        /// it.
        /// </summary>
        public int iDownloadNewSoftCertAttemp = 0;
    }

    /// <summary>
    /// iss, nbf, iat and exp are standard JWT claim names. nbf, iat and exp are long because JWT
    /// carries them as seconds since the Unix epoch.
    /// </summary>
    public class EInvoiceAccessToken
    {
        public string iss { get; set; }
        public long nbf { get; set; }
        public long iat { get; set; }
        public long exp { get; set; }
        public string client_id { get; set; }
        public string IsTaxRepres { get; set; }
        public string IsIntermediary { get; set; }
        public string IntermedId { get; set; }
        public string IntermedTIN { get; set; }
        public string IntermedROB { get; set; }
        public string IntermedEnforced { get; set; }
        public string name { get; set; }
        public string SSId { get; set; }
        public string preferred_username { get; set; }
        public string TaxId { get; set; }
        public string TaxpayerTIN { get; set; }
        public string ProfId { get; set; }
        public string IsTaxAdmin { get; set; }
        public string IsSystem { get; set; }
        /// <summary>
        /// Both lists start empty rather than null, so they can be enumerated before anything sets
        /// them.
        /// </summary>
        public List<string> scope { get; set; } = new List<string>();
        public List<string> Permissions { get; set; } = new List<string>();
    }


    /// <summary>
    /// Holds one store configuration row. Several members have different types from their
    /// counterparts in EInvoiceRestApiClientManager, so copying values across needs conversion.
    /// </summary>
    public class EInvoiceStore
    {
        public string AcEInvoiceProjectMID { get; set; }
        public string AcCompanyID { get; set; }
        public DateTime EffectiveDate { get; set; }
        public string AcEInvoiceStoreID { get; set; }
        public string ClientID { get; set; }
        public string ClientSecret { get; set; }
        public string ClientLoginOption { get; set; }
        public string EInvoiceVersion { get; set; }

        public string APIBaseUrl { get; set; }

        public string LoginAsTaxPayerSystemEndpoint { get; set; }

        public string LoginAsIntermediarySystemEndpoint { get; set; }
        public string GetAllDocumentTypesEndpoint { get; set; }
        public string GetDocumentTypeEndpoint { get; set; }
        public string GetDocumentTypeVersionEndpoint { get; set; }

        public string GetNotificationsEndpoint { get; set; }

        public string ValidateTaxpayerTINEndpoint { get; set; }
        public string SubmitDocumentsEndpoint { get; set; }

        public string CancelDocumentEndpoint { get; set; }

        public string RejectDocumentEndpoint { get; set; }

        public string GetRecentDocumentsEndpoint { get; set; }
        public string GetSubmissionEndpoint { get; set; }

        public string GetDocumentEndpoint { get; set; }

        public string GetDocumentDetailsEndpoint { get; set; }
        public string SearchDocumentsEndpoint { get; set; }
        public string InvoicingPortalUrl { get; set; }

        public string EInvoiceRegTIN { get; set; }
        public string EInvoiceRegType { get; set; }
        public string EInvoiceRegNumber { get; set; }

        /// <summary>
        /// This is text here but a bool in EInvoiceRestApiClientManager, so copying needs a
        /// conversion such as StringYNToBoolean, which throws on anything other than Y or N.
        /// </summary>
        public string EInvoiceRegTIN_IsSoleProprietor { get; set; }
        public byte[]? TaxpayerSoftCertFileAttachment { get; set; }
        public string TaxpayerSoftCertFileName { get; set; }
        public string TaxpayerSoftCertFilePassword { get; set; }
        public byte[]? IntermediarySoftCertFileAttachment { get; set; }
        public string IntermediarySoftCertFileName { get; set; }
        public string IntermediarySoftCertFilePassword { get; set; }
        public string ClientLoginMethod { get; set; }
        public DateTime AccessTokenLoginDateTime { get; set; }
        public string AccessTokenOnBehalfOf { get; set; }
        public string AccessToken { get; set; }
        public int AccessTokenExpiresIn { get; set; }
        public DateTime AccessTokenExpiresDateTime { get; set; }
        public DateTime? ClientSecretExpiryDate { get; set; }
        /// <summary>
        /// These dates are nullable here but not in EInvoiceRestApiClientManager, so a null must be
        /// given some value when it is copied across.
        /// </summary>
        public DateTime? IntermediarySoftCertEffectiveDate { get; set; }
        public DateTime? IntermediarySoftCertExpirationDate { get; set; }
    }

    public class ClientInfo
    {

        public string ClientID { get; set; }
        public string ClientSecret { get; set; }
    }

    /// <summary>
    /// Pairs the client credentials with the token fields, using the same names as the matching
    /// EInvoiceStore members.
    /// </summary>
    public class EInvoiceTokenInfo
    {
        public string ClientID { get; set; }
        public string ClientSecret { get; set; }
        public string AccessTokenOnBehalfOf { get; set; }
        public string AccessToken { get; set; }
        public int AccessTokenExpiresIn { get; set; }
        public DateTime AccessTokenExpiresDateTime { get; set; }
        public DateTime AccessTokenLoginDateTime { get; set; }
    }
}
