/*
 * Looks up the account mapped to one tax ID for one company, in the database named by a tenant's
 * configuration. The handler finds the configuration row through the EF context by comparing the
 * upper-cased text of TenantID and ID with the request values, so case does not matter. It passes
 * the stored connection string through EncryptionService.DecodeFromBase64 and runs one
 * parameterised Dapper query on that connection. A match fills the response, and no match still
 * returns Ok with an empty response. Any exception becomes a BadRequest carrying the exception
 * message.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using System.Data;
using Microsoft.Data.SqlClient;
using JalreTro.Application.Common.Helpers;
using Dapper;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Tax.Queries.GetTaxAccountInfoByTaxIDCompany
{
    public class GetTaxAccountInfoByTaxIDCompanyQueryHandler : IRequestHandler<GetTaxAccountInfoByTaxIDCompanyQuery, Envelope<GetTaxAccountInfoByTaxIDCompanyResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        #region Constructors
        public GetTaxAccountInfoByTaxIDCompanyQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }
        #endregion

        public async Task<Envelope<GetTaxAccountInfoByTaxIDCompanyResponse>> Handle(GetTaxAccountInfoByTaxIDCompanyQuery request, CancellationToken cancellationToken)
        {
            try
            {
                var response = new GetTaxAccountInfoByTaxIDCompanyResponse();

                //get galsaro config
                var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

                var galsaroConStr = EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr);

                // Because these are inner joins, a row comes back only when the mapped account
                // exists in AcAccountChart for the same company and the tax exists in AcTax.
                // @TaxID and @CompanyID are bound from the request.
                var sql = "SELECT a.AcCompanyID, a.AcTaxID, a.AccountNo, b.AccountDesc, c.TaxType FROM AcCompanyTaxAs a JOIN AcAccountChart b ON b.AccountNo = a.AccountNo AND b.AcCompanyID = a.AcCompanyID JOIN AcTax c ON a.AcTaxID = c.AcTaxID WHERE a.AcTaxID = @TaxID AND a.AcCompanyID = @CompanyID";

                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    // QueryFirstOrDefaultAsync takes the first matching row, or null when nothing
                    // matches.
                    CompanyTaxInfo queryResult = await conn.QueryFirstOrDefaultAsync<CompanyTaxInfo>(sql, new 
                    {
                        TaxID = request.TaxID,
                        CompanyID = request.CompanyID
                    }, commandType: CommandType.Text);

                    // On null, companyTaxInfo stays null and the caller still gets Ok.
                    if (queryResult != null)
                    {
                        response.companyTaxInfo = queryResult;
                    }
                }


                return Envelope<GetTaxAccountInfoByTaxIDCompanyResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Any failure ends here, including a configuration lookup that finds no row,
                // because the connection string is then read from a null result.
                return Envelope<GetTaxAccountInfoByTaxIDCompanyResponse>.Result.BadRequest(ex.Message, false);
            }
        }
    }
}
