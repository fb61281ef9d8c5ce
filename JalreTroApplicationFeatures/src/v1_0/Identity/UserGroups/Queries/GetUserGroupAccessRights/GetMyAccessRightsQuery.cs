/*
 * Answers a MediatR query with the calling user's menu tree and action rights, wrapped in an
 * envelope. The handler takes the user ID from the HTTP context and loads that user. It then
 * checks the user's group and reads all module headers and details to build the menu. Last, it
 * reads the group's rights joined to their object-security rows. Lookup failures come back as
 * envelope results rather than exceptions.
 */
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Domain.Entities.Identity;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using JalreTro.AppResources;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using MediatR;
using System.Diagnostics.CodeAnalysis;

namespace JalreTro.Application.Features.v1_0.Identity.UserGroups.Queries.GetUserGroupAccessRights;

/// <summary>
/// Returns the current user's menu and action rights, found from the user ID in the HTTP context.
/// </summary>
public class GetMyAccessRightsQuery: IRequest<Envelope<GetUserGroupAccessRightsResponse>>
{
    /// <summary>
    /// Nested in the query class, so the request type and its handler share one file; both
    /// dependencies come through the constructor.
    /// </summary>
    public class GetMyAccessRightsQueryHandler: IRequestHandler<GetMyAccessRightsQuery, Envelope<GetUserGroupAccessRightsResponse>>
    {
        private readonly IApplicationDbContext _dbContext;
        private readonly IHttpContextAccessor _httpContextAccessor;

        public GetMyAccessRightsQueryHandler(IApplicationDbContext dbContext, IHttpContextAccessor httpContextAccessor)
        {
            _dbContext = dbContext;
            _httpContextAccessor = httpContextAccessor;
        }
        
        public async Task<Envelope<GetUserGroupAccessRightsResponse>> Handle(GetMyAccessRightsQuery request, CancellationToken cancellationToken)
        {
            // Both this ID and the stored ID are lowercased, so the user match ignores case.
            var userId = _httpContextAccessor.GetUserId()?.ToLower();
            var user = await _dbContext.Users.FirstOrDefaultAsync(u => u.Id.ToLower() == userId);
            if (user == null)
            {
                // The not-found message is built by inserting the user-account resource text into
                // the generic item-not-found template.
                return Envelope<GetUserGroupAccessRightsResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.General_UserAccount));
            }
            var response = new GetUserGroupAccessRightsResponse();
            var userGroup =  await _dbContext.AcTellaNexUserGroup
                .FirstOrDefaultAsync(ug => ug.AcTellaNexUserGroupID == user.AcTellaNexUserGroupID, cancellationToken);
            // A group ID matching no group gives NotFound, while a missing user gives BadRequest.
            if (userGroup == null)
                return Envelope<GetUserGroupAccessRightsResponse>.Result.NotFound(Resource.ValidationError_UnableToLoadRole);

            // Both lists are loaded whole and sorted by display sequence, so the menu follows
            // these sequences.
            var moduleHeaders = await _dbContext.AcTellaNexModuleH.OrderBy(x => x.ModuleHDisplaySeq).ToListAsync(cancellationToken);
            var moduleDetails = await _dbContext.AcTellaNexModuleD.OrderBy(x => x.ModuleDDisplaySeq).ToListAsync(cancellationToken);
            // Headers and details go in as two flat ordered lists along with the user's
            // super-admin flag; how they nest into menu items is decided by
            // ModuleItem.MapFromEntity.
            response.ModuleItems = ModuleItem.MapFromEntity(moduleHeaders, moduleDetails, user.IsSuperAdmin);
            // Matching on both security ID and object ID drops any group right whose pair has no
            // object-security row.
            var rights = await _dbContext.AcTellaNexUserGroupSecurityAs
                .Join(_dbContext.AcTellaNexObjectSecurityAs,
                    ug => new {ug.AcTellaNexObjectSecurityID, ug.AcTellaNexObjectID},
                    objSec => new {objSec.AcTellaNexObjectSecurityID, objSec.AcTellaNexObjectID},
                    (ug, objSec) => new {ug, objSec})
                .Where(x => x.ug.AcTellaNexUserGroupID == user.AcTellaNexUserGroupID)
                .Select(x => new AccessRight
                {
                    Id = x.ug.AcTellaNexUserGroupSecurityAsID,
                    ObjectID = x.ug.AcTellaNexObjectID,
                    Action = x.ug.AcTellaNexObjectSecurityID,
                    IsAllow = x.ug.IsAllow == "Y" ? true : false,
                    IsEnable = x.objSec.OnlySuperAdmin == true ? user.IsSuperAdmin : true
                })
                .ToListAsync(cancellationToken);
            // In the projection above, IsAllow is true only when the stored flag is exactly "Y".
            // When the object-security row has OnlySuperAdmin set, IsEnable copies the user's
            // super-admin flag; for example, a non-super-admin gets IsEnable false on such a
            // right, while all other rights are enabled.
            response.AccessRights = rights;
            // On success the response carries both the menu items and the rights list in one Ok
            // envelope.
            return Envelope<GetUserGroupAccessRightsResponse>.Result.Ok(response);
        }
    }
}
