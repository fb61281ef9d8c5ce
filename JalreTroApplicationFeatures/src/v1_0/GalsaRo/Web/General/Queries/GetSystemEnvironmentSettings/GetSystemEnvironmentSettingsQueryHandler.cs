/*
 * Reports whether the system runs in sandbox mode by reading the IsSandbox flag from the
 * AcSystemTellaNex table without tracking, and wraps it in an Ok envelope. No tenant or
 * configuration lookup is involved, so the request carries no data.
 */
using System.Text.Json.Serialization;
using MediatR;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetSystemEnvironmentSettings
{
    public class GetSystemEnvironmentSettingsQueryHandler : IRequestHandler<GetSystemEnvironmentSettingsQuery, Envelope<GetSystemEnvironmentSettingsResponse>>
    {
        private readonly IApplicationDbContext _dbContext;
        public GetSystemEnvironmentSettingsQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }
        public async Task<Envelope<GetSystemEnvironmentSettingsResponse>> Handle(GetSystemEnvironmentSettingsQuery request, CancellationToken cancellationToken)
        {
            // FirstOrDefaultAsync takes whichever row the database returns first, since no
            // ordering is given. With no rows the result is the default bool, false, so the
            // response reports non-sandbox.
            bool isSandbox = await _dbContext.AcSystemTellaNex.AsNoTracking().Select(x => x.IsSandbox).FirstOrDefaultAsync(cancellationToken);

            return Envelope<GetSystemEnvironmentSettingsResponse>.Result.Ok(new GetSystemEnvironmentSettingsResponse() { IsSandbox = isSandbox });
        }
    }
}
