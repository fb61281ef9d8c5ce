/*
 * Reconciles a user group's stored access rights with the rights sent in the request. Each stored
 * row is looked up by its row id in AccessRights. A match updates the row's allow flag and is
 * removed from the request list, while a stored row with no match is deleted. The group's
 * ModifiedOn is stamped when any flag actually changes, and one save at the end writes all updates
 * and removals.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using JalreTro.Domain.Entities;

namespace JalreTro.Application.Features.v1_0.Identity.UserGroups.Commands.UpdateUserGroup;

public class UpdateUserGroupCommand : IRequest<Envelope<string>>
{
    public string Id { get; set; }
    public string Desc { get; set; }
    public bool EnablePortalLogin { get; set; } = false;
    public bool IsDefault { get; set; }
    public bool IsStatic { get; set; } = false;
    public IList<AccessRight> AccessRights { get; set; }
    public IList<AccessRight> UpdatedAccessRights { get; set; }
    #region Handler
    public class UpdateRoleCommandHandler : IRequestHandler<UpdateUserGroupCommand, Envelope<string>>
    {
        readonly IApplicationDbContext _dbContext;

        public UpdateRoleCommandHandler(
            IApplicationDbContext dbContext,
            IHttpContextAccessor httpContextAccessor)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<string>> Handle(UpdateUserGroupCommand request, CancellationToken cancellationToken)
        {
            // Loads every stored security row of the group before any change, so isAllow below
            // still holds each row's old value for comparison.
            List<AcTellaNexUserGroupSecurityAs> backupAccessRights = await _dbContext.AcTellaNexUserGroupSecurityAs.Where(x => x.AcTellaNexUserGroupID == request.Id).ToListAsync();
            // The group itself is used only to stamp ModifiedOn when a flag changes.
            var userGroup = await _dbContext.AcTellaNexUserGroup.FirstOrDefaultAsync(x => x.AcTellaNexUserGroupID == request.Id);

            foreach (var accessRight in backupAccessRights)
            {
                var isAllow = accessRight.IsAllow == "Y";
                // A match needs the same row id. Stored rows whose id is absent from AccessRights
                // fall through to removal.
                var accessRightIndex = request.AccessRights.ToList().FindIndex(x => x.Id == accessRight.AcTellaNexUserGroupSecurityAsID);
                AccessRight item = null;

                if (accessRightIndex != -1)
                {
                    item = new AccessRight { Id = request.AccessRights[accessRightIndex].Id, Claims = request.AccessRights[accessRightIndex].Claims, IsAllow = request.AccessRights[accessRightIndex].IsAllow };
                }
                if (item is not null)
                {
                    // Either branch stores item.IsAllow as "Y"/"N", so the flag flips only when the
                    // requested value differs.
                    if (accessRight.IsAllow == "Y")
                        accessRight.IsAllow = item.IsAllow == true ? "Y" : "N";
                    else
                        accessRight.IsAllow = item.IsAllow == false ? "N" : "Y";
                    // Removing the matched entry means each request entry can match only one
                    // stored row. The index stays valid because the list is copied again on every
                    // pass, after the earlier removals.
                    request.AccessRights.RemoveAt(accessRightIndex);
                    _dbContext.AcTellaNexUserGroupSecurityAs.Update(accessRight);
                }
                else if (item is null)
                {
                    _dbContext.AcTellaNexUserGroupSecurityAs.Remove(accessRight);
                }

                // Example: a stored "N" row with requested IsAllow true has isAllow false and
                // item.IsAllow true, so ModifiedOn is set. An unchanged row or a deleted row does
                // not stamp it.
                if (item != null && item.IsAllow != isAllow)
                {
                    userGroup.ModifiedOn = DateTime.UtcNow;
                }
            }

            await _dbContext.SaveChangesAsync(cancellationToken);

            return Envelope<string>.Result.Ok();
        }
    }
    #endregion
}
