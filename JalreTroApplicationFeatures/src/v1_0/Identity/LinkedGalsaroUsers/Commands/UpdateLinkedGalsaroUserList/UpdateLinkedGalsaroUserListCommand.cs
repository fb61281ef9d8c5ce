/*
 * Replaces the set of Galsaro user links attached to one application user with the list in the
 * request. The handler finds the user case-insensitively and compares existing and incoming links
 * by lowercased link ID. It also checks each new link's configuration and Galsaro user pair
 * against all stored links. Any conflict aborts with an error listing every conflict and nothing
 * is saved; otherwise removals and additions are committed in one SaveChangesAsync call.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.Identity.LinkedGalsaroUsers.Commands.UpdateLinkedGalsaroUserList;

public class UpdateLinkedGalsaroUserListCommand : IRequest<Envelope<string>>
{
    public string? Id { get; set; }
    public List<GalsaroUserForPost>? GalsaroUsers { get; set; }
}

public class UpdateLinkedGalsaroUserListCommandHandler : IRequestHandler<UpdateLinkedGalsaroUserListCommand, Envelope<string>>
{
    private readonly IApplicationDbContext _dbContext;
    private readonly ApplicationUserManager _userManager;

    public UpdateLinkedGalsaroUserListCommandHandler(IApplicationDbContext dbContext, IHttpContextAccessor httpContextAccessor, ApplicationUserManager userManager)
    {
        _dbContext = dbContext;
        _userManager = userManager;
    }

    public async Task<Envelope<string>> Handle(UpdateLinkedGalsaroUserListCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // Both IDs are lowercased, so the lookup ignores case; if no user matches, NotFound is
            // returned before any link is touched.
            var user = await _userManager.Users.Where(u => u.Id.ToLower() == request.Id.ToLower()).FirstOrDefaultAsync(cancellationToken);
            if (user == null)
                return Envelope<string>.Result.NotFound(Resource.ValidationError_UnableToLoadUser);

            var existingDUsers = await _dbContext.AcGalsaroUsers.Where(t => t.AcERPUserID == user.Id).ToListAsync(cancellationToken);

            // Worked example: with stored links A and B and incoming links b and C, the incoming
            // set is {b, c}. A is removed and C is added, while B stays because the comparison
            // ignores case.
            HashSet<string> incomingUsers = request.GalsaroUsers.Select(c => c.GalsaroUserLinkID.ToLower()).ToHashSet();

            var dUsersToRemove = existingDUsers.Where(c => !incomingUsers.Contains(c.AcGalsaroUserLinkID.ToLower())).ToList();

            HashSet<string> existingUsersLookup = existingDUsers.Select(c => c.AcGalsaroUserLinkID.ToLower()).ToHashSet();

            // Identify users to add (incoming users not currently existing)
            var dUsersToAdd = request.GalsaroUsers.Where(c => !existingUsersLookup.Contains(c.GalsaroUserLinkID.ToLower())).ToList();

            bool hasErrorAdd = false;
            List<string> errorMessageAdd = new();
            var galsaroUsersAdd = new List<Domain.Entities.AcGalsaroUsers>();

            foreach (var du in dUsersToAdd)
            {
                // The pair check queries the database as it stands, before removals are applied. A
                // pair held by a link scheduled for removal in this same request therefore still
                // counts as taken.
                var galsaroUserExist = await _dbContext.AcGalsaroUsers
                    .AnyAsync(t => t.AcGalsaroConfigurationID == du.GalsaroConfigurationID
                                && t.AcGalsaroUserID == du.GalsaroAcUserID,
                                cancellationToken);

                if (galsaroUserExist)
                {
                    hasErrorAdd = true;
                    errorMessageAdd.Add($"User '{du.GalsaroAcUserID}' with Configuration '{du.GalsaroConfigurationID}'");
                }
                else
                {
                    galsaroUsersAdd.Add(new()
                    {
                        AcGalsaroUserLinkID = du.GalsaroUserLinkID,
                        AcERPUserID = user.Id,
                        AcGalsaroUserID = du.GalsaroAcUserID,
                        AcGalsaroConfigurationID = du.GalsaroConfigurationID,

                    });
                }

            }


            // All conflicts are gathered first so one response lists every taken pair. Returning
            // here happens before any removal or addition is staged, so the database is unchanged.
            if (hasErrorAdd)
            {
                string message = "";
                if (errorMessageAdd.Count > 0)
                {
                    message = "Cannot Edit user. The following GalsaRo User has been taken: " + string.Join("; ", errorMessageAdd);
                }
                else
                {
                    message = "Cannot Edit user. There are GalsaRo User are already taken";
                }

                return Envelope<string>.Result.ServerError(message);
            }


            if (dUsersToRemove.Count > 0)
            {
                _dbContext.AcGalsaroUsers.RemoveRange(dUsersToRemove);
            }

            if (galsaroUsersAdd.Count > 0)
            {
                await _dbContext.AcGalsaroUsers.AddRangeAsync(galsaroUsersAdd, cancellationToken);
            }

            // One save persists both the removals and the additions, so they are applied together.
            await _dbContext.SaveChangesAsync();


            return Envelope<string>.Result.Ok(Resource.General_UserHasBeenUpdatedSuccessfully);

        }
        catch (Exception ex)
        {
            // Any exception thrown above, including database failures, is returned as a server
            // error carrying the full exception text.
            return Envelope<string>.Result.ServerError(ex.ToString());
        }
    }
}
