/*
 * Reads one tax definition by ID from AcTax in the tenant's configured database. The configuration
 * row is matched case-insensitively on tenant and ID, and its connection string is passed through
 * DecodeFromBase64. One parameterised Dapper query then fills the response. An unknown tax ID
 * still returns Ok with taxInfo null, and exceptions return BadRequest with the message.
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

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Tax.Queries.GetTaxInfoByTaxID
{
    public class GetTaxInfoByTaxIDQueryHandler : IRequestHandler<GetTaxInfoByTaxIDQuery, Envelope<GetTaxInfoByTaxIDResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        #region Constructors
        public GetTaxInfoByTaxIDQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }
        #endregion

        public async Task<Envelope<GetTaxInfoByTaxIDResponse>> Handle(GetTaxInfoByTaxIDQuery request, CancellationToken cancellationToken)
        {
            try
            {
                var response = new GetTaxInfoByTaxIDResponse();

                //get galsaro config
                var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

                var galsaroConStr = EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr);

                // The selected column names must match TaxInfo property names for Dapper to map
                // them. @TaxID is bound from request.TaxID.
                var sql = "SELECT AcTaxID, AcTaxDesc, TaxOption, TaxPercent, TaxType FROM AcTax WHERE AcTaxID = @TaxID";

                using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    // Only the first row is kept if several match, and the result is null if none
                    // do.
                    TaxInfo queryResult = await conn.QueryFirstOrDefaultAsync<TaxInfo>(sql, new { TaxID = request.TaxID }, commandType: CommandType.Text);

                    if (queryResult != null)
                    {
                        response.taxInfo = queryResult;
                    }
                }

                return Envelope<GetTaxInfoByTaxIDResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                return Envelope<GetTaxInfoByTaxIDResponse>.Result.BadRequest(ex.Message, false);
            }
        }
    }
}
