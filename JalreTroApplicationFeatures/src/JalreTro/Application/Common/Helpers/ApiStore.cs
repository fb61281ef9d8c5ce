using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;

namespace JalreTro.Application.Common.Helpers
{
    /// <summary>
    /// The URL of one active external API endpoint (AcApiEndpoint), found by its type, description
    /// and version. EndpointUrl is null when no such endpoint is stored.
    /// </summary>
    public class ApiStore
    {
        public string? EndpointUrl { get; }

        public ApiStore(IApplicationDbContext dbContext, string type, string desc, string version)
        {
            EndpointUrl = dbContext.AcApiEndpoint
                .Where(x => x.Type == type && x.Desc == desc && x.Version == version && x.Active)
                .Select(x => x.EndpointUrl)
                .FirstOrDefault();
        }
    }
}
