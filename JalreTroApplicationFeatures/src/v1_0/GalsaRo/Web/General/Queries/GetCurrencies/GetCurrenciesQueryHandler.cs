/*
 * Lists currencies from the tenant's ERP database. The request's tenant and configuration IDs
 * select a GalsaRo configuration row, and its decoded connection string is used to read all
 * AcCurrency rows into CurrencyInfo items. No match gives BadRequest; otherwise Ok carries the
 * list, which stays empty if no rows come back.
 */
using Dapper;
using MediatR;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetCurrencies
{
    public class GetCurrenciesQueryHandler : IRequestHandler<GetCurrenciesQuery, Envelope<GetCurrenciesResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetCurrenciesQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetCurrenciesResponse>> Handle(GetCurrenciesQuery request, CancellationToken cancellationToken)
        {
            var response = new GetCurrenciesResponse();
            // Set first so that the list is never null in an Ok response.
            response.currencyList = new List<CurrencyInfo>();

            // Initialize GalsaRo Connection
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken: cancellationToken);

            // IDs are matched after ToUpper on both sides, so letter case in the request does not
            // affect the lookup.
            if (galsaroConfig == null)
            {
                return Envelope<GetCurrenciesResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
            }

            // Dapper opens this closed connection for the query, and the using block disposes it
            // afterwards.
            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                // Define SQL Query
                var queryCurrency = "SELECT AcCurrencyID AS CurrencyID, AcCurrencyDesc AS CurrencyDesc, CurrencySymbol AS CurrencySymbol, CurrencyRate AS ExchangeRate FROM AcCurrency ";

                // Fetch Data from AcCurrency
                var queryResult = await conn.QueryAsync<CurrencyInfo>(queryCurrency);

                // The columns are aliased to CurrencyID, CurrencyDesc, CurrencySymbol and
                // ExchangeRate so that Dapper maps them by name onto CurrencyInfo; CurrencyRate
                // therefore arrives as ExchangeRate.
                if (queryResult != null)
                {
                    response.currencyList = queryResult.ToList();
                }
            }

            return Envelope<GetCurrenciesResponse>.Result.Ok(response);
        }
    }
}
