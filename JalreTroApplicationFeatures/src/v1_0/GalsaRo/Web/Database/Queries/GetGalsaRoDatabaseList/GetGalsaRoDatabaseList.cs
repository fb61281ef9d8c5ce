/*
 * Lists a tenant's Galsaro database configurations as ID and description pairs, answering a
 * MediatR request. The handler reads AcGalsaroConfigurations rows whose tenant ID matches the
 * request. It maps each row to an ItemInfo whose ID is the row ID as an upper-cased string. The
 * result is wrapped in an Ok envelope, and a tenant with no rows gets an empty list.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Helpers;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Database.Queries.GetGalsaRoDatabaseList
{
    public class GetGalsaRoDatabaseListCommand : IRequest<Envelope<GetGalsaRoDatabaseListResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }
    }

    public class GetGalsaRoDatabaseListCommandHandler : IRequestHandler<GetGalsaRoDatabaseListCommand, Envelope<GetGalsaRoDatabaseListResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        private readonly DapperHelper _dapperHelper;
        public GetGalsaRoDatabaseListCommandHandler(IApplicationDbContext dbContext, DapperHelper dapperHelper)
        {
            _dbContext = dbContext;
            _dapperHelper = dapperHelper;
        }

        public async Task<Envelope<GetGalsaRoDatabaseListResponse>> Handle(GetGalsaRoDatabaseListCommand request, CancellationToken cancellationToken)
        {
            var response = new GetGalsaRoDatabaseListResponse();

            // The list is created before the query, so the response holds an empty list rather
            // than null when nothing matches.
            response.galsaRoeDatabaseList = new List<ItemInfo>();
            // Both sides are converted to strings and upper-cased, so the tenant match ignores
            // case.
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper()).ToListAsync(cancellationToken);

            if (galsaroConfig.Count > 0)
            {
                foreach (var config in galsaroConfig)
                {
                    ItemInfo itemInfo = new ItemInfo
                    {
                        ID = config.ID.ToString().ToUpper(),
                        Description = config.GalsaroDesc
                    };

                    response.galsaRoeDatabaseList.Add(itemInfo);
                }
            }

            return Envelope<GetGalsaRoDatabaseListResponse>.Result.Ok(response);
        }
        /// <summary>
        /// Returns true only when the dictionary is non-null and holds at least one entry.
        /// </summary>
        private static bool CheckValidationErrors(Dictionary<string, string> validationErrors)
        {
            return validationErrors != null && validationErrors.Any();
        }
    }

    public class GetGalsaRoDatabaseListResponse
    {
        public List<ItemInfo> galsaRoeDatabaseList { get; set; }
    }
}
