/*
 * A MediatR query that loads, for one user group, the module menu tree and that group's
 * access-right rows for an edit screen. The handler first resolves the calling user from the HTTP
 * context, then validates the group id and confirms the group exists, and only then reads the
 * modules and the joined security rows. The caller's super-admin flag feeds both the menu mapping
 * and each right's enabled flag. MapToEntity separately converts already-loaded security rows into
 * AccessRight objects in memory.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using JalreTro.Domain.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1_0.Identity.UserGroups.Queries.GetUserGroupAccessRights
{
    public class GetUserGroupAccessRightsForEditQuery : MediatR.IRequest<Envelope<GetUserGroupAccessRightsResponse>>
    {
        public string UserGroupId { get; set; }
        public class GetUserGroupAccessRightsForEditQueryHandler : MediatR.IRequestHandler<GetUserGroupAccessRightsForEditQuery, Envelope<GetUserGroupAccessRightsResponse>>
        {
            private readonly IApplicationDbContext _dbContext;
            private readonly IHttpContextAccessor _httpContextAccessor;

            public GetUserGroupAccessRightsForEditQueryHandler(IApplicationDbContext dbContext, IHttpContextAccessor httpContextAccessor)
            {
                _dbContext = dbContext;
                _httpContextAccessor = httpContextAccessor;
            }

            public async Task<Envelope<GetUserGroupAccessRightsResponse>> Handle(GetUserGroupAccessRightsForEditQuery request, CancellationToken cancellationToken)
            {
                // Both sides are lowercased, so a stored id of "AbC" still matches a claim value
                // of "abc".
                string userId = _httpContextAccessor.GetUserId();
                var user = await _dbContext.Users
                    .Where(u => u.Id.ToLower() == userId.ToLower())
                    .FirstOrDefaultAsync();
                // The caller is checked before the group id, so an unknown caller sending an empty
                // UserGroupId gets the account-not-found message rather than the invalid-id one.
                if (user == null)
                {
                    return Envelope<GetUserGroupAccessRightsResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.General_UserAccount));
                }

                var response = new GetUserGroupAccessRightsResponse();

                // A null, empty or whitespace-only id is rejected here, before any group query
                // runs.
                if (string.IsNullOrWhiteSpace(request.UserGroupId))
                {
                    return Envelope<GetUserGroupAccessRightsResponse>.Result.BadRequest(Resource.ValidationError_InvalidRoleId);
                }

                // Unlike the user lookup, the group id is compared without lowercasing.
                var userGroup = await _dbContext.AcTellaNexUserGroup
                    .Where(ug => ug.AcTellaNexUserGroupID == request.UserGroupId)
                    .FirstOrDefaultAsync(cancellationToken);

                if (userGroup == null)
                {
                    return Envelope<GetUserGroupAccessRightsResponse>.Result.NotFound(Resource.ValidationError_UnableToLoadRole);
                }

                // Get menu items
                var moduleH = await _dbContext.AcTellaNexModuleH
                    .OrderBy(x => x.ModuleHDisplaySeq)
                    .ToListAsync(cancellationToken);
                // Headers come sorted by ModuleHDisplaySeq and details by ModuleDDisplaySeq, and
                // MapFromEntity receives both lists in that order.
                var moduleD = await _dbContext.AcTellaNexModuleD
                    .OrderBy(x => x.ModuleDDisplaySeq)
                    .ToListAsync(cancellationToken);

                // The caller's super-admin flag goes into the mapping, so the same group can yield
                // different menu items for different callers.
                response.ModuleItems = ModuleItem.MapFromEntity(moduleH, moduleD, user.IsSuperAdmin);

                // Get all selected & unselected menu items
                var allAccessRights = await (from ug in _dbContext.AcTellaNexUserGroupSecurityAs
                                             join objSec in _dbContext.AcTellaNexObjectSecurityAs
                                             on new { ug.AcTellaNexObjectSecurityID, ug.AcTellaNexObjectID } equals new { objSec.AcTellaNexObjectSecurityID, objSec.AcTellaNexObjectID }

                                             where ug.AcTellaNexUserGroupID == request.UserGroupId

                                             select new AccessRight
                                             {
                                                 // The join on both object security id and object id
                                                 // keeps only group rows that have a matching
                                                 // object-security row; any others are dropped.
                                                 // IsAllow is true only for the exact value "Y", so
                                                 // "N", "y" or null all give false. IsEnable is true
                                                 // unless the object-security row is OnlySuperAdmin,
                                                 // in which case it follows the caller's flag.
                                                 Id = ug.AcTellaNexUserGroupSecurityAsID,
                                                 ObjectID = ug.AcTellaNexObjectID,
                                                 Action = ug.AcTellaNexObjectSecurityID,
                                                 IsAllow = ug.IsAllow == "Y" ? true : false,
                                                 IsEnable = objSec.OnlySuperAdmin == true ? (bool)user.IsSuperAdmin : true

                                             }).ToListAsync(cancellationToken);

                // The list holds every right of the group, both allowed and denied.
                response.AccessRights = allAccessRights;

                return Envelope<GetUserGroupAccessRightsResponse>.Result.Ok(response);
            }
        }

        /// <summary>
        /// IsAllow follows the same exact "Y" rule as the query, but IsEnable is not set here.
        /// </summary>
        public List<AccessRight> MapToEntity(List<AcTellaNexUserGroupSecurityAs> ObjSecAs)
        {
            var entities = new List<AccessRight>();
            foreach (AcTellaNexUserGroupSecurityAs a in ObjSecAs)
            {
                bool isAllow = false;
                if (a.IsAllow == "Y")
                {
                    isAllow = true;
                }

                AccessRight sa = new AccessRight
                {
                    Id = a.AcTellaNexUserGroupSecurityAsID,
                    ObjectID = a.AcTellaNexObjectID,
                    Action = a.AcTellaNexObjectSecurityID,
                    IsAllow = isAllow

                };
                // Output order matches the input list, one AccessRight per row.
                entities.Add(sa);
            }
            return entities;
        }
    }
}
