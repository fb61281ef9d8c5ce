/*
 * Creates a user group together with its access-right rows. The handler rejects an id that already
 * exists, ignoring case. It then maps the command to one group entity and one security row per
 * requested access right. Both are added and saved in a single SaveChangesAsync call, and the
 * handler returns the group id and a success message.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using JalreTro.Domain.Entities;

namespace JalreTro.Application.Features.v1_0.Identity.UserGroups.Commands.CreateUserGroup;

public class CreateUserGroupCommand : IRequest<Envelope<CreateUserGroupResponse>>
{
    public string Id { get; set; }
    public string Desc { get; set; }
    public bool EnablePortalLogin { get; set; } = false;
    public bool IsStatic { get; set; } = false;
    public IReadOnlyList<AccessRight> AccessRights { get; set; }
    /// <summary>
    /// Boolean flags are stored as "Y"/"N" strings, and a new group is always marked active.
    /// </summary>
    public AcTellaNexUserGroup MapToEntity()
    {
        return new AcTellaNexUserGroup
        {
            AcTellaNexUserGroupID = Id,
            AcTellaNexUserGroupDesc = Desc,
            EnablePortalLogin = EnablePortalLogin ? "Y" : "N",
            IsActive = "Y"
        };
    }

    /// <summary>
    /// Every row gets a new GUID string as its key and points back to this command's Id.
    /// AccessRights must be non-null, and an empty list yields no rows. Example: two entries, the
    /// second with IsAllow false, give two rows, the second stored with IsAllow "N".
    /// </summary>
    public List<AcTellaNexUserGroupSecurityAs> MapToAccessRightEntity()
    {
        List<AcTellaNexUserGroupSecurityAs> groupAccessRights = new List<AcTellaNexUserGroupSecurityAs>();
        foreach (var accessRight in AccessRights)
        {
            var groupAccessRight = new AcTellaNexUserGroupSecurityAs
            {
                AcTellaNexUserGroupSecurityAsID = Guid.NewGuid().ToString(),
                AcTellaNexUserGroupID = this.Id,
                AcTellaNexObjectID = accessRight.ObjectID,
                AcTellaNexObjectSecurityID = accessRight.Action,
                IsAllow = accessRight.IsAllow ? "Y" : "N"
            };
            groupAccessRights.Add(groupAccessRight);
        }

        return groupAccessRights;
    }

    #region Handler
    public class CreateUserGroupCommandHandler : IRequestHandler<CreateUserGroupCommand, Envelope<CreateUserGroupResponse>>
    {
        private readonly IApplicationDbContext _dbContext;
        public CreateUserGroupCommandHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<CreateUserGroupResponse>> Handle(CreateUserGroupCommand request, CancellationToken cancellationToken)
        {
            // Both sides are upper-cased before comparing, so "admin" collides with an existing
            // "ADMIN".
            if (await _dbContext.AcTellaNexUserGroup.Where(x => x.AcTellaNexUserGroupID.ToUpper() == request.Id.ToUpper()).AnyAsync(cancellationToken))
                return Envelope<CreateUserGroupResponse>.Result.BadRequest(Resource.ValidationError_UserGroupExists);

            var userGroup = request.MapToEntity();

            var UserGroupAccessRights = request.MapToAccessRightEntity();

            await _dbContext.AcTellaNexUserGroup.AddAsync(userGroup, cancellationToken);

            await _dbContext.AcTellaNexUserGroupSecurityAs.AddRangeAsync(UserGroupAccessRights, cancellationToken);

            var response = new CreateUserGroupResponse()
            {
                Id = userGroup.AcTellaNexUserGroupID,
                SuccessMessage = string.Format(Resource.Item_CreateSuccessfully, Resource.UserGroup_UserGroup)
            };

            // The group and its rights are only added to the context above; nothing reaches the
            // database until this single call.
            await _dbContext.SaveChangesAsync(cancellationToken);

            return Envelope<CreateUserGroupResponse>.Result.Ok(response);

        }
    }

    #endregion
}

public class CreateUserGroupResponse
{
    public string Id { get; set; }
    public string SuccessMessage { get; set; }
}
