/*
 * Finds a tax code for a master and detail pair and writes the tax ID, percents and GL accounts
 * onto the detail through reflection. It builds the same selection-method filter as the tax code
 * listing, but reads the enable flags from MasterToCheck's properties. It takes the first row from
 * Acvw_popAcTax, and only when a row exists does it update DetailToCheck along one of three
 * branches: self recipient, realized gain or loss, or the default. Each GL account lookup runs
 * pfGetTaxGLInfoByCompany on a fresh connection. Both objects go back in the response, and the
 * detail carries whatever was written.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using System.Data;
using Microsoft.Data.SqlClient;
using JalreTro.Application.Common.Helpers;
using Dapper;
using JalreTro.Application.Common.Constants;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Tax.Queries.GetTaxInfoToSet
{
    public class GetTaxInfoToSetQueryHandler : IRequestHandler<GetTaxInfoToSetQuery, Envelope<GetTaxInfoToSetResponse>>
    {
        /// <summary>
        /// This context is used only to find the configuration row that supplies the tax database
        /// connection string.
        /// </summary>
        private readonly IApplicationDbContext _dbContext;

        #region Constructors
        public GetTaxInfoToSetQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }
        #endregion

        /// <summary>
        /// Master and detail properties are looked up by name on their runtime types. A property
        /// the type lacks is skipped rather than failing, and renaming one on the model silently
        /// stops it being read or written here.
        /// </summary>
        public async Task<Envelope<GetTaxInfoToSetResponse>> Handle(GetTaxInfoToSetQuery request, CancellationToken cancellationToken)
        {
            try
            {
                var response = new GetTaxInfoToSetResponse();

                // This stays null unless the tax query returns a row, and null skips every write
                // to the detail.
                TaxInfo taxInfo = null;

                //get galsaro config
                var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

                // The filter is built as a SQL fragment, and an empty fragment means no WHERE
                // clause at all.
                string whereSQL = string.Empty;

                // This uses the same mapping as the tax code listing: ALL and unlisted methods add
                // no base condition.
                switch (request.SelectedTaxMethod)
                {
                    case TaxConstants.TaxSelectionMethod.ALL:
                        whereSQL = string.Empty;
                        break;
                    case TaxConstants.TaxSelectionMethod.PURCHASE_ONLY:
                        whereSQL = "(TaxOption='PURCHASE' OR AcTaxID = 'IES' OR AcTaxID = 'ES')";
                        break;
                    case TaxConstants.TaxSelectionMethod.SUPPLY_ONLY:
                        whereSQL = "TaxOption='SUPPLY'";
                        break;
                    case TaxConstants.TaxSelectionMethod.REALIZED_GAIN_LOSS_ONLY:
                        whereSQL = "AcSystemTaxID='IES'";
                        break;
                    case TaxConstants.TaxSelectionMethod.SALES_AND_SERVICE_TAX_SUPPLY_ONLY:
                        whereSQL = "TaxType IN ('SLT', 'SVT') AND TaxOption='SUPPLY'";
                        break;
                    case TaxConstants.TaxSelectionMethod.SALES_AND_SERVICE_TAX_PURCHASE_ONLY:
                        whereSQL = "TaxType IN ('SLT', 'SVT') AND TaxOption='PURCHASE'";
                        break;
                    default:
                        whereSQL = string.Empty;
                        break;
                }

                // Without a master, no TaxType list is added, so ALL with a null master selects
                // from the whole view.
                if (request.MasterToCheck != null)
                {
                    if (whereSQL.IsNullOrEmpty())
                    {
                        whereSQL = "TaxType IN(";
                    }
                    else
                    {
                        whereSQL = $"{whereSQL} AND TaxType IN(";
                    }

                    // GetProperty returns null when the master's type has no IsEnableGST, and ?.
                    // then yields null, which is not "Y". The as cast also turns a non-string
                    // value into null.
                    if ((request.MasterToCheck.GetType().GetProperty("IsEnableGST")?.GetValue(request.MasterToCheck, null) as string) == "Y")
                    {
                        whereSQL = $"{whereSQL}'GST',";
                    }

                    if ((request.MasterToCheck.GetType().GetProperty("IsEnableSLT")?.GetValue(request.MasterToCheck, null) as string) == "Y")
                    {
                        whereSQL = $"{whereSQL}'SLT',";
                    }

                    if ((request.MasterToCheck.GetType().GetProperty("IsEnableSVT")?.GetValue(request.MasterToCheck, null) as string) == "Y")
                    {
                        whereSQL = $"{whereSQL}'SVT',";
                    }

                    // The trailing comma is closed the same way as in the listing. For example,
                    // PURCHASE_ONLY with only IsEnableSLT set gives (TaxOption='PURCHASE' OR
                    // AcTaxID = 'IES' OR AcTaxID = 'ES') AND TaxType IN('SLT','').
                    whereSQL = $"{whereSQL}'')";
                }

                var galsaroConStr = EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr);

                // WHERE is added only for a non-empty fragment, so an empty one yields a plain
                // select of the view.
                var sql = "SELECT AcTaxID, AcTaxDesc, TaxOption, TaxPercent, TaxType FROM Acvw_popAcTax" + (string.IsNullOrEmpty(whereSQL) ? string.Empty : " WHERE " + whereSQL);

                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    // Only the first returned row is used. No parameters are passed, because the
                    // filter consists only of literals.
                    TaxInfo queryResult = await conn.QueryFirstOrDefaultAsync<TaxInfo>(sql, commandType: CommandType.Text);

                    if (queryResult != null)
                    {
                        taxInfo = queryResult;
                    }
                }

                // Everything below writes onto DetailToCheck, which is dereferenced only here, so
                // a null detail fails only when a tax row was found. Self recipient selection
                // takes precedence over IsRealizedGainLossSelection, which in turn takes
                // precedence over the default branch.
                if (taxInfo != null)
                {
                    //set tax id
                    if (request.IsSelfRecipientSelection)
                    {
                        //for self recipient

                        if (request.DetailToCheck.GetType().GetProperty("AcTaxIDSelfRecipient") != null)
                        {
                            // In the self recipient branch, the found tax ID is stored on the
                            // detail when its type has AcTaxIDSelfRecipient.
                            request.DetailToCheck.GetType().GetProperty("AcTaxIDSelfRecipient")?.SetValue(request.DetailToCheck, taxInfo.AcTaxID);
                        }

                        if (request.DetailToCheck.GetType().GetProperty("AccountNoSelfRecipientGST") != null)
                        {
                            var strAccountNoGST = string.Empty;

                            // The procedure receives the request's CompanyID and the found tax ID,
                            // and its first row supplies AccountNo and AccountDesc through
                            // TaxGLInfo.
                            var sqlTaxGLInfoByCompany = @"EXEC pfGetTaxGLInfoByCompany @AcCompanyID, @AcTaxID; ";

                            // A new connection is opened for each GL lookup, because the tax
                            // query's connection was disposed when its using block ended.
                            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                            {
                                TaxGLInfo queryResult = await conn.QueryFirstOrDefaultAsync<TaxGLInfo>(sqlTaxGLInfoByCompany, new
                                {
                                    AcCompanyID = request.CompanyID,
                                    AcTaxID = taxInfo.AcTaxID
                                }, commandType: CommandType.Text);

                                if (queryResult != null)
                                {
                                    // The description is written only when the procedure returned
                                    // a row, so a missing GL row leaves both detail fields
                                    // unchanged.
                                    request.DetailToCheck.GetType().GetProperty("AccountNoSelfRecipientGST")?.SetValue(request.DetailToCheck, queryResult.AccountNo);

                                    if (request.DetailToCheck.GetType().GetProperty("AccountDescSelfRecipientGST") != null)
                                    {
                                        request.DetailToCheck.GetType().GetProperty("AccountDescSelfRecipientGST")?.SetValue(request.DetailToCheck, queryResult.AccountDesc);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // The realized gain or loss branch copies the detail's own AcTaxID into
                        // AcTaxIDRealizedGainLoss. The found tax row only decides whether this
                        // runs.
                        if (request.IsRealizedGainLossSelection)
                        {
                            if (request.DetailToCheck.GetType().GetProperty("AcTaxIDRealizedGainLoss") != null)
                            {
                                request.DetailToCheck.GetType().GetProperty("AcTaxIDRealizedGainLoss")?.SetValue(request.DetailToCheck,
                                    request.DetailToCheck.GetType().GetProperty("AcTaxID")?.GetValue(request.DetailToCheck, null)); 
                            }
                        }
                        else
                        {
                            // In the default branch, the three percent fields are copied from the
                            // detail's own TaxPercent rather than from taxInfo.TaxPercent. The
                            // detail must therefore already hold the percent it should carry.
                            if (request.DetailToCheck.GetType().GetProperty("ItemGSTPercent") != null)
                            {
                                request.DetailToCheck.GetType().GetProperty("ItemGSTPercent")?.SetValue(request.DetailToCheck,
                                    request.DetailToCheck.GetType().GetProperty("TaxPercent")?.GetValue(request.DetailToCheck, null));
                            }

                            if (request.DetailToCheck.GetType().GetProperty("DepositGSTPercent") != null)
                            {
                                request.DetailToCheck.GetType().GetProperty("DepositGSTPercent")?.SetValue(request.DetailToCheck,
                                    request.DetailToCheck.GetType().GetProperty("TaxPercent")?.GetValue(request.DetailToCheck, null));
                            }

                            if (request.DetailToCheck.GetType().GetProperty("ItemBankChargeGSTPercent") != null)
                            {
                                request.DetailToCheck.GetType().GetProperty("ItemBankChargeGSTPercent")?.SetValue(request.DetailToCheck,
                                    request.DetailToCheck.GetType().GetProperty("TaxPercent")?.GetValue(request.DetailToCheck, null));
                            }

                            // AcTaxIDBankCharge likewise takes the detail's own AcTaxID.
                            if (request.DetailToCheck.GetType().GetProperty("AcTaxIDBankCharge") != null)
                            {
                                request.DetailToCheck.GetType().GetProperty("AcTaxIDBankCharge")?.SetValue(request.DetailToCheck,
                                    request.DetailToCheck.GetType().GetProperty("AcTaxID")?.GetValue(request.DetailToCheck, null));
                            }

                            // The main GST account is looked up with the same procedure and
                            // arguments as the self recipient case, then written to AccountNoGST
                            // and AccountDescGST.
                            if (request.DetailToCheck.GetType().GetProperty("AccountNoGST") != null)
                            {
                                var strAccountNoGST = string.Empty;

                                var sqlTaxGLInfoByCompany = @"EXEC pfGetTaxGLInfoByCompany @AcCompanyID, @AcTaxID; ";

                                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                                {
                                    TaxGLInfo queryResult = await conn.QueryFirstOrDefaultAsync<TaxGLInfo>(sqlTaxGLInfoByCompany, new 
                                    { 
                                        AcCompanyID = request.CompanyID, 
                                        AcTaxID = taxInfo.AcTaxID
                                    }, commandType: CommandType.Text);

                                    if (queryResult != null)
                                    {
                                        request.DetailToCheck.GetType().GetProperty("AccountNoGST")?.SetValue(request.DetailToCheck, queryResult.AccountNo);

                                        if (request.DetailToCheck.GetType().GetProperty("AccountNoGST") != null)
                                        {
                                            // The ?. skips AccountDescGST when the detail type has
                                            // no such property.
                                            request.DetailToCheck.GetType().GetProperty("AccountDescGST")?.SetValue(request.DetailToCheck, queryResult.AccountDesc);
                                        }
                                    }
                                }
                            }

                            // The found tax ID is recorded in a field chosen by the selection
                            // method. ALL and REALIZED_GAIN_LOSS_ONLY have no case here, so they
                            // write nothing.
                            switch (request.SelectedTaxMethod)
                            {
                                case TaxConstants.TaxSelectionMethod.PURCHASE_ONLY:
                                    
                                    if (request.DetailToCheck.GetType().GetProperty("NewTaxIDPurchase") != null)
                                    {
                                        request.DetailToCheck.GetType().GetProperty("NewTaxIDPurchase")?.SetValue(request.DetailToCheck, taxInfo.AcTaxID);
                                    }

                                    break;
                                case TaxConstants.TaxSelectionMethod.SUPPLY_ONLY:

                                    if (request.DetailToCheck.GetType().GetProperty("NewTaxIDSupply") != null)
                                    {
                                        request.DetailToCheck.GetType().GetProperty("NewTaxIDSupply")?.SetValue(request.DetailToCheck, taxInfo.AcTaxID);
                                    }

                                    break;
                                case TaxConstants.TaxSelectionMethod.SALES_AND_SERVICE_TAX_PURCHASE_ONLY:

                                    if (request.DetailToCheck.GetType().GetProperty("NewTaxIDPurchaseSST") != null)
                                    {
                                        request.DetailToCheck.GetType().GetProperty("NewTaxIDPurchaseSST")?.SetValue(request.DetailToCheck, taxInfo.AcTaxID);
                                    }

                                    break;
                                case TaxConstants.TaxSelectionMethod.SALES_AND_SERVICE_TAX_SUPPLY_ONLY:

                                    if (request.DetailToCheck.GetType().GetProperty("NewTaxIDSupplySST") != null)
                                    {
                                        request.DetailToCheck.GetType().GetProperty("NewTaxIDSupplySST")?.SetValue(request.DetailToCheck, taxInfo.AcTaxID);
                                    }

                                    break;
                            }

                            // The bank charge GST account comes from a third call to the procedure
                            // with the same company and tax ID, and it fills the BankCharge
                            // account fields. It runs after the switch but does not depend on it.
                            if (request.DetailToCheck.GetType().GetProperty("AccountNoGSTBankCharge") != null)
                            {
                                var strAccountNoGST = string.Empty;

                                var sqlTaxGLInfoByCompany = @"EXEC pfGetTaxGLInfoByCompany @AcCompanyID, @AcTaxID; ";

                                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                                {
                                    TaxGLInfo queryResult = await conn.QueryFirstOrDefaultAsync<TaxGLInfo>(sqlTaxGLInfoByCompany, new
                                    {
                                        AcCompanyID = request.CompanyID,
                                        AcTaxID = taxInfo.AcTaxID
                                    }, commandType: CommandType.Text);

                                    if (queryResult != null)
                                    {
                                        request.DetailToCheck.GetType().GetProperty("AccountNoGSTBankCharge")?.SetValue(request.DetailToCheck, queryResult.AccountNo);

                                        if (request.DetailToCheck.GetType().GetProperty("AccountDescGSTBankCharge") != null)
                                        {
                                            request.DetailToCheck.GetType().GetProperty("AccountDescGSTBankCharge")?.SetValue(request.DetailToCheck, queryResult.AccountDesc);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // The response returns the request's own master and detail objects, so
                // detailResult shows the values set above. The master is returned as received.
                response.masterResult = request.MasterToCheck;
                response.detailResult = request.DetailToCheck;

                return Envelope<GetTaxInfoToSetResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Any exception returns only its message. Writes already made to the detail object
                // stay on it but are not returned.
                return Envelope<GetTaxInfoToSetResponse>.Result.BadRequest(ex.Message, false);
            }
        }
    }
}
