/*
 * Handles a MediatR query that reads the AcSystemTellaNex row whose SystemDesc equals
 * TellaNexUpdateService.ProductName. It returns that row's recorded version, build, compatible
 * version and flags beside the running build's version and build number from
 * TellaNexUpdateService. Nothing is written.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;

namespace JalreTro.Application.Features.v1_0.Shared.Functions.GetSystemVersion
{
    /// <summary>
    /// The version the database records (AcSystemTellaNex) beside the version of this build.
    /// </summary>
    public class GetSystemVersionQuery : IRequest<Envelope<GetSystemVersionResponse>>
    {
        public class GetSystemVersionQueryHandler : IRequestHandler<GetSystemVersionQuery, Envelope<GetSystemVersionResponse>>
        {
            private readonly IApplicationDbContext _dbContext;

            public GetSystemVersionQueryHandler(IApplicationDbContext dbContext)
            {
                _dbContext = dbContext;
            }

            public async Task<Envelope<GetSystemVersionResponse>> Handle(GetSystemVersionQuery request, CancellationToken cancellationToken)
            {
                // IgnoreQueryFilters bypasses any global filters set on the context for this
                // entity; FirstOrDefault yields null when no row matches.
                var system = await _dbContext.AcSystemTellaNex.IgnoreQueryFilters()
                    .Where(x => x.SystemDesc == TellaNexUpdateService.ProductName)
                    .FirstOrDefaultAsync(cancellationToken);

                // With no row, the three stored version strings are null and both flags are false,
                // while ApplicationVersion and ApplicationBuildNumber are still filled; e.g. a
                // database without the row shows only the running build.
                return Envelope<GetSystemVersionResponse>.Result.Ok(new GetSystemVersionResponse
                {
                    SystemVersion = system?.SystemVersion,
                    SystemBuildNumber = system?.SystemBuildNumber,
                    GalsaroCompatibleVersion = system?.GalsaroCompatibleVersion,
                    IsUpdatedLatestVersion = system?.IsUpdatedLatestVersion ?? false,
                    IsSandbox = system?.IsSandbox ?? false,
                    ApplicationVersion = TellaNexUpdateService.ProductVersion,
                    ApplicationBuildNumber = TellaNexUpdateService.ProductBuild
                });
            }
        }
    }

    public class GetSystemVersionResponse
    {
        public string? SystemVersion { get; set; }
        public string? SystemBuildNumber { get; set; }
        public string? GalsaroCompatibleVersion { get; set; }
        public bool IsUpdatedLatestVersion { get; set; }
        public bool IsSandbox { get; set; }
        public string ApplicationVersion { get; set; }
        public string ApplicationBuildNumber { get; set; }
    }
}
