/*
 * Deletes a user group and its access-right rows after a chain of guards. A missing id, an unknown
 * group, a static group or a group that still has users each returns an error Envelope before
 * anything is removed. Only when every guard passes are the group and its rows removed together in
 * one save.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.Identity;

namespace JalreTro.Application.Features.v1_0.Identity.UserGroups.Commands.DeleteUserGroup;

public class DeleteUserGroupCommand : IRequest<Envelope<string>>
{
    public string Id { get; set; }

    public class DeleteUserGroupCommandHandler : IRequestHandler<DeleteUserGroupCommand, Envelope<string>>
    {
        readonly IApplicationDbContext _dbContext;

        public DeleteUserGroupCommandHandler(IApplicationDbContext dbContext, ApplicationRoleManager roleManager)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<string>> Handle(DeleteUserGroupCommand request, CancellationToken cancellationToken)
        {
            if (string.IsNullOrEmpty(request.Id)) return Envelope<string>.Result.BadRequest(Resource.ValidationError_InvalidRoleId);
            // The group lookup matches the id exactly, while the user check further down compares
            // lower-cased ids.
            var userGroup = await _dbContext.AcTellaNexUserGroup.Where(x => x.AcTellaNexUserGroupID == request.Id).FirstOrDefaultAsync(cancellationToken);
            var userGroupAs = await _dbContext.AcTellaNexUserGroupSecurityAs.Where(x => x.AcTellaNexUserGroupID == request.Id).ToListAsync(cancellationToken);
            if (userGroup == null)
                return Envelope<string>.Result.NotFound(string.Format(Resource.Item_NotFound, Resource.UserGroup_UserGroup));

            // Static groups carry the string "Y"; any other value lets the deletion continue.
            if (userGroup.IsStatic == "Y")
            {
                return Envelope<string>.Result.BadRequest(Resource.ValidationError_UnableToDeleteStaticUserGroup);

            }

            // A single user whose group id equals this one, ignoring case, blocks the delete, and
            // the message names the group's description.
            var userInUserGroup = await _dbContext.Users.Where(x => x.AcTellaNexUserGroupID.ToLower() == userGroup.AcTellaNexUserGroupID.ToLower()).ToListAsync();

            if (userInUserGroup.Any())
            {
                return Envelope<string>.Result.BadRequest(string.Format(Resource.ValidationError_UserAlreadyInUserGroup, userGroup.AcTellaNexUserGroupDesc));
            }

            _dbContext.AcTellaNexUserGroup.Remove(userGroup);

            // The group's security rows, loaded before the guards ran, are removed alongside it so
            // none are left pointing at the deleted group.
            _dbContext.AcTellaNexUserGroupSecurityAs.RemoveRange(userGroupAs);
            await _dbContext.SaveChangesAsync();

            return Envelope<string>.Result.Ok(string.Format(Resource.Item_DeleteSuccessfully, Resource.UserGroup_UserGroup));
        }
    }
}
