/*
 * Handles the tenant configuration query. It loads that tenant's configuration entities and reads
 * one version label from the system table. It passes both, with the context, to the query's
 * mapping method, which may save database names it discovers. The mapped list is returned inside a
 * successful envelope.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1_0.Einvoice.Queries.GetGalsaroConfigs
{
    public class GetGalsaroConfigsQueryHandler : IRequestHandler<GetGalsaroConfigsQuery, Envelope<GetGalsaroConfigsResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetGalsaroConfigsQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetGalsaroConfigsResponse>> Handle(GetGalsaroConfigsQuery request, CancellationToken cancellationToken)
        {
            var response = new GetGalsaroConfigsResponse();

            var list = await _dbContext.AcGalsaroConfigurations.Where(x => x.TenantID == request.tenantID).ToListAsync(cancellationToken);
            // With no ordering, the label comes from whichever row the database returns first,
            // e.g. version 2.1 and build 40 give "2.1 Build 40"; it is null if the table is empty.
            var tellaNexVersion = await _dbContext.AcSystemTellaNex.Select(x => string.Format("{0} Build {1}", x.SystemVersion, x.SystemBuildNumber)).FirstOrDefaultAsync(cancellationToken);
            response.galsaroConfigsList = await request.MapToEntityAsync(list, tellaNexVersion, _dbContext, cancellationToken);

            return Envelope<GetGalsaroConfigsResponse>.Result.Ok(response);
        }
    }
}
