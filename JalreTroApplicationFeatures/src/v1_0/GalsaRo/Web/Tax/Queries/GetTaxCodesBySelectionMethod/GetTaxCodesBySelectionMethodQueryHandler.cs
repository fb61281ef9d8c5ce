/*
 * Lists tax codes as ID and percent pairs from the Acvw_popAcTax view of the tenant's configured
 * database. The handler resolves the configuration row, turns the selection method into a base
 * condition, and appends a TaxType IN list built from the three enable flags. It then runs the
 * assembled query with Dapper. Rows come back as ItemInfo with the percent in Description, and
 * errors become BadRequest with the exception message.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using System.Data;
using Microsoft.Data.SqlClient;
using Dapper;
using JalreTro.Application.Common.Constants;
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Tax.Queries.GetTaxCodesBySelectionMethod
{
    public class GetTaxCodesBySelectionMethodQueryHandler : IRequestHandler<GetTaxCodesBySelectionMethodQuery, Envelope<GetTaxCodesBySelectionMethodResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        #region Constructors
        public GetTaxCodesBySelectionMethodQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }
        #endregion

        public async Task<Envelope<GetTaxCodesBySelectionMethodResponse>> Handle(GetTaxCodesBySelectionMethodQuery request, CancellationToken cancellationToken)
        {
            try
            {
                var response = new GetTaxCodesBySelectionMethodResponse();

                //get galsaro config
                var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

                string whereSQL = string.Empty;

                // Each method maps to one base condition, while ALL and any unlisted value leave
                // it empty so that only the TaxType list filters. The PURCHASE_ONLY condition is
                // parenthesised so its OR cannot bind to the AND that is appended next.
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

                // The TaxType list is always appended, so the WHERE clause used below is never
                // empty.
                if (whereSQL.IsNullOrEmpty())
                {
                    whereSQL = "TaxType IN(";
                }
                else
                {
                    whereSQL = $"{whereSQL} AND TaxType IN(";
                }

                // Each flag is compared case-sensitively with "Y", so null, "y" or any other value
                // adds nothing.
                if (request.IsEnableGST == "Y")
                {
                    whereSQL = $"{whereSQL}'GST',";
                }

                if (request.IsEnableSLT == "Y")
                {
                    whereSQL = $"{whereSQL}'SLT',";
                }

                if (request.IsEnableSVT == "Y")
                {
                    whereSQL = $"{whereSQL}'SVT',";
                }

                // Each enabled type leaves a trailing comma, which the closing empty literal
                // absorbs. For SUPPLY_ONLY with GST and SVT enabled, the clause becomes
                // TaxOption='SUPPLY' AND TaxType IN('GST','SVT',''). With no flag set, the list is
                // just IN('').
                whereSQL = $"{whereSQL}'')";

                var galsaroConStr = EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr);

                // The column aliases map onto ItemInfo: AcTaxID becomes ID and TaxPercent becomes
                // Description.
                var sql = "SELECT AcTaxID AS ID, TaxPercent AS Description FROM Acvw_popAcTax WHERE " + whereSQL;

                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    IEnumerable<ItemInfo> queryResult = await conn.QueryAsync<ItemInfo>(sql, commandType: CommandType.Text);

                    // ToList materialises the rows, and with no matches the list is empty.
                    if (queryResult != null)
                    {
                        response.taxCodeList = queryResult.ToList();
                    }
                }

                return Envelope<GetTaxCodesBySelectionMethodResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                return Envelope<GetTaxCodesBySelectionMethodResponse>.Result.BadRequest(ex.Message, false);
            }
        }
    }
}
