/*
 * Collects three views of one tax code from the tenant database named by the configuration row.
 * These are its AcTax definition, an AcTaxEffectiveAs rate row joined to that tax, and an
 * AcCompanyTaxAs account mapping joined to the chart of accounts. The queries run one after
 * another, each on its own connection, and each fills its response property only when a row comes
 * back. Any exception, including an unknown tenant or configuration ID, becomes BadRequest with
 * the exception's message.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Domain.Entities;
using Microsoft.Data.SqlClient;
using Dapper;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Tax.Queries.GetRefreshedDefaultTaxInfo;

public class GetRefreshedDefaultTaxInfoQueryHandler : IRequestHandler<GetRefreshedDefaultTaxInfoQuery, Envelope<GetRefreshedDefaultTaxInfoResponse>>
{
    private readonly IApplicationDbContext _dbContext;

    public GetRefreshedDefaultTaxInfoQueryHandler(IApplicationDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<Envelope<GetRefreshedDefaultTaxInfoResponse>> Handle(GetRefreshedDefaultTaxInfoQuery request, CancellationToken cancellationToken)
    {
        try
        {
            // Instantiate GetRefreshedDefaultTaxInfoResponse
            var response = new GetRefreshedDefaultTaxInfoResponse();

            // Query AcGalsaroConfigurations
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations
                .Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper()
                    && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper())
                .FirstOrDefaultAsync(cancellationToken);

            var galsaroConStr = EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr);

            // QueryFirstOrDefault keeps only the first row, so the ORDER BY decides which one is
            // kept if AcTaxID appears more than once.
            string sqlTaxInfo = "SELECT AcTaxID, AcTaxDesc, TaxOption, TaxPercent, TaxType " +
                            "FROM AcTax WHERE AcTaxID = @TaxID ORDER BY TaxOption, TaxPercent, AcTaxID";

            // Unlike the date-based lookup, there is no date filter here. With several rate rows,
            // the first by TaxOption then TaxPercent is kept, so 6 percent wins over 10 percent
            // under the same option.
            string sqlEffectiveTaxInfo = "SELECT a.AcTaxID, b.AcTaxDesc, b.TaxOption, a.TaxPercent, " +
                "a.EffectiveFrom, a.EffectiveTo, a.AcSystemTaxID FROM AcTaxEffectiveAs a " +
                "JOIN AcTax b ON b.AcTaxID = a.AcTaxID WHERE a.AcTaxID = @TaxID ORDER BY b.TaxOption, a.TaxPercent, a.AcTaxID";

            // Joining the chart on both AccountNo and AcCompanyID describes each account from its
            // own company's chart. A tax mapped in several companies yields the row with the
            // lowest AcCompanyID.
            string sqlCompanyTaxInfo = "SELECT a.AcCompanyID, a.AcTaxID, a.AccountNo, b.AccountDesc, " +
                "c.TaxType FROM AcCompanyTaxAs a JOIN AcAccountChart b ON b.AccountNo = a.AccountNo " +
                "AND b.AcCompanyID = a.AcCompanyID JOIN AcTax c ON a.AcTaxID = c.AcTaxID " +
                "WHERE a.AcTaxID = @TaxID ORDER BY a.AcCompanyID, a.AcTaxID";

            // The three blocks share no connection or transaction, and each connection is disposed
            // before the next opens.
            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                var queryResult = await conn.QueryFirstOrDefaultAsync<TaxInfo>(sqlTaxInfo,
                               new
                               {
                                   TaxID = request.TaxID
                               });

                if (queryResult != null) // Record found
                {
                    response.taxInfo = queryResult;
                }
            }

            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                var queryResult = await conn.QueryFirstOrDefaultAsync<EffectiveTaxInfo>(sqlEffectiveTaxInfo,
                                new
                                {
                                    TaxID = request.TaxID
                                });

                if (queryResult != null) // Record found
                {
                    response.effectiveTaxInfo = queryResult;
                }
            }

            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                var queryResult = await conn.QueryFirstOrDefaultAsync<CompanyTaxInfo>(sqlCompanyTaxInfo,
                                new
                                {
                                    TaxID = request.TaxID
                                });

                if (queryResult != null) // Record found
                {
                    response.companyTaxInfo = queryResult;
                }
            }

            // Ok is returned even when all three lookups found nothing, leaving every property
            // null.
            return Envelope<GetRefreshedDefaultTaxInfoResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // Cancellation of the configuration lookup also lands here as BadRequest.
            return Envelope<GetRefreshedDefaultTaxInfoResponse>.Result.BadRequest(ex.Message, false);
        }
    }
}
