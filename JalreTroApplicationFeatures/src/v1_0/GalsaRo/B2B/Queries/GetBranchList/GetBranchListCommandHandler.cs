/*
 * Lists every configuration row of the requested tenant as an ItemInfo pair of uppercased ID and
 * GalsaroDesc, and always answers Ok.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Helpers;
using JalreTro.Domain.Entities;

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetBranchList;

public class GetBranchListCommandHandler : IRequestHandler<GetBranchListCommand, Envelope<GetBranchListResponse>>
{
    private readonly IApplicationDbContext _dbContext;
    private readonly DapperHelper _dapperHelper;

    public GetBranchListCommandHandler(IApplicationDbContext dbContext, DapperHelper dapperHelper)
    {
        _dbContext = dbContext;
        _dapperHelper = dapperHelper;
    }

    public async Task<Envelope<GetBranchListResponse>> Handle(GetBranchListCommand request, CancellationToken cancellationToken)
    {
        var response = new GetBranchListResponse();
        response.branchList = new List<ItemInfo>();

        // Tenant IDs are compared uppercased on both sides. ERPTenantID must not be null, because
        // ToUpper is called on it.
        List<AcGalsaroConfigurations> galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => (dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper())).ToListAsync(cancellationToken);
        // With no matching rows the response is still Ok, carrying the empty list set up above.
        if (galsaroConfig.Count > 0)
        {

            foreach (var config in galsaroConfig)
            {
                var itemInfo = new ItemInfo()
                {
                    ID = config.ID.ToString().ToUpper(),
                    Description = config.GalsaroDesc
                };

                response.branchList.Add(itemInfo);
            }
        }

        return Envelope<GetBranchListResponse>.Result.Ok(response);
    }

    private static bool CheckValidationErrors(Dictionary<string, string> validationErrors)
    {
        return validationErrors != null && validationErrors.Any();
    }
}
