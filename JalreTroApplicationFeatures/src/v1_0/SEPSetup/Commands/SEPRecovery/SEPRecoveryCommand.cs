/*
 * Restores a tenant's SEP link in two calls. Step 1 posts the TIN to the SEP recovery endpoint and
 * returns the recovered details found in the reply's payload. Step 2 takes those details plus one
 * or more Galsaro database connections. It reads each database's AcTellaNexGalsaRoConfig row for
 * the SEP tenant and writes the base64-encoded connection string back to that row. It then adds
 * Galsaro configuration, SEP configuration and tenant rows to the application database inside one
 * context transaction. The handler keeps nothing between steps, so Step 2 depends on the caller
 * sending the Step 1 result back in sepRecoveryData.
 */
using Dapper;
using FluentFTP.Helpers;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Contracts.Infrastructure.SEP;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.AppResources;
using JalreTro.Domain.Entities;
using SmartEInvoiceRestClient;
using SmartSEPRestClient;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Security.Cryptography;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using System.Web;
using static Dapper.SqlMapper;
using TenantData = JalreTro.Domain.Entities.Tenant;

namespace JalreTro.Application.Features.v1_0.SEPSetup.Commands.SEPRecovery
{
	/// <summary>
	/// MediatR request carrying the input for both steps, with Step selecting which one runs; TIN
	/// is read only by Step 1, while GalsaroConfigs and sepRecoveryData are read only by Step 2.
	/// </summary>
	public class SEPRecoveryCommand : IRequest<Envelope<SEPRecoveryResponse>>
	{
		public string TIN { get; set; }
        /// <summary>
        /// Step 2 needs at least one entry here: only the first entry's connection is used for the
        /// AcSystemTellaNex table check, and then every entry is processed in list order.
        /// </summary>
        public List<GalsaroConfigForPost> GalsaroConfigs { get; set; } = new();
        public String SepApiVersion { get; set; }
		/// <summary>
		/// Only 1 and 2 are accepted; any other value, including the default 0, yields the
		/// invalid-step BadRequest.
		/// </summary>
		public int Step { get; set; }
		/// <summary>
		/// Expected to hold the recovered SEP details; ERPTenantID must parse as a Guid, otherwise
		/// Step 2 ends in its catch block with a ServerError.
		/// </summary>
		public SEPRecoveryData sepRecoveryData { get; set; }

        public List<GalsaroData> GalsaroDataList { get; set; } = new();

        public class SEPRecoveryCommandHandler:IRequestHandler<SEPRecoveryCommand, Envelope<SEPRecoveryResponse>>
		{
			private readonly ISepOptionsService _sepOptionsService;
			private readonly ApiService _apiService;
			private readonly IApplicationDbContext _dbContext;
            private readonly IHttpContextAccessor _httpContextAccessor;
            private readonly TellaNexUpdateService _tellaNexUpdateService;
            private readonly ExceptionLogService _exceptionLogService;

            public SEPRecoveryCommandHandler(
				ISepOptionsService sepOptionsService,
				ApiService apiService,
				IApplicationDbContext dbContext,
                IHttpContextAccessor httpContextAccessor,
                ExceptionLogService exceptionLogService
                )
			{
				_sepOptionsService = sepOptionsService;
				_apiService = apiService;
				_dbContext = dbContext;
                _httpContextAccessor = httpContextAccessor;
                _exceptionLogService = exceptionLogService;
            }

			/// <summary>
			/// Dispatches purely on Step; the two step methods share nothing except what arrives in
			/// the request.
			/// </summary>
			public async Task<Envelope<SEPRecoveryResponse>> Handle(SEPRecoveryCommand request, CancellationToken cancellationToken)
			{


                if (request.Step == 1)
                {



                    return await HandleStep1(request, cancellationToken);
                }
				else if (request.Step == 2)
				{

                    return await HandleStep2(request, cancellationToken);
				}
                else
                {
                    return Envelope<SEPRecoveryResponse>.Result.BadRequest(Resource.SEPRecovery_ValidationError_InvalidStep, false);
                }
				
			}

			private async Task<Envelope<SEPRecoveryResponse>> HandleStep1(SEPRecoveryCommand request, CancellationToken cancellationToken)
			{
				// Looks up the SEPRecovery endpoint URL for the requested API version through the
				// database-backed endpoint store.
				ApiStore SEPRecoveryEndpoint = new ApiStore(_dbContext, "SEP", "SEPRecovery", request.SepApiVersion);
                if (SEPRecoveryEndpoint == null)
                {
                    return Envelope<SEPRecoveryResponse>.Result.BadRequest(Resource.SEPRecovery_ValidationError_InvalidSEPEndpoint,false);
                }

				// Reads IsSandbox from the first AcSystemTellaNex row; with no row
				// FirstOrDefaultAsync yields false, so the production base URL is chosen.
				bool isSandbox = await _dbContext.AcSystemTellaNex.Select(x=>x.IsSandbox).FirstOrDefaultAsync(cancellationToken);
                // Base API URL from the configuration
                string sepApiBaseUrl = isSandbox ? _sepOptionsService.GetSepOptions().SEPBaseApiUrlSandbox : _sepOptionsService.GetSepOptions().SEPBaseApiUrl;

                // Only the TIN is posted, as an anonymous object sent with content type
                // application/json.
                var sepPostdata = new { TIN = request.TIN };

                HttpResponseMessage sepResp = await _apiService.CallWebApi(sepApiBaseUrl, SEPRecoveryEndpoint.EndpointUrl, HttpMethod.Post, "application/json", sepPostdata, null);
                // The body is read whatever the status, so error replies can still be parsed for
                // their messages.
                string sepRespContent = await sepResp.Content.ReadAsStringAsync(cancellationToken);

				// Only parsing and mapping sit inside this try; the HTTP call and body read above
				// are outside it.
				try
				{
                    // Parsing comes before the status check, so a body that is not JSON, even from
                    // a failed call, lands in the catch block and becomes the generic
                    // failed-to-access ServerError.
                    JObject responseObj = JObject.Parse(sepRespContent);
                    if (!sepResp.IsSuccessStatusCode)
                    {
                        return ValidationErrorResponse(responseObj);
   
                    }

                    // The recovered details live under the payload property; if it is absent,
                    // ToObject on null throws and the catch block answers with a ServerError.
                    var payload = responseObj["payload"];
                    var response = payload.ToObject<SEPRecoveryResponse>();

                    return Envelope<SEPRecoveryResponse>.Result.Ok(response);
                }
				catch (Exception ex)
				{
                    // Logs the serialized exception together with a reduced copy of the request
                    // that leaves connection strings out.
                    await _exceptionLogService.LogExceptionError("SEPRecovery", "HandleStep1", JsonConvert.SerializeObject(ex), SerializeRequestForLog(request));

                    return Envelope<SEPRecoveryResponse>.Result.ServerError(Resource.SEPRecovery_ValidationError_FailedToAccessSEP, false);

                }
				

			}

			public async Task<Envelope<SEPRecoveryResponse>> HandleStep2(SEPRecoveryCommand request, CancellationToken cancellationToken)
			{
                // Every Galsaro database lookup below filters on this SEP tenant ID.
                var sepTenantID = request.sepRecoveryData.SEPTenantID;

                var validationErrors = new List<string>();
                var successMessages = new List<string>();
                var galsaroDataList = new List<GalsaroData>(); // To store multiple GalsaroData objects

                // The existence check expects a base64 string, so a raw connection string is
                // encoded here and decoded again inside the check; only the first config is
                // checked.
                bool tableExists = await CheckIfAcSystemTellaNexTableExists(request.GalsaroConfigs[0].IsEncoded ? request.GalsaroConfigs[0].GalsaroConStr : EncryptionService.EncodeToBase64(request.GalsaroConfigs[0].GalsaroConStr), request.GalsaroConfigs[0].DatabaseName, cancellationToken);
                if (!tableExists)
                {
                    return Envelope<SEPRecoveryResponse>.Result.ServerError(string.Format(Resource.SEPRecovery_ValidationError_TableAcSystemTellaNexDoesNotExist, request.GalsaroConfigs[0].DatabaseName), false);
                }
                
                // Suppress keeps any ambient System.Transactions transaction from enlisting the
                // connections opened inside, leaving the explicit context transaction below as the
                // only one for the application database.
                using (var scope = new TransactionScope(TransactionScopeOption.Suppress, TransactionScopeAsyncFlowOption.Enabled))
                {
                    // Check if there's an existing transaction
                    if (_dbContext.Database.CurrentTransaction != null)
                    {
                        return Envelope<SEPRecoveryResponse>.Result.ServerError(Resource.SEPRecovery_ValidationError_ExistingTransactionFound, false);
                    }

                    // Early returns that skip RollbackAsync still undo the context work, because
                    // disposing an uncommitted transaction rolls it back.
                    using (var transaction = await _dbContext.Database.BeginTransactionAsync(cancellationToken))
                    {
                        try
                        {
                            // First pass: reads and rewrites each Galsaro database's config row
                            // and collects the results. Nothing is added to the application
                            // database until every config has produced a row.
                            foreach (var config in request.GalsaroConfigs)
                            {
                                // A blank database name ends the whole request at once, unlike a
                                // missing row, which is collected and reported together with the
                                // others.
                                if (string.IsNullOrEmpty(config.DatabaseName))
                                {
                                    return Envelope<SEPRecoveryResponse>.Result.ServerError(Resource.SEPRecovery_ValidationError_DatabaseNameMissingFromConfiguration, false);
                                }

                                // The connection must be opened with the plain-text form, so
                                // encoded input is decoded first.
                                var connectionString = config.IsEncoded
                                    ? EncryptionService.DecodeFromBase64(config.GalsaroConStr)
                                    : config.GalsaroConStr;

                                using (var con = new SqlConnection(connectionString))
                                {
                                    await con.OpenAsync(cancellationToken);

                                    // Doubles each closing bracket so the name stays inside the
                                    // bracket-quoted identifier; for example a]b becomes [a]]b] in
                                    // the query.
                                    string databasePrefix = config.DatabaseName.Replace("]", "]]");
                                    // Reads the config row across databases by three-part name;
                                    // the database name is spliced into the text, while the tenant
                                    // ID stays a query parameter.
                                    string sqlGalsaroConfig = $@"
                                SELECT 
                                    AcTellaNexGalsaRoConfigID,
                                    AcTellaNexGalsaRoConfigDesc,
                                    AcSmartSEPTenantID,
                                    AcSmartSEPUserEmail,
                                    AcSmartSEPUserID,
                                    IsActive,
                                    SEPCompanyTIN,
                                    SEPCompanyBRN,
                                    SEPCompanyName,
                                    SEPCompanyAddress,
                                    SEPCompanyEmail,
                                    SEPCompanyContactNo,
                                    SEPSubDomainName,
                                    SEPUrl,
                                    AcTellaNexTenantID,
                                    AcTellaNexUserEmail,
                                    AcTellaNexUserID,
                                    TellaNexGalsaRoConnectionString
                                FROM [{databasePrefix}].dbo.AcTellaNexGalsaRoConfig
                                WHERE AcSmartSEPTenantID = @SEPTenantID";

                                    // Returns a dynamic row or null; if several rows match, only
                                    // the first is used.
                                    var configData = await con.QueryFirstOrDefaultAsync(
                                        sqlGalsaroConfig,
                                        new { SEPTenantID = sepTenantID });

                                    // Missing rows are collected rather than returned at once, so
                                    // a single response can list every database that lacks the
                                    // tenant.
                                    if (configData == null)
                                    {
                                        validationErrors.Add(string.Format(Resource.SEPRecovery_ValidationError_DataNotFoundInDatabase, config.DatabaseName) + Environment.NewLine);
                                        continue;
                                    }

                                    // Create and populate GalsaroData
                                    var galsaroData = new GalsaroData
                                    {
                                        ConfigId = Guid.Parse(configData.AcTellaNexGalsaRoConfigID),
                                        GalsaroDesc = configData.AcTellaNexGalsaRoConfigDesc,
                                        SepUrl = configData.SEPUrl,
                                        SepUserEmail = configData.AcSmartSEPUserEmail,
                                        ErpUserId = configData.AcTellaNexUserID,
                                        ErpUserEmail = configData.AcTellaNexUserEmail,
                                        SeptTenantID = configData.AcSmartSEPTenantID,
                                        SepCompanyTIN = configData.SEPCompanyTIN,
                                        SepCompanyBRN = configData.SEPCompanyBRN,
                                        SepCompanyName = configData.SEPCompanyName,
                                        SepCompanyAddress = configData.SEPCompanyAddress,
                                        SepCompanyEmail = configData.SEPCompanyEmail,
                                        SepCompanyContactNo = configData.SEPCompanyContactNo,
                                        SepSubdomainName = configData.SEPSubDomainName,
                                        ConnectionString = config.IsEncoded ? config.GalsaroConStr : EncryptionService.EncodeToBase64(config.GalsaroConStr)
                                    };

                                    // Add to the response list for return
                                    galsaroDataList.Add(galsaroData);


                                    // Update the connection string in the configuration table
                                    var encodedConStr = config.IsEncoded
                                        ? config.GalsaroConStr
                                        : EncryptionService.EncodeToBase64(config.GalsaroConStr);

                                    // Stores the base64-encoded connection string back into the
                                    // same row, matched by the config ID just read.
                                    var updateSql = $@"
								    UPDATE [{databasePrefix}].dbo.AcTellaNexGalsaRoConfig
								    SET TellaNexGalsaRoConnectionString = @UpdatedConnectionString
								    WHERE AcTellaNexGalsaRoConfigID = @ConfigId";

                                    // Runs on this Galsaro connection rather than the context
                                    // transaction, so the update stands on its own even when a
                                    // later step rolls back.
                                    await con.ExecuteAsync(updateSql, new
                                    {
                                        UpdatedConnectionString = encodedConStr,
                                        ConfigId = configData.AcTellaNexGalsaRoConfigID
                                    });
                                    con.Close();
                                }
                            }

                            // Handle validation errors if any
                            if (validationErrors.Any())
                            {
                                // Any missing row aborts here, before anything is added to the
                                // application database. Each entry ends with a newline and the
                                // entries are joined with <br />, so two missing databases give
                                // two lines in an HTML-rendered message.
                                await transaction.RollbackAsync(cancellationToken);
                                return Envelope<SEPRecoveryResponse>.Result.ServerError(string.Join("<br />", validationErrors), false);
                            }

                            //insert data to update target database configure data table and smart configure table 
                            foreach (GalsaroData galsaroData in galsaroDataList)
                            {
                                // Positions line up with GalsaroConfigs because reaching this loop
                                // means no config was skipped; the Nth GalsaroData came from the
                                // Nth config and takes that config's database name.
                                var galsaroResult = await InsertGalsaroConfigDataFromRecovery(request, galsaroData.ConfigId, galsaroData.GalsaroDesc, galsaroData.ConnectionString, request.GalsaroConfigs[galsaroDataList.IndexOf(galsaroData)].DatabaseName, cancellationToken);
                                // A config ID that already exists comes back as BadRequest and
                                // stops the loop, and inserts made on earlier passes are rolled
                                // back with it.
                                if (galsaroResult.HttpStatusCode != System.Net.HttpStatusCode.OK)
                                {
                                    await transaction.RollbackAsync(cancellationToken);
                                    return galsaroResult;
                                }

                                // Adds the SEP configuration only when none exists for the ERP
                                // tenant. The row saved on the first pass is visible inside the
                                // same transaction, so with two configs only the first one's SEP
                                // URL, emails, company name and address are stored.
                                var smartConfigResult = await InsertSmartConfigureDataFromRecovery(request, galsaroData.SepUrl, galsaroData.SepUserEmail, galsaroData.ErpUserId, galsaroData.ErpUserEmail, galsaroData.SepCompanyName, galsaroData.SepCompanyAddress, cancellationToken);
                                if (smartConfigResult.HttpStatusCode != System.Net.HttpStatusCode.OK)
                                {
                                    await transaction.RollbackAsync(cancellationToken);
                                    return smartConfigResult;
                                }
                            }

                            //insert tenant data to tenant table
                            var tenantResult = await InsertTenantDataFromRecovery(request, cancellationToken);
                            // The tenant row is handled once, after all configs, and is added only
                            // if no tenant with that ID exists.
                            if (tenantResult.HttpStatusCode != System.Net.HttpStatusCode.OK)
                            {
                                await transaction.RollbackAsync(cancellationToken);
                                return tenantResult;
                            }


                            // Commit the transaction if everything is successful
                            await transaction.CommitAsync(cancellationToken);

                            var response = new SEPRecoveryResponse
                            {
                                SuccessMessage = string.Join("\n", successMessages),
                            };

                            return Envelope<SEPRecoveryResponse>.Result.Ok(response);
                        }
                        catch (Exception ex)
                        {
                            // Covers failures such as an unparsable ERPTenantID or config ID, a
                            // failed connection or a SQL error. The context transaction is rolled
                            // back, the error is logged, and its message is returned inside a
                            // ServerError.
                            await transaction.RollbackAsync(cancellationToken);

                            await _exceptionLogService.LogExceptionError("SEPRecovery", "HandleStep2", JsonConvert.SerializeObject(ex), SerializeRequestForLog(request));

                            return Envelope<SEPRecoveryResponse>.Result.ServerError(string.Format(Resource.SEPRecovery_ValidationError_ErrorOccurred, ex.Message), false);
                        }
                    }
                } 
			}

            /// <summary>
            /// Adds a tenant with ID ERPTenantID when none exists, marks it SEP-registered and uses
            /// the recovered company name as its subdomain name. An existing tenant is left
            /// unchanged and still yields Ok. A malformed ID makes Guid.Parse throw, which the Step
            /// 2 catch block handles.
            /// </summary>
            private async Task<Envelope<SEPRecoveryResponse>> InsertTenantDataFromRecovery(SEPRecoveryCommand request, CancellationToken cancellationToken)
            {
                var existingTenant = await _dbContext.Tenants
                    .FirstOrDefaultAsync(t => t.Id == Guid.Parse(request.sepRecoveryData.ERPTenantID), cancellationToken);

                if (existingTenant == null)
                {
                    var newTenant = new TenantData
                    {
                        Id = Guid.Parse(request.sepRecoveryData.ERPTenantID),
                        SubdomainName = request.sepRecoveryData.SEPCompanyName,
                        Enabled = request.sepRecoveryData.Enabled,
                        IsSEPRegistered = true,
                        CreatedBy = "SMART Recovery",
                        CreatedOn = DateTime.Now,
                        ModifiedBy = null,
                        ModifiedOn = null,
                        DeletedBy = null,
                        DeletedOn = null,
                        ConcurrencyStamp = null,
                    };

                    await _dbContext.Tenants.AddAsync(newTenant, cancellationToken);
                    // SaveChanges runs inside the caller's open transaction, so the insert is kept
                    // only once Step 2 commits.
                    await _dbContext.SaveChangesAsync(cancellationToken);
                }

                return Envelope<SEPRecoveryResponse>.Result.Ok();
            }

            /// <summary>
            /// Adds at most one AcSmartSEPConfigurations row per ERP tenant. Most fields come from
            /// sepRecoveryData, while the SEP URL, setup email, ERP user and the company name and
            /// address come from the Galsaro row passed in. An existing row is kept as it is and
            /// still counts as success.
            /// </summary>
            private async Task<Envelope<SEPRecoveryResponse>> InsertSmartConfigureDataFromRecovery(SEPRecoveryCommand request, string sepUrl, string sepUserEmail, string erpUserId, string erpUserEmail, string sepCompanyName, string sepCompanyAddress, CancellationToken cancellationToken)
            {
                var existingConfig = await _dbContext.AcSmartSEPConfigurations
                    .FirstOrDefaultAsync(config => config.TenantID == Guid.Parse(request.sepRecoveryData.ERPTenantID),cancellationToken);

                if (existingConfig == null)
                {
                    var newSmartConfig = new AcSmartSEPConfigurations
                    {
                        TenantID = Guid.Parse(request.sepRecoveryData.ERPTenantID),
                        SEPTenantID = request.sepRecoveryData.SEPTenantID,
                        SEPCompanyTIN = request.sepRecoveryData.SEPCompanyTIN,
                        SEPCompanyBRN = request.sepRecoveryData.SEPCompanyBRN,
                        SEPCompanyName = sepCompanyName,
                        SEPCompanyAddress = sepCompanyAddress,
                        SEPCompanyEmail = request.sepRecoveryData.SEPCompanyEmail,
                        SEPCompanyContactNo = request.sepRecoveryData.SEPCompanyContactNo,
                        SEPSubdomainName = request.sepRecoveryData.SEPSubdomainName,
                        SEPUrl = sepUrl,
                        SEPSetupUserEmail = sepUserEmail,
                        SEPRegisteredBySEPUser = "SMART Recovery",
                        SEPRegisteredByERPUser = erpUserId,
                        SEPRegisteredByERPEmail = erpUserEmail,
                        SEPEInvoiceCutOffDay = request.sepRecoveryData.SEPEInvoiceCutOffDay,
                        CreatedBy = "SMART Recovery",
                        CreatedOn = DateTime.Now,
                        ModifiedBy = null,
                        ModifiedOn = null,
                        DeletedBy = null,
                        DeletedOn = null,
                        ConcurrencyStamp = null,
                    };

                    await _dbContext.AcSmartSEPConfigurations.AddAsync(newSmartConfig, cancellationToken);
                    await _dbContext.SaveChangesAsync(cancellationToken);
                }

                return Envelope<SEPRecoveryResponse>.Result.Ok();
            }

            /// <summary>
            /// Turns one recovered Galsaro connection into an AcGalsaroConfigurations row. It
            /// decodes the base64 connection string, pulls out the user and password, and looks up
            /// the server name. It then saves the row under the config ID read from the Galsaro
            /// database.
            /// </summary>
            private async Task<Envelope<SEPRecoveryResponse>> InsertGalsaroConfigDataFromRecovery(SEPRecoveryCommand request, Guid configId, string galsaroDesc, string connectionString, string databaseName, CancellationToken cancellationToken)
            {
                var decodedConnectionString = EncryptionService.DecodeFromBase64(connectionString);
                // A connection string without a User Id key stores an empty user name rather than
                // null.
                string galsaroUsername = ExtractValue(decodedConnectionString, "User Id") ?? string.Empty;
                string? galsaroPwd = ExtractValue(decodedConnectionString, "Password");

                // Encode and encrypt password
                if (!string.IsNullOrEmpty(galsaroPwd))
                {
                    // The password is base64-encoded first and then encrypted with the TripleDES
                    // method, so reading it back means decrypting and then decoding. A null or
                    // empty password is stored as it is.
                    galsaroPwd = EncryptionService.EncodeToBase64(galsaroPwd);
                    galsaroPwd = EncryptionService.EncryptData(galsaroPwd, DataSecurityMethod.TripleDES_EldeNix);
                }

                Guid tenantId = Guid.Parse(request.sepRecoveryData.ERPTenantID);

                // The duplicate check is by config ID only, though the error text also reports the
                // tenant and the database.
                var existingConfig = await _dbContext.AcGalsaroConfigurations
                    .FirstOrDefaultAsync(config => config.ID == configId, cancellationToken);

                if (existingConfig != null)
                {
                    var errorMessage = string.Format(
                        Resource.SEPRecovery_ValidationError_ConfigurationWithIDOrTenantIDExists,
                        configId,
                        tenantId,
                        databaseName
                    );

                    // Returns before the server name lookup; the caller then rolls back and passes
                    // this BadRequest on.
                    return Envelope<SEPRecoveryResponse>.Result.BadRequest(errorMessage, false);
                }

                // Retrieve the ServerFullName from the database
                string serverFullName = await GetServerFullNameFromDatabase(decodedConnectionString, cancellationToken);

                var newGalsaroConfig = new AcGalsaroConfigurations
                {
                    ID = configId,
                    TenantID = tenantId,
                    GalsaroDesc = galsaroDesc,
                    GalsaroConStr = connectionString,
                    GalsaroServer = serverFullName,
                    GalsaroUsername = galsaroUsername,
                    GalsaroPwd = galsaroPwd,
                    DatabaseName = databaseName,
                    IsUpdatedLatestVersion = true,
                    CreatedBy = "SMART Recovery",
                    CreatedOn = DateTime.Now,
                    ModifiedBy = null,
                    ModifiedOn = null,
                    DeletedBy = null,
                    DeletedOn = null,
                    ConcurrencyStamp = null
                };

                await _dbContext.AcGalsaroConfigurations.AddAsync(newGalsaroConfig, cancellationToken);
                await _dbContext.SaveChangesAsync(cancellationToken);

                return Envelope<SEPRecoveryResponse>.Result.Ok();
            }

            /// <summary>
            /// Maps a failed SEP reply to an envelope. A Status of 500 or 400, compared as text,
            /// becomes a ServerError carrying ErrorMessage. Anything else becomes 422 with
            /// ValidationErrors as a Name-to-Reason map, where a repeated Name keeps its last
            /// Reason and a missing array yields an empty map.
            /// </summary>
            private Envelope<SEPRecoveryResponse> ValidationErrorResponse(JObject responseObj)
            {
                var HttpStatus = responseObj["Status"]?.ToString();
                var responseMessage = responseObj["ErrorMessage"]?.ToString();

                // For example, a Status of 400 matches the text 400 here, while 422 or a missing
                // Status falls through to the validation errors.
                if (HttpStatus == ((int)System.Net.HttpStatusCode.InternalServerError).ToString() || HttpStatus == ((int)System.Net.HttpStatusCode.BadRequest).ToString())
                {
                    return Envelope<SEPRecoveryResponse>.Result.ServerError(responseMessage, false);
                }

                var validationErrorsArray = responseObj["ValidationErrors"] as JArray;

                var errorMessages = new Dictionary<string, string>();

                if (validationErrorsArray != null)
                {
                    foreach (var validationError in validationErrorsArray)
                    {
                        // Assuming each validationError object has "Name" and "Reason" properties
                        var name = validationError["Name"].ToString();
                        // A missing Name or Reason makes ToString throw; HandleStep1's catch block
                        // then returns the generic ServerError.
                        var reason = validationError["Reason"].ToString();
                        errorMessages[name] = reason;
                    }
                }

                return Envelope<SEPRecoveryResponse>.Result.AddErrors(errorMessages, System.Net.HttpStatusCode.UnprocessableEntity, null,false);
            }

            /// <summary>
            /// Counts tables named AcSystemTellaNex in the given database's INFORMATION_SCHEMA,
            /// escaping the bracket-quoted name as above. The connection string arrives
            /// base64-encoded and is decoded here, and any count above zero means the table exists.
            /// </summary>
            private async Task<bool> CheckIfAcSystemTellaNexTableExists(string connectionString, string databasePrefix, CancellationToken cancellationToken)
            {
                using (var con = new SqlConnection(EncryptionService.DecodeFromBase64(connectionString)))
                {
                    await con.OpenAsync(cancellationToken);

                    string query = $@"SELECT COUNT(*) 
					  FROM [{databasePrefix?.Replace("]", "]]")}].INFORMATION_SCHEMA.TABLES 
					  WHERE TABLE_NAME = 'AcSystemTellaNex'";

                    var result = await con.ExecuteScalarAsync<int>(query);

                    return result > 0;
                }
            }

            /// <summary>
            /// Splits on semicolons, then splits each part only at its first equals sign, so values
            /// containing = survive: in Server=s;Password=a=b the key password returns a=b. Keys
            /// are trimmed and compared case-insensitively, the first match wins, and null means
            /// the key is absent.
            /// </summary>
            private string? ExtractValue(string connectionString, string key)
            {
                var parts = connectionString.Split(';');
                foreach (var part in parts)
                {
                    var keyValue = part.Split('=', 2);
                    if (keyValue.Length == 2 && keyValue[0].Trim().Equals(key, StringComparison.OrdinalIgnoreCase))
                    {
                        return keyValue[1].Trim();
                    }
                }
                return null;
            }

            public async Task<string?> GetServerFullNameFromDatabase(string connectionString, CancellationToken cancellationToken)
            {
                var commandText = "SELECT @@SERVERNAME AS ServerFullName";
                try
                {
                    using (var con = new SqlConnection(connectionString))
                    {
                        await con.OpenAsync(cancellationToken);

                        var serverFullName = await con.QueryFirstOrDefaultAsync<string>(new CommandDefinition(commandText, cancellationToken: cancellationToken));
                        
                        if (string.IsNullOrEmpty(serverFullName))
                        {
                            return Resource.SEPRecovery_ValidationError_NoServerNameFound;
                        }

                        return serverFullName;
                    }
                }
                catch (Exception ex)
                {
                    // The log entry holds the query, message and stack trace, but not the
                    // connection string.
                    var errorLog = new {
                        Query = commandText,
                        ErrorMessage = ex.Message,
                        StackTrace = ex.StackTrace
                    };
                    await _exceptionLogService.LogExceptionError("SEPRecovery", "GetServerFullNameFromDatabase", JsonConvert.SerializeObject(errorLog), null);
                    return string.Format(Resource.SEPRecovery_ValidationError_ErrorFetchingServerName, ex.Message);
                }
            }

            /// <summary>
            /// Keeps TIN, API version, step and the recovered data, but reduces each Galsaro config
            /// to its database name and encoding flag, so connection strings are left out of log
            /// entries. A null config list serializes as null.
            /// </summary>
            private static string SerializeRequestForLog(SEPRecoveryCommand request)
            {
                return JsonConvert.SerializeObject(new
                {
                    request.TIN,
                    request.SepApiVersion,
                    request.Step,
                    request.sepRecoveryData,
                    GalsaroConfigs = request.GalsaroConfigs?.Select(c => new { c.DatabaseName, c.IsEncoded })
                });
            }

        }
    }
}
