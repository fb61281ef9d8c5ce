/*
 * Registers an ERP tenant with the external SEP service, then records the result both locally and
 * in each linked Galsaro database. A MediatR command carries the company, user and SEP account
 * details. Its nested handler rejects the support account, reads the tenant's subdomain name,
 * picks the live or sandbox base URL and posts a JSON body to the endpoint resolved through
 * ApiStore. A failing HTTP status becomes a server or validation error envelope, while a
 * successful payload becomes the SEPRegistrationResponse. The handler then upserts the tenant flag
 * and SEP configuration through EF Core, followed by one raw-SQL upsert per Galsaro configuration,
 * each in its own transaction.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Contracts.Infrastructure.SEP;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.AppResources;
using JalreTro.Domain.Entities;
using JalreTro.Domain.Entities.Identity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Security;
using System.Threading;
using System.Threading.Tasks;
using static SEPRestClient.SEPRequestHelper;
using static JalreTro.Application.Common.Models.Envelope<JalreTro.Application.Features.v1_0.SEPSetup.Commands.SEPRegistration.SEPRegistrationResponse>;
using static JalreTro.AppResources.Resource;
using static System.Net.WebRequestMethods;
using System.Transactions;
using Dapper;
using System.Threading.Channels;


namespace JalreTro.Application.Features.v1_0.SEPSetup.Commands.SEPRegistration
{
    /// <summary>
    /// Request for one SEP registration; the handler copies these values into the outgoing JSON
    /// body, the local SEP configuration row and every Galsaro config row.
    /// </summary>
    public class SEPRegistrationCommand : IRequest<Envelope<SEPRegistrationResponse>>
    {
        /// <summary>
        /// Sent as SepDomainName and stored as the SEP subdomain, while the company name comes from
        /// the tenant record instead.
        /// </summary>
        public string SubdomainName { get; set; }
        public string TIN { get; set; }
        public string BRN { get; set; }
        public string Address { get; set; }
        public string Email { get; set; }
        public string Contact { get; set; }

        /// <summary>
        /// Passed through unchanged to the SEP service and stored as SEPEInvoiceCutOffDay; no range
        /// check is made here.
        /// </summary>
        public int EInvoiceCutOffDay { get; set; }
        /// <summary>
        /// Only UserEmail is read locally, stored as the SEP setup user email and the Galsaro SEP
        /// user email; the whole object is also sent to SEP.
        /// </summary>
        public UserSetupInfo userInfo { get; set; }
        /// <summary>
        /// ERPTenantID must be a GUID string, because every tenant and configuration lookup runs it
        /// through Guid.Parse.
        /// </summary>
        public ERPSetupInfo erpInfo { get; set; }
        /// <summary>
        /// Username is compared, lower-cased, against the support account and recorded as the SEP
        /// user who registered.
        /// </summary>
        public SEPSetupUser sepUser { get; set; }

        /// <summary>
        /// Selects which stored SEP registration endpoint ApiStore resolves.
        /// </summary>
        public string SepApiVersion { get; set; }


        /// <summary>
        /// Runs the remote registration first and only writes to any database after SEP reports
        /// success.
        /// </summary>
        public class SEPRegistrationCommandHandler : IRequestHandler<SEPRegistrationCommand, Envelope<SEPRegistrationResponse>>
        {
            /// <summary>
            /// Supplies both the live and the sandbox SEP base URLs; the tenant's sandbox flag
            /// picks one.
            /// </summary>
            private readonly ISepOptionsService _sepOptionsService;
            private readonly ApiService _apiService;
            private readonly IApplicationDbContext dbContext;
            private readonly IHttpContextAccessor _httpContextAccessor;
            /// <summary>
            /// Receives the serialized exception plus context on every failure caught in Handle and
            /// ExecuteCommandAsync.
            /// </summary>
            private readonly ExceptionLogService _exceptionLogService;


            public SEPRegistrationCommandHandler(ISepOptionsService sepOptionsService, ApiService apiService, IApplicationDbContext dbContext, IHttpContextAccessor httpContextAccessor, ExceptionLogService exceptionLogService)
            {
                _sepOptionsService = sepOptionsService;
                _apiService = apiService;
                this.dbContext = dbContext;
                _httpContextAccessor = httpContextAccessor;
                _exceptionLogService = exceptionLogService;
            }

            public async Task<Envelope<SEPRegistrationResponse>> Handle(SEPRegistrationCommand request, CancellationToken cancellationToken)
            {
                // The comparison is case-insensitive through ToLower, so any casing of the support
                // account name is refused before any query or HTTP call.
                if (request.sepUser.Username.ToLower() == "smart@support")
                    return Result.ServerError(Resource.ValidationError_SupportAccountNotAllowed, false);

                // companyName is null if no tenant matches the ID; it is still sent and stored as
                // is, and Guid.Parse throws outside the try block when ERPTenantID is not a GUID.
                string companyName = await dbContext.Tenants
                    .Where(x => x.Id == Guid.Parse(request.erpInfo.ERPTenantID))
                    .Select(x => x.SubdomainName)
                    .FirstOrDefaultAsync(cancellationToken);

                // Resolves the endpoint path for the "SEP" service, this command's name and the
                // requested API version from the database.
                ApiStore store = new ApiStore(this.dbContext, "SEP", nameof(SEPRegistration), request.SepApiVersion);
                if (store == null)
                    return Result.BadRequest(Resource.APIError_FailedToGetSEPRegistrationResponse, false);

                // The first AcSystemTellaNex row decides whether the sandbox URL is used.
                bool isSandbox = this.dbContext.AcSystemTellaNex.FirstOrDefaultAsync().Result.IsSandbox;
                string baseApiUrl = string.Empty;

                // Example: IsSandbox false uses SEPBaseApiUrl, and IsSandbox true uses
                // SEPBaseApiUrlSandbox.
                if (!isSandbox)
                    baseApiUrl = _sepOptionsService.GetSepOptions().SEPBaseApiUrl;
                else
                    baseApiUrl = _sepOptionsService.GetSepOptions().SEPBaseApiUrlSandbox;

                // Anonymous object whose property names define the JSON field names SEP receives,
                // so renaming one changes the wire format.
                var requestBody = new
                {
                    CompanyName = companyName,
                    SepDomainName = request.SubdomainName,
                    TIN = request.TIN,
                    BRN = request.BRN,
                    Address = request.Address,
                    Email = request.Email,
                    Contact = request.Contact,
                    EInvoiceCutOffDay = request.EInvoiceCutOffDay,
                    UserInfo = request.userInfo,
                    ERPInfo = request.erpInfo,
                    SEPUserInfo = request.sepUser
                };

                // Posts the body as JSON to the chosen base URL and stored endpoint; the body is
                // read whatever the status, since error responses also carry JSON that
                // ValidationErrorResponse reads.
                HttpResponseMessage response = await _apiService.CallWebApi(baseApiUrl, store.EndpointUrl, HttpMethod.Post, mediaType: "application/json", postData: requestBody);
                var responseString = await response.Content.ReadAsStringAsync();

                // Everything from parsing through both database updates is covered, so a non-JSON
                // body, a missing payload or a SQL error all end as one logged server error.
                try
                {
                    // Parsing happens before the status check, so a non-JSON error body reaches
                    // the catch block instead of ValidationErrorResponse.
                    JObject responseObj = JObject.Parse(responseString!);

                    if (!response.IsSuccessStatusCode)
                        return this.ValidationErrorResponse(responseObj);

                    // Successful responses are expected to wrap the result under "payload" with
                    // camel-case field names.
                    var payload = responseObj["payload"];

                    // A null sepqrPrivateKey becomes an empty string, whereas sepUrl, createdBy
                    // and successMessage stay null when absent.
                    var regResult = new SEPRegistrationResponse()
                    {
                        Id = payload.Value<string>("id")!,
                        SEPQRPrivateKey = payload.Value<string>("sepqrPrivateKey") ?? string.Empty,
                        SEPUrl = payload.Value<string>("sepUrl"),
                        CreatedBy = payload.Value<string>("createdBy"),
                        SuccessMessage = payload.Value<string>("successMessage")
                    };

                    //update local
                    var curUser = await dbContext.Users.IgnoreQueryFilters().Where(u => u.Id == _httpContextAccessor.GetUserId()).FirstOrDefaultAsync(cancellationToken);
                    // The local save runs and commits first; if the Galsaro update later throws,
                    // the local tenant and configuration changes remain saved while the caller
                    // gets a server error.
                    await UpdateLocalDatabase(curUser!, request, regResult, companyName, cancellationToken);

                    //update galsaro
                    await UpdateGalsaroDatabase(curUser!, request, regResult, companyName, cancellationToken);

                    // Only reached after both updates finish without throwing.
                    return Result.Ok(regResult);
                }
                catch (Exception ex)
                {
                    // Logs the serialized exception together with the serialized original request.
                    await _exceptionLogService.LogExceptionError("SEPRegistration", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));

                    return Result.ServerError(Resource.APIError_FailedToRegisterSEP, false);
                }
            }

            /// <summary>
            /// Marks the tenant as SEP-registered and upserts its SEP configuration keyed by
            /// TenantID, committing both in one SaveChangesAsync.
            /// </summary>
            private async Task UpdateLocalDatabase(ApplicationUser currentUser,
                                                   SEPRegistrationCommand request,
                                                   SEPRegistrationResponse response,
                                                   string companyName,
                                                   CancellationToken cancellationToken)
            {
                //update current tenant
                Tenant? curTenant = await dbContext.Tenants.IgnoreQueryFilters().FirstOrDefaultAsync(x => x.Id == Guid.Parse(request.erpInfo.ERPTenantID), cancellationToken);
                
                // A missing tenant is skipped silently; the configuration upsert still runs.
                if (curTenant != null)
                {
                    curTenant.IsSEPRegistered = true;
                    dbContext.Tenants.Update(curTenant);
                }

                //update sepconfigurations
                AcSmartSEPConfigurations? curSmartSEPConfig = await dbContext.AcSmartSEPConfigurations
                                                                             .IgnoreQueryFilters()
                                                                             .FirstOrDefaultAsync(x => x.TenantID == Guid.Parse(request.erpInfo.ERPTenantID), cancellationToken);

                // An existing row is overwritten field by field, so repeating a registration
                // replaces the stored SEP tenant ID, URL and key with the newest response.
                if (curSmartSEPConfig != null)
                {
                    curSmartSEPConfig.SEPCompanyTIN = request.TIN;
                    curSmartSEPConfig.SEPCompanyBRN = request.BRN;
                    curSmartSEPConfig.SEPCompanyName = companyName;
                    curSmartSEPConfig.SEPCompanyAddress = request.Address;
                    curSmartSEPConfig.SEPCompanyEmail = request.Email;
                    curSmartSEPConfig.SEPCompanyContactNo = request.Contact;
                    curSmartSEPConfig.SEPSubdomainName = request.SubdomainName;
                    curSmartSEPConfig.SEPSetupUserEmail = request.userInfo.UserEmail;
                    curSmartSEPConfig.SEPRegisteredBySEPUser = request.sepUser.Username;
                    curSmartSEPConfig.SEPRegisteredByERPUser = currentUser.Id;
                    curSmartSEPConfig.SEPRegisteredByERPEmail = currentUser.Email;
                    curSmartSEPConfig.SEPTenantID = response.Id;
                    curSmartSEPConfig.SEPUrl = response.SEPUrl;
                    curSmartSEPConfig.SEPQRPrivateKey = response.SEPQRPrivateKey;
                    curSmartSEPConfig.SEPEInvoiceCutOffDay = request.EInvoiceCutOffDay;

                    dbContext.AcSmartSEPConfigurations.Update(curSmartSEPConfig);
                }
                else
                {
                    // First registration for this tenant creates the row with the same values the
                    // update branch sets.
                    AcSmartSEPConfigurations newSmartSEPConfig = new AcSmartSEPConfigurations()
                    {
                        TenantID = Guid.Parse(request.erpInfo.ERPTenantID),
                        SEPCompanyTIN = request.TIN,
                        SEPCompanyBRN = request.BRN,
                        SEPCompanyName = companyName,
                        SEPCompanyAddress = request.Address,
                        SEPCompanyEmail = request.Email,
                        SEPCompanyContactNo = request.Contact,
                        SEPSubdomainName = request.SubdomainName,
                        SEPSetupUserEmail = request.userInfo.UserEmail,
                        SEPRegisteredBySEPUser = request.sepUser.Username,
                        SEPRegisteredByERPUser = currentUser.Id,
                        SEPRegisteredByERPEmail = currentUser.Email,
                        SEPTenantID = response.Id,
                        SEPUrl = response.SEPUrl,
                        SEPQRPrivateKey = response.SEPQRPrivateKey,
                        SEPEInvoiceCutOffDay = request.EInvoiceCutOffDay,
                    };
                    
                    dbContext.AcSmartSEPConfigurations.Add(newSmartSEPConfig);
                }

                // One save covers the tenant flag and the configuration change, so either both are
                // written or neither is.
                await dbContext.SaveChangesAsync(cancellationToken);
            }

            /// <summary>
            /// For each Galsaro configuration of the tenant, opens that configuration's own SQL
            /// Server database and inserts or updates the AcTellaNexGalsaRoConfig row whose ID
            /// equals the configuration ID. Each configuration commits in a separate transaction,
            /// so a failure on one leaves earlier ones committed and later ones untouched.
            /// </summary>
            private async Task UpdateGalsaroDatabase(ApplicationUser currentUser,
                                                     SEPRegistrationCommand request,
                                                     SEPRegistrationResponse response,
                                                     string companyName,
                                                     CancellationToken cancellationToken)
            {
                // On Windows this lets a TransactionScope escalate to a distributed transaction
                // when System.Transactions requires one.
                if (OperatingSystem.IsWindows())
                TransactionManager.ImplicitDistributedTransactions = true;
                // Zero matching configurations means the loop does nothing and the method returns
                // without touching any Galsaro database.
                var galsaroConfigs = await dbContext.AcGalsaroConfigurations.IgnoreQueryFilters().Where(x => x.TenantID == Guid.Parse(request.erpInfo.ERPTenantID)).ToListAsync();
                foreach (var config in galsaroConfigs)
                {
                    string query = string.Empty;

                    // RequiresNew gives each configuration its own ReadCommitted transaction with
                    // a one-minute timeout; async flow is enabled so the ambient transaction
                    // survives the await in ExecuteCommandAsync.
                    using (TransactionScope tranScope = new TransactionScope(TransactionScopeOption.RequiresNew,
                                                new System.Transactions.TransactionOptions()
                                                {
                                                    IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                                                    Timeout = TimeSpan.FromMinutes(1)
                                                },
                                                TransactionScopeAsyncFlowOption.Enabled))
                    {
                        // The stored connection string goes through
                        // EncryptionService.DecodeFromBase64 before use; the connection opened
                        // inside the scope enlists in its transaction.
                        using (var con = new Microsoft.Data.SqlClient.SqlConnection(EncryptionService.DecodeFromBase64(config.GalsaroConStr)))
                        {
                            con.Open();

                            // Existence check that decides between UPDATE and INSERT for this
                            // configuration's row.
                            string sqlDocNo = @"SELECT AcTellaNexGalsaRoConfigID FROM AcTellaNexGalsaRoConfig WHERE AcTellaNexGalsaRoConfigID = @GalsaroConfigID";

                            var cmd = new Microsoft.Data.SqlClient.SqlCommand(sqlDocNo, con);
                            cmd.CommandTimeout = 300;
                            // The ID is upper-cased, and the same form is passed to the upsert so
                            // both statements target the same key.
                            cmd.Parameters.AddWithValue("@GalsaroConfigID", config.ID.ToString().ToUpper());

                            using (Microsoft.Data.SqlClient.SqlDataReader reader = cmd.ExecuteReader())
                            {
                                // Only whether a row exists matters; the reader is closed before
                                // the next command because the connection then runs a second
                                // command.
                                bool hasRows = reader.HasRows;
                                reader.Close();

                                //check if exists
                                string sqlAcTellaNexGalsaRoConfig = string.Empty;
                                // Existing row: overwrite all SEP and ERP fields, set the editor
                                // and edit date and increment Stamp.
                                if (hasRows)
                                    sqlAcTellaNexGalsaRoConfig = @"
                                UPDATE AcTellaNexGalsaRoConfig SET 
                                    AcTellaNexGalsaRoConfigDesc = @GalsaroConfigDesc,
                                    AcSmartSEPTenantID = @SEPTenantID,
                                    AcSmartSEPUserEmail = @SEPUserEmail,
                                    AcSmartSEPUserID = @SEPUserID,
                                    SEPCompanyTIN = @SEPCompanyTIN,
                                    SEPCompanyBRN = @SEPCompanyBRN, 
                                    SEPCompanyName = @SEPCompanyName, 
                                    SEPCompanyAddress = @SEPCompanyAddress, 
                                    SEPCompanyEmail = @SEPCompanyEmail, 
                                    SEPCompanyContactNo = @SEPCompanyContactNo, 
                                    SEPSubDomainName = @SEPSubDomainName, 
                                    SEPUrl = @SEPUrl, 
                                    AcTellaNexTenantID = @ERPTenantID, 
                                    AcTellaNexUserEmail = @ERPUserEmail, 
                                    AcTellaNexUserID = @ERPUserID, 
                                    TellaNexGalsaRoConnectionString = @GalsaRoConnectionString,
                                    SEPQRPrivateKey = @SEPQRPrivateKey,
                                    EditBy = 'TellaNex',
                                    EditDate = @EditDate,
                                    Stamp = Stamp + 1
                                WHERE AcTellaNexGalsaRoConfigID = @GalsaroConfigID";
                                else
                                    sqlAcTellaNexGalsaRoConfig = @"
                                INSERT INTO AcTellaNexGalsaRoConfig 
                                    (AcTellaNexGalsaRoConfigID, AcTellaNexGalsaRoConfigDesc, AcSmartSEPTenantID,
                                    AcSmartSEPUserEmail, AcSmartSEPUserID, SEPCompanyTIN, 
                                    SEPCompanyBRN, SEPCompanyName, SEPCompanyAddress, 
                                    SEPCompanyEmail, SEPCompanyContactNo, SEPSubDomainName,
                                    SEPUrl, AcTellaNexTenantID, AcTellaNexUserEmail,
                                    AcTellaNexUserID, TellaNexGalsaRoConnectionString, SEPQRPrivateKey, 
                                    CreateBy, CreateDate, EditBy, EditDate)
                                VALUES 
                                    (@GalsaroConfigID, @GalsaroConfigDesc, @SEPTenantID, @SEPUserEmail, 
                                    @SEPUserID, @SEPCompanyTIN, @SEPCompanyBRN, @SEPCompanyName,
                                    @SEPCompanyAddress, @SEPCompanyEmail, @SEPCompanyContactNo, @SEPSubDomainName,
                                    @SEPUrl, @ERPTenantID, @ERPUserEmail, @ERPUserID,
                                    @GalsaRoConnectionString, @SEPQRPrivateKey, 
                                    'TellaNex', @EditDate, 'TellaNex', @EditDate)";

                                // query is reset for each configuration, so it always holds
                                // exactly one statement here.
                                query += sqlAcTellaNexGalsaRoConfig + "\n\n";
                            }

                            // Runs the chosen statement on the same connection inside the
                            // configuration's transaction scope.
                            using (var cmdAcTellaNexGalsaRoConfig = new Microsoft.Data.SqlClient.SqlCommand(query, con))
                            {
                                AddParameter(cmdAcTellaNexGalsaRoConfig, "@GalsaroConfigID", config.ID.ToString().ToUpper());
                                AddParameter(cmdAcTellaNexGalsaRoConfig, "@GalsaroConfigDesc", config.GalsaroDesc);
                                // The SEP tenant ID and ERP IDs are upper-cased before storage,
                                // matching the upper-cased configuration ID.
                                AddParameter(cmdAcTellaNexGalsaRoConfig, "@SEPTenantID", response.Id.ToUpper());
                                AddParameter(cmdAcTellaNexGalsaRoConfig, "@SEPUserEmail", request.userInfo.UserEmail);
                                AddParameter(cmdAcTellaNexGalsaRoConfig, "@SEPUserID", response.CreatedBy);
                                AddParameter(cmdAcTellaNexGalsaRoConfig, "@SEPCompanyTIN", request.TIN);
                                AddParameter(cmdAcTellaNexGalsaRoConfig, "@SEPCompanyBRN", request.BRN);
                                AddParameter(cmdAcTellaNexGalsaRoConfig, "@SEPCompanyName", companyName);
                                AddParameter(cmdAcTellaNexGalsaRoConfig, "@SEPCompanyAddress", request.Address);
                                AddParameter(cmdAcTellaNexGalsaRoConfig, "@SEPCompanyEmail", request.Email);
                                AddParameter(cmdAcTellaNexGalsaRoConfig, "@SEPCompanyContactNo", request.Contact);
                                AddParameter(cmdAcTellaNexGalsaRoConfig, "@SEPSubDomainName", request.SubdomainName);
                                AddParameter(cmdAcTellaNexGalsaRoConfig, "@SEPUrl", response.SEPUrl);
                                AddParameter(cmdAcTellaNexGalsaRoConfig, "@ERPTenantID", request.erpInfo.ERPTenantID.ToUpper());
                                AddParameter(cmdAcTellaNexGalsaRoConfig, "@ERPUserEmail", currentUser.Email);
                                AddParameter(cmdAcTellaNexGalsaRoConfig, "@ERPUserID", currentUser.Id.ToUpper());
                                // Stores the connection string exactly as kept in the
                                // configuration, not the decoded form used to connect.
                                AddParameter(cmdAcTellaNexGalsaRoConfig, "@GalsaRoConnectionString", config.GalsaroConStr);
                                AddParameter(cmdAcTellaNexGalsaRoConfig, "@SEPQRPrivateKey", response.SEPQRPrivateKey);
                                // The edit date is local server time sent as text in yyyy-MM-dd
                                // HH:mm:ss form, and the INSERT uses it for both create and edit
                                // dates.
                                AddParameter(cmdAcTellaNexGalsaRoConfig, "@EditDate", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));

                                await ExecuteCommandAsync(cmdAcTellaNexGalsaRoConfig, cancellationToken);
                            }

                            con.Close();
                        }

                        // Commits this configuration's changes; if anything above throws, the
                        // scope is disposed without Complete and its work rolls back.
                        tranScope.Complete();
                    }
                }
            }

            /// <summary>
            /// Null values become an empty string instead of DBNull, so, for example, a missing
            /// createdBy is stored as '' in AcSmartSEPUserID.
            /// </summary>
            private static void AddParameter(Microsoft.Data.SqlClient.SqlCommand cmd, string name, object? value)
            {
                cmd.Parameters.AddWithValue(name, value ?? string.Empty);
            }

            /// <summary>
            /// Executes the upsert and treats zero affected rows as failure, so an UPDATE whose row
            /// vanished after the existence check also fails.
            /// </summary>
            private async Task ExecuteCommandAsync(Microsoft.Data.SqlClient.SqlCommand cmd, CancellationToken cancellationToken)
            {
                try
                {
                    int rowsAffected = await cmd.ExecuteNonQueryAsync(cancellationToken);

                    if (rowsAffected == 0)
                    {
                        // The zero-row exception is caught by the catch below, logged and rethrown
                        // like any SQL error.
                        throw new Exception("No rows were updated.");
                    }
                }
                catch (Exception ex)
                {
                    // The log entry joins the command text, the parameter collection text and the
                    // serialized exception with semicolons.
                    await _exceptionLogService.LogExceptionError("SEPRegistration", "ExecuteCommandAsync", cmd.CommandText + ";" + cmd.Parameters?.ToString() + ";" + JsonConvert.SerializeObject(ex), null);
                    // The rethrown exception carries only the original message, and it travels up
                    // through UpdateGalsaroDatabase into Handle's catch.
                    throw new Exception($"SQL execution error: {ex.Message}");
                }
            }

            /// <summary>
            /// Maps a non-success SEP response to an envelope: a Status of 500 becomes a server
            /// error with SEP's ErrorMessage, and anything else becomes a 422 validation error.
            /// </summary>
            private Envelope<SEPRegistrationResponse> ValidationErrorResponse(JObject responseObj)
            {
                string status = responseObj["Status"]?.ToString();

                // Status is compared as text, so both numeric 500 and string "500" match; a
                // missing Status falls through to validation handling.
                if (status == ((int)HttpStatusCode.InternalServerError).ToString())
                    return Result.ServerError(responseObj["ErrorMessage"]?.ToString(), false);

                var jsonArray = responseObj["ValidationErrors"] as JArray;
                var validationErrors = new Dictionary<string, string>();

                // A missing or non-array ValidationErrors yields an empty error dictionary, still
                // returned with status 422.
                if (jsonArray != null)
                {
                    foreach (var item in jsonArray)
                    {
                        string name = item["Name"].ToString();
                        string reason = item["Reason"].ToString();

                        // Names that repeat keep the last reason, e.g. two "TIN" entries leave
                        // only the second reason.
                        validationErrors[name] = reason;
                    }
                }

                return Result.AddErrors(validationErrors, HttpStatusCode.UnprocessableEntity, null, false);
            }
        }
    }
}
