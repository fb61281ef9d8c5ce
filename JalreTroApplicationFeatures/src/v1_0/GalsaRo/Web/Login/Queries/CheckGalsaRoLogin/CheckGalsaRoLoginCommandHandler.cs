/*
 * Checks a user's ID and password against a tenant's own database. On a match for a known email,
 * it gathers the user's settings, default location, company settings and default currency into one
 * login response. The tenant's configuration comes from the application database, and its decoded
 * connection string serves every later query. The lookups run in sequence because the
 * company-setting and currency queries take the company ID from the user setting fetched first.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Helpers;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using System.Data.Common;
using System.Data;
using System.Security.Cryptography;
using JalreTro.Domain.Entities.Identity;
using Microsoft.Data.SqlClient;
using Dapper;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Login.Queries.CheckGalsaRoLogin
{
    public class CheckGalsaRoLoginCommandHandler : IRequestHandler<CheckGalsaRoLoginCommand, Envelope<CheckGalsaRoLoginResponse>>
    {
        private readonly IApplicationDbContext _dbContext;
        private readonly DapperHelper _dapperHelper;

        public CheckGalsaRoLoginCommandHandler(IApplicationDbContext dbContext, DapperHelper dapperHelper)
        {
            _dbContext = dbContext;
            _dapperHelper = dapperHelper;
        }

        public async Task<Envelope<CheckGalsaRoLoginResponse>> Handle(CheckGalsaRoLoginCommand request, CancellationToken cancellationToken)
        {
            // Only the encrypted form of the password reaches the query, where it is compared with
            // PwdLogin. The stored values must have been made with the same method for a match.
            string encodedPassword = EncryptionService.EncryptData(request.password, DataSecurityMethod.TripleDES_EldeNix);

            string userCompany = string.Empty;

            CheckGalsaRoLoginResponse response = new CheckGalsaRoLoginResponse();

            response.galsaRoLogin = new UserLogin();

            // The tenant ID is matched ignoring case. databaseId must equal the configuration ID's
            // string form exactly, letter case included.
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString() == request.databaseId).FirstOrDefaultAsync(cancellationToken);

            if (galsaroConfig == null)
            {
                return Envelope<CheckGalsaRoLoginResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
            }

            // Decoded once here and reused for every tenant-database query below.
            var galsaroConStr = EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr);

            string sql = @"SELECT AcUserID FROM AcUser WHERE AcUserID = @AcUserID AND PwdLogin = @PwdLogin";

            string acUserID = request.userID;
            string acPassword = encodedPassword;

            // The helper is given the tenant's connection string before querying, so the
            // credential check runs against that tenant's database.
            _dapperHelper.SetConnectionString(galsaroConStr);
            var queryResult = await _dapperHelper.QuerySingleAsync<UserLogin>(sql,
                new
                {
                    AcUserID = acUserID,
                    PwdLogin = acPassword
                });


            // When the credentials don't match, every lookup is skipped and the method still
            // returns Ok. In that case galsaRoLogin stays the empty UserLogin made above, with no
            // AcUserID.
            if (queryResult != null)
            {
                var queryUserResult = await _dbContext.Users.Where(dc => dc.Email.ToString().ToUpper() == request.Email.ToUpper()).FirstOrDefaultAsync(cancellationToken);

                // get user setting
                if (queryUserResult != null)
                {
                    var userSQL = "SELECT * FROM AcUserSystemSetting WHERE AcUserID = @UserID ";

                    using (SqlConnection conn = new SqlConnection(galsaroConStr))
                    {
                        conn.Open();

                        var settingResult = await conn.QueryFirstOrDefaultAsync<AcUserSystemSetting>
                        (userSQL, new { UserID = request.userID });

                        if (settingResult != null)
                        {
                            // A fresh UserLogin now carries the setting row. If no setting row
                            // exists, UserSystemSetting stays unset, and both company queries
                            // below receive a null company ID.
                            response.galsaRoLogin = new UserLogin();
                            response.galsaRoLogin.UserSystemSetting = settingResult;
                        }

                        conn.Close();
                    }

                    var defaultLocationSQL = "Select AcLocationID FROM Acvw_AcUserDefaultLocation WHERE AcUserID = @UserID ";

                    using (SqlConnection conn = new SqlConnection(galsaroConStr))
                    {
                        conn.Open();

                        var defaultLocation = await conn.QueryFirstOrDefaultAsync<string>
                        (defaultLocationSQL, new { UserID = request.userID });

                        // The default location is filled only when the view has a row for this
                        // user.
                        if (defaultLocation != null)
                        {
                            response.galsaRoLogin.defaultLocation = defaultLocation;
                        }

                        conn.Close();
                    }

                    string companyDisplaySql = @"EXEC dbo.pfGetCompanySystemSetting @CompanyID";

                    using (var connection = new SqlConnection(galsaroConStr))
                    {
                        connection.Open();

                        // The stored procedure is called with the company ID from the user
                        // setting. AcUserID, TimeSpan and CompanySystemSetting are set only when
                        // the procedure returns a row, so a user without company settings gets a
                        // response lacking AcUserID.
                        var queryCheckDisplayResult = await connection.QueryFirstOrDefaultAsync<CompanySystemSetting>
                        (companyDisplaySql, new { CompanyID = response.galsaRoLogin.UserSystemSetting?.AcCompanyID });

                        if (queryCheckDisplayResult != null)
                        {
                            response.galsaRoLogin.AcUserID = queryResult.AcUserID;
                            // RefreshTokenTimeSpan is moved forward eight hours before conversion,
                            // so the Unix seconds come out 8 × 3600 = 28,800 higher than for the
                            // unshifted value.
                            response.galsaRoLogin.TimeSpan = ((DateTimeOffset)queryUserResult.RefreshTokenTimeSpan.Value.AddHours(8)).ToUnixTimeSeconds();
                            response.galsaRoLogin.CompanySystemSetting = queryCheckDisplayResult;
                        }

                        connection.Close();
                    }

                    // The default currency is read from the AcCompany row of the same company as
                    // the user setting.
                    var defaultCurrencySQL = "Select AcCurrencyID FROM AcCompany WHERE AcCompanyID = @CompanyID ";

                    using (SqlConnection conn = new SqlConnection(galsaroConStr))
                    {
                        conn.Open();

                        var defaultCurrency = await conn.QueryFirstOrDefaultAsync<string>
                        (defaultCurrencySQL, new { CompanyID = response.galsaRoLogin.UserSystemSetting?.AcCompanyID });

                        if (defaultCurrency != null)
                        {
                            response.galsaRoLogin.defaultCurrency = defaultCurrency;
                        }

                        conn.Close();
                    }
                }
            }

            return Envelope<CheckGalsaRoLoginResponse>.Result.Ok(response);
        }

        #region Methods
        private static bool CheckValidationErrors(Dictionary<string, string> validationErrors)
        {
            return validationErrors != null && validationErrors.Any();
        }
        #endregion
    }
}
