/*
 * Reads the tax rate in force on the document date from the tenant database named by the
 * configuration row. It fetches one AcTaxEffectiveAs row whose range covers the date, joined to
 * AcTax for its description and option. Everything runs inside try, so any failure, an unknown
 * tenant or configuration ID included, returns BadRequest carrying the exception's message rather
 * than propagating.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Domain.Entities;
using Microsoft.Data.SqlClient;
using Dapper;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Tax.Queries.GetEffectiveTaxInfoByTaxID;

public class GetEffectiveTaxInfoByTaxIDQueryHandler : IRequestHandler<GetEffectiveTaxInfoByTaxIDQuery, Envelope<GetEffectiveTaxInfoByTaxIDResponse>>
{
    private readonly IApplicationDbContext _dbContext;

    public GetEffectiveTaxInfoByTaxIDQueryHandler(IApplicationDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<Envelope<GetEffectiveTaxInfoByTaxIDResponse>> Handle(GetEffectiveTaxInfoByTaxIDQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // Instantiate GetEffectiveTaxInfoByTaxIDResponse
            var response = new GetEffectiveTaxInfoByTaxIDResponse();

            // Query AcGalsaroConfigurations
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations
                .Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper()
                    && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper())
                .FirstOrDefaultAsync(cancellationToken);

            var galsaroConStr = EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr);

            // Both range ends are inclusive, so a document dated exactly on EffectiveFrom or
            // EffectiveTo matches. With overlapping ranges and no ORDER BY, which row comes first
            // is up to the server.
            string sql = "SELECT a.AcTaxID, b.AcTaxDesc, b.TaxOption, a.TaxPercent, " +
                "a.EffectiveFrom, a.EffectiveTo, a.AcSystemTaxID FROM AcTaxEffectiveAs a " +
                "JOIN AcTax b ON b.AcTaxID = a.AcTaxID WHERE a.AcTaxID = @TaxID " +
                "AND a.EffectiveFrom <= @DocumentDate AND a.EffectiveTo >= @DocumentDate;";

            // The using block disposes the connection once the query completes.
            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                var queryResult = await conn.QueryFirstOrDefaultAsync<EffectiveTaxInfo>(sql,
                               new
                               {
                                   TaxID = request.TaxID,
                                   DocumentDate = request.DocumentDate
                               });

                // When no range covers the date, effectiveTaxInfo stays null in an Ok reply.
                if (queryResult != null) // Record found
                {
                    response.effectiveTaxInfo = queryResult;
                }
            }

            return Envelope<GetEffectiveTaxInfoByTaxIDResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // Cancellation of the configuration lookup also ends here as BadRequest.
            return Envelope<GetEffectiveTaxInfoByTaxIDResponse>.Result.BadRequest(ex.Message, false);
        }
    }
}
