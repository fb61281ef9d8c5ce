/*
 * Decides whether an e-invoice API client can keep its access token or must log in again, and
 * returns the updated client. The handler first loads the tenant's Galsaro configuration, whose
 * Base64-decoded connection string is used for token reads and writes through stored procedures.
 * Under the IS option, a token is tied to an on-behalf-of TIN: the Random method looks up an
 * active token in the database, and the Static method checks the token already held on the client.
 * A kept token has its times re-read from its JWT payload; otherwise the client logs in and, on
 * success, the new token is saved. The request's client object is changed in place and returned.
 */
using Azure.Core;
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using JalreTro.Application.Common.Models;
using SmartEInvoiceRestClient.SmartEInvoiceRestClient;
using System;
using System.Data.Common;
using System.Linq;
using System.Net.Http.Headers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.EInvoice.Queries.GetLoginInfo
{
    /// <summary>
    /// Uses only the application database context, to find the Galsaro configuration that holds the
    /// connection string.
    /// </summary>
    public class GetLoginInfoQueryHandler : IRequestHandler<GetLoginInfoQuery, Envelope<GetLoginInfoResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetLoginInfoQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetLoginInfoResponse>> Handle(GetLoginInfoQuery request, CancellationToken cancellationToken)
        {
            try
            {
                var response = new GetLoginInfoResponse();
                // Tenant and configuration IDs are matched case-insensitively. The result is null
                // when nothing matches, and the configuration is read only in the steps that look
                // up or save a token in the database.
                var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);
                
                bool bIsRequiredNewLogin = false;
                // The current time is taken once, so that every expiry check below compares
                // against the same instant.
                DateTime dtNow = DateTime.Now;

                string strAccessTokenOnBehalfOf = string.Empty;
                // For IS, the on-behalf-of value is the TIN, with the registration number added
                // after a colon for sole proprietors; for example, TIN "T1" and number "R9" give
                // "T1:R9". For any other option it stays empty.
                if (request.Client.ClientLoginOptionEnum == EInvoiceRestApiClientManager.ClientLoginOptions.IS)
                {
                    if (request.Client.EInvoiceRegTIN_IsSoleProprietor)
                    {
                        string strOnBehalfOfTIN = $"{request.Client.EInvoiceRegTIN}:{request.Client.EInvoiceRegNumber}";
                        strAccessTokenOnBehalfOf = strOnBehalfOfTIN;
                    }
                    else
                    {
                        strAccessTokenOnBehalfOf = request.Client.EInvoiceRegTIN;
                    }
                }

                if (request.Client.ClientLoginOptionEnum == EInvoiceRestApiClientManager.ClientLoginOptions.IS)
                {
                    // Under Random, the token in memory is not relied on; an active token for this
                    // store and on-behalf-of value is fetched from the Galsaro database.
                    if (request.Client.ClientLoginMethodEnum == EInvoiceRestApiClientManager.ClientLoginMethods.Random)
                    {
                        bool bIsActiveTokenExists = false;

                        string tokenSQL = @"EXEC pfGetAcEInvoiceClientSecretTokenActiveToken @AcEInvoiceStoreID, @AccessTokenOnBehalfOf; ";
                        // The configuration keeps its connection string Base64-encoded, so it is
                        // decoded before the connection opens.
                        using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                        {
                            var queryResult = await conn.QueryFirstOrDefaultAsync<EInvoiceTokenInfo>(tokenSQL,
                                new { AcEInvoiceStoreID = request.Client.AcEInvoiceStoreID, AccessTokenOnBehalfOf = strAccessTokenOnBehalfOf }
                            );

                            // A found row overwrites the client's token fields, client ID and
                            // encrypted secret. The login request is then rebuilt from the
                            // client's ID and ClientSecret, so a later login in this call uses
                            // them.
                            if (queryResult != null)
                            {
                                bIsActiveTokenExists = true;

                                request.Client.AccessToken = queryResult.AccessToken;
                                request.Client.AccessTokenExpiresIn = queryResult.AccessTokenExpiresIn;
                                request.Client.AccessTokenExpiresDateTime = queryResult.AccessTokenExpiresDateTime;
                                request.Client.AccessTokenLoginDateTime = queryResult.AccessTokenLoginDateTime;
                                request.Client.AccessTokenOnBehalfOf = queryResult.AccessTokenOnBehalfOf;
                                request.Client.ClientID = queryResult.ClientID;
                                request.Client.ClientSecret_Encrypted = queryResult.ClientSecret;

                                request.Client.myLoginRequest = new MyInvoisLoginRequest
                                {
                                    client_id = request.Client.ClientID,
                                    client_secret = request.Client.ClientSecret
                                };
                            }
                        }

                        // A new login is needed when the token is empty, was issued for another
                        // on-behalf-of value, or no active row came back. No expiry time is
                        // compared in this branch.
                        if (request.Client.AccessToken == string.Empty || strAccessTokenOnBehalfOf != request.Client.AccessTokenOnBehalfOf || !bIsActiveTokenExists)
                        {
                            bIsRequiredNewLogin = true;
                        }
                    }
                    else if (request.Client.ClientLoginMethodEnum == EInvoiceRestApiClientManager.ClientLoginMethods.Static)
                    {
                        // Under Static, the client's own token is kept unless it is empty, was
                        // issued for another on-behalf-of value, or has passed its expiry at
                        // dtNow.
                        if (request.Client.AccessToken == string.Empty || strAccessTokenOnBehalfOf != request.Client.AccessTokenOnBehalfOf || dtNow > request.Client.AccessTokenExpiresDateTime)
                        {
                            bIsRequiredNewLogin = true;
                        }
                    }
                }
                else
                {
                    // Options other than IS ignore the on-behalf-of value and test only for
                    // emptiness and expiry. A null token is not equal to string.Empty, so this
                    // test does not treat null as missing.
                    if (request.Client.AccessToken == string.Empty || dtNow > request.Client.AccessTokenExpiresDateTime)
                    {
                        bIsRequiredNewLogin = true;
                    }
                }

                // On the reuse path, the login is marked successful and the bearer token is taken
                // from the stored token, without calling the login API.
                if (!bIsRequiredNewLogin)
                {
                    var client = new MyInvoisClient(request.Client.APIBaseUrl, request.Client.myEndpoints, request.Client.BearerAccessToken, "Bearer");

                    request.Client.IsLoginSuccess = true;
                    request.Client.BearerAccessToken = request.Client.AccessToken;

                    // The client is rebuilt after BearerAccessToken is assigned, so it is
                    // constructed with the reused token.
                    client = new MyInvoisClient(request.Client.APIBaseUrl, request.Client.myEndpoints, request.Client.BearerAccessToken, "Bearer");

                    try
                    {
                        // The JWT payload is the second dot-separated segment. A token without a
                        // dot throws here, the empty catch absorbs the error, and the expiry and
                        // login times set earlier are left unchanged.
                        var strEncodedPayload = request.Client.AccessToken.Split(".")[1];
                        var strPayload = request.Client.DecodeJwtPayloadBase64(strEncodedPayload);

                        var oAccessToken = JsonConvert.DeserializeObject<EInvoiceAccessToken>(strPayload);
                        if (oAccessToken != null)
                        {
                            // exp and iat are Unix seconds counted from the 1970 epoch in UTC and
                            // then converted to the server's local zone; for example, exp 86400 is
                            // 2 Jan 1970 00:00 UTC before conversion.
                            var dtAccessToken_ExpiryDate = new DateTime(1970, 1, 1).AddSeconds(oAccessToken.exp);
                            DateTime dtLocalTime_exp = TimeZoneInfo.ConvertTimeFromUtc(dtAccessToken_ExpiryDate, TimeZoneInfo.Local);
                            request.Client.AccessTokenExpiresDateTime = dtLocalTime_exp;

                            var dtAccessToken_IssuedDate = new DateTime(1970, 1, 1).AddSeconds(oAccessToken.iat);
                            DateTime dtLocalTime_iat = TimeZoneInfo.ConvertTimeFromUtc(dtAccessToken_IssuedDate, TimeZoneInfo.Local);
                            request.Client.AccessTokenLoginDateTime = dtLocalTime_iat;

                            if (request.Client.Generated_AccessToken == null)
                            {
                                request.Client.Generated_AccessToken = new EInvoiceAccessToken();
                            }

                            // This assignment always runs after the null check, so
                            // Generated_AccessToken ends up as the decoded payload either way.
                            request.Client.Generated_AccessToken = oAccessToken;
                        }
                    }
                    catch (Exception e)
                    {

                    }
                }
                else
                {
                    // On the login path, a client without a bearer token requests a new one. The
                    // login time starts as now and is replaced by the token's iat if the payload
                    // decodes.
                    var client = new MyInvoisClient(request.Client.APIBaseUrl, request.Client.myEndpoints);
                    request.Client.AccessTokenLoginDateTime = DateTime.Now;

                    if (request.Client.ClientLoginOptionEnum == EInvoiceRestApiClientManager.ClientLoginOptions.IS)
                    {
                        if (request.Client.EInvoiceRegTIN_IsSoleProprietor)
                        {
                            // Sole proprietors
                            string strOnBehalfOfTIN = $"{request.Client.EInvoiceRegTIN}:{request.Client.EInvoiceRegNumber}";

                            request.Client.AccessTokenOnBehalfOf = strOnBehalfOfTIN;
                            // The intermediary login sends the same on-behalf-of value computed at
                            // the top and records it on the client.
                            request.Client.myLoginResponse = await client.LoginAsIntermediarySystem(request.Client.myLoginRequest, strOnBehalfOfTIN);
                        }
                        else
                        {
                            // Companies/Corporations
                            request.Client.AccessTokenOnBehalfOf = request.Client.EInvoiceRegTIN;
                            request.Client.myLoginResponse = await client.LoginAsIntermediarySystem(request.Client.myLoginRequest, request.Client.EInvoiceRegTIN);
                        }
                    }
                    else if (request.Client.ClientLoginOptionEnum == EInvoiceRestApiClientManager.ClientLoginOptions.TPS)
                    {
                        // Taxpayer
                        request.Client.myLoginResponse = await client.LoginAsTaxpayerSystem(request.Client.myLoginRequest);
                    }

                    // myLoginResponse is read for every option. For an option that is neither IS
                    // nor TPS no call was made, so it holds whatever the client already had.
                    if (request.Client.myLoginResponse.IsSuccessStatusCode)
                    {
                        request.Client.IsLoginSuccess = true;
                        // The returned token becomes both the bearer token and the stored access
                        // token.
                        request.Client.BearerAccessToken = request.Client.myLoginResponse.Data.access_token;
                        request.Client.AccessToken = request.Client.myLoginResponse.Data.access_token;

                        // expires_in is converted to whole seconds and also serves as the
                        // provisional expiry offset below.
                        request.Client.AccessTokenExpiresIn = Convert.ToInt32(request.Client.myLoginResponse.Data.expires_in);
                        // The provisional expiry is UTC now plus eight hours plus expires_in; for
                        // example, 3600 gives one hour past UTC+8 now. The JWT exp replaces it, in
                        // server local time, when the payload decodes.
                        request.Client.AccessTokenExpiresDateTime = DateTime.UtcNow.AddHours(8).AddSeconds(request.Client.AccessTokenExpiresIn);

                        try
                        {
                            var strEncodedPayload = request.Client.AccessToken.Split(".")[1];
                            var strPayload = request.Client.DecodeJwtPayloadBase64(strEncodedPayload);

                            var oAccessToken = JsonConvert.DeserializeObject<EInvoiceAccessToken>(strPayload);
                            if (oAccessToken != null)
                            {
                                var dtAccessToken_ExpiryDate = new DateTime(1970, 1, 1).AddSeconds(oAccessToken.exp);
                                DateTime dtLocalTime_exp = TimeZoneInfo.ConvertTimeFromUtc(dtAccessToken_ExpiryDate, TimeZoneInfo.Local);
                                request.Client.AccessTokenExpiresDateTime = dtLocalTime_exp;

                                var dtAccessToken_IssuedDate = new DateTime(1970, 1, 1).AddSeconds(oAccessToken.iat);
                                DateTime dtLocalTime_iat = TimeZoneInfo.ConvertTimeFromUtc(dtAccessToken_IssuedDate, TimeZoneInfo.Local);
                                request.Client.AccessTokenLoginDateTime = dtLocalTime_iat;

                                if (request.Client.Generated_AccessToken == null)
                                {
                                    request.Client.Generated_AccessToken = new EInvoiceAccessToken();
                                }

                                request.Client.Generated_AccessToken = oAccessToken;
                            }

                            // Static saves the token on the store row. Random adds or updates a
                            // client-secret token row that also records the client ID, secret and
                            // requesting user. Both writes run inside this try, so a database
                            // failure is absorbed and the login still counts as a success.
                            if (request.Client.ClientLoginMethodEnum == EInvoiceRestApiClientManager.ClientLoginMethods.Static)
                            {
                                // The on-behalf-of parameter is the value computed at the top,
                                // which is empty for options other than IS.
                                string tokenSQL = @"EXEC pfUpdateAcEInvoiceStoreAccessToken @AcEInvoiceStoreID, @AccessToken, @AccessTokenExpiresIn, @AccessTokenExpiresDateTime, @AccessTokenLoginDateTime, @AccessTokenOnBehalfOf; ";
                                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                                {
                                    var queryResult = await conn.ExecuteAsync(tokenSQL,
                                        new
                                        {
                                            AcEInvoiceStoreID = request.Client.AcEInvoiceStoreID,
                                            AccessToken = request.Client.AccessToken,
                                            AccessTokenExpiresIn = request.Client.AccessTokenExpiresIn,
                                            AccessTokenExpiresDateTime = request.Client.AccessTokenExpiresDateTime,
                                            AccessTokenLoginDateTime = request.Client.AccessTokenLoginDateTime,
                                            AccessTokenOnBehalfOf = strAccessTokenOnBehalfOf
                                        }
                                    );
                                }
                            }
                            else if (request.Client.ClientLoginMethodEnum == EInvoiceRestApiClientManager.ClientLoginMethods.Random)
                            {
                                // The token times written here come from the JWT when it decoded,
                                // and otherwise from the provisional values.
                                string tokenSQL = @"EXEC pfAcEInvoiceClientSecretTokenAddNewUpdateExists @AcEInvoiceStoreID, @ClientID, @ClientSecret, @AccessToken, @AccessTokenExpiresIn, @AccessTokenExpiresDateTime, @AccessTokenLoginDateTime, @AccessTokenOnBehalfOf, @AcUserID; ";
                                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                                {
                                    var queryResult = await conn.ExecuteAsync(tokenSQL,
                                        new
                                        {
                                            AcEInvoiceStoreID = request.Client.AcEInvoiceStoreID,
                                            ClientID = request.Client.ClientID,
                                            ClientSecret = request.Client.ClientSecret,
                                            AccessToken = request.Client.AccessToken,
                                            AccessTokenExpiresIn = request.Client.AccessTokenExpiresIn,
                                            AccessTokenExpiresDateTime = request.Client.AccessTokenExpiresDateTime,
                                            AccessTokenLoginDateTime = request.Client.AccessTokenLoginDateTime,
                                            AccessTokenOnBehalfOf = strAccessTokenOnBehalfOf,
                                            AcUserID = request.UserID
                                        }
                                    );
                                }
                            }
                        }
                        catch (Exception e)
                        {

                        }
                    }
                    else
                    {
                        // After a failed login the token fields are cleared and the expiry is set
                        // to 1899, which is already past, so any later expiry check treats it as
                        // expired.
                        request.Client.IsLoginSuccess = false;
                        request.Client.BearerAccessToken = string.Empty;
                        request.Client.AccessToken = string.Empty;
                        request.Client.AccessTokenExpiresIn = 3600; // 1 hour
                        request.Client.AccessTokenExpiresDateTime = new DateTime(1899, 1, 1);
                    }
                }

                // The request's client is returned whether the login succeeded or failed, so a
                // failed login still gives an Ok envelope with IsLoginSuccess false.
                response.clientManager = request.Client;

                return Envelope<GetLoginInfoResponse>.Result.Ok(response);
            }
            catch (Exception exp)
            {
                // Exceptions outside the inner try blocks, such as a failed Random token lookup or
                // a login call that throws, become a BadRequest carrying the exception message.
                return Envelope<GetLoginInfoResponse>.Result.BadRequest(exp.Message, false);
            }
        }

    }

    /// <summary>
    /// Wraps the client manager and its token state as the handler left them.
    /// </summary>
    public class GetLoginInfoResponse
    {
        public EInvoiceRestApiClientManager clientManager { get; set; }
    }
}
