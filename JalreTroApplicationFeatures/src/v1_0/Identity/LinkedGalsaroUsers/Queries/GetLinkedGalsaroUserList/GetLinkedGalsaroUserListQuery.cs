/*
 * Lists the ERP-side links of one user. The handler filters AcGalsaroUsers by AcERPUserID,
 * compared in lower case against the query's Id. It projects each match to a GalsaroUserForPost
 * holding the link, Galsaro user and configuration ids, and returns them in an Envelope. The read
 * is untracked, and when nothing matches the result is an empty list with Ok.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1_0.Identity.LinkedGalsaroUsers.Queries.GetLinkedGalsaroUserList;

public class GetLinkedGalsaroUserListQuery : IRequest<Envelope<GetLinkedGalsaroUserListResponse>>
{
    /// <summary>
    /// The ERP user id to match, compared without regard to case.
    /// </summary>
    public string? Id { get; set; }
}

public class GetLinkedGalsaroUserListQueryHandler : IRequestHandler<GetLinkedGalsaroUserListQuery, Envelope<GetLinkedGalsaroUserListResponse>>
{
    private readonly IApplicationDbContext _dbContext;

    public GetLinkedGalsaroUserListQueryHandler(IApplicationDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<Envelope<GetLinkedGalsaroUserListResponse>> Handle(GetLinkedGalsaroUserListQuery request, CancellationToken cancellationToken)
    {
        // The projection runs in the query itself, so only the three ids are read for each row.
        var response = new GetLinkedGalsaroUserListResponse
        {
            AssignedGalsaroUsers = await _dbContext.AcGalsaroUsers
                .Where(x => x.AcERPUserID.ToLower() == request.Id.ToLower())
                .Select(x => new GalsaroUserForPost
                {
                    GalsaroUserLinkID = x.AcGalsaroUserLinkID,
                    GalsaroAcUserID = x.AcGalsaroUserID,
                    GalsaroConfigurationID = x.AcGalsaroConfigurationID
                })
                .AsNoTracking()
                .ToListAsync(cancellationToken)
        };

        return Envelope<GetLinkedGalsaroUserListResponse>.Result.Ok(response);
    }
}
