/*
 * Builds the calling user's module tree and access-right list for a MediatR query. The handler
 * finds the caller by the id read from the HTTP context. It then takes one of two paths: return
 * one on-demand level of detail modules below the requested Id, or load every header, detail and
 * object-security row to build the full tree plus a flat access-right list. The caller's
 * IsSuperAdmin flag goes into every mapping, and it decides whether items marked OnlySuperAdmin
 * are enabled.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Identity.UserGroups.Queries.GetUserGroupAccessRights;
using JalreTro.Domain.Entities;
using JalreTro.Domain.Entities.Identity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1_0.Identity.UserGroups.Queries.GetAccessRights
{
    public class GetAccessRightsQuery : IRequest<Envelope<GetAccessRightsResponse>>
    {
        public string Id { get; set; }
        /// <summary>
        /// When true, Handle returns only the direct children of Id and leaves AccessRights empty;
        /// when false, Id is not read at all.
        /// </summary>
        public bool LoadingOnDemand { get; set; }

        /// <summary>
        /// Emits one AccessRight per object-security row, in input order, and drops none. IsAllow
        /// and IsEnable always match: true when OnlySuperAdmin is not true, otherwise the caller's
        /// IsSuperAdmin; e.g. OnlySuperAdmin true with IsSuperAdmin false gives both false.
        /// </summary>
        public List<AccessRight> MapToEntity(List<AcTellaNexObjectSecurityAs> ObjSecAs, bool IsSuperAdmin)
        {
            var AccessRights = new List<AccessRight>();
            foreach (AcTellaNexObjectSecurityAs item in ObjSecAs)
            {
                AccessRight accessRight = new AccessRight
                {
                    ObjectID = item.AcTellaNexObjectID,
                    Action = item.AcTellaNexObjectSecurityID,
                    IsAllow = (((item.OnlySuperAdmin == true) ? (IsSuperAdmin == true) ? true : false : true)) == true,
                    IsEnable = (((item.OnlySuperAdmin == true) ? (IsSuperAdmin == true) ? true : false : true)) == true
                };
                AccessRights.Add(accessRight);
            }
            return AccessRights;
        }

        public class GetAccessRightsQueryHandler : IRequestHandler<GetAccessRightsQuery, Envelope<GetAccessRightsResponse>>
        {
            private readonly IApplicationDbContext _dbContext;
            private readonly IHttpContextAccessor _httpContextAccessor;

            public GetAccessRightsQueryHandler(IApplicationDbContext dbContext, IHttpContextAccessor httpContextAccessor)
            {
                _dbContext = dbContext;
                _httpContextAccessor = httpContextAccessor;
            }

            public async Task<Envelope<GetAccessRightsResponse>> Handle(GetAccessRightsQuery request, CancellationToken cancellationToken)
            {
                var userId = _httpContextAccessor.GetUserId()?.ToLower();
                // Both the stored Id and userId are lower-cased, so the letter case of either does
                // not matter.
                var user = await _dbContext.Users.Where(u => u.Id.ToLower() == userId).FirstOrDefaultAsync();

                // A caller with no matching user row gets a BadRequest with a not-found message
                // rather than an empty response.
                if (user == null)
                {
                    return Envelope<GetAccessRightsResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.General_UserAccount));
                }

                var response = new GetAccessRightsResponse();
                if (request.LoadingOnDemand == true)
                {
                    // The on-demand path needs only detail rows, because MapFromEntityOnDemand
                    // works from the parent links among them; the whole table is loaded and
                    // filtered in memory.
                    var moduleslevel = await _dbContext.AcTellaNexModuleD.ToListAsync(cancellationToken);

                    response.ModuleItems = ModuleItem.MapFromEntityOnDemand(moduleslevel, request.Id, user.IsSuperAdmin);
                    return Envelope<GetAccessRightsResponse>.Result.Ok(response);
                }

                // All three tables are read in full and the tree is built in memory, so the work
                // grows with the table sizes.
                var mainModule = await _dbContext.AcTellaNexModuleH.ToListAsync(cancellationToken);
                var subModule = await _dbContext.AcTellaNexModuleD.ToListAsync(cancellationToken);
                var accessRights = await _dbContext.AcTellaNexObjectSecurityAs.ToListAsync(cancellationToken);

                response.ModuleItems = ModuleItem.MapFromEntity(mainModule, subModule, user.IsSuperAdmin);
                response.AccessRights = request.MapToEntity(accessRights, user.IsSuperAdmin);
                return Envelope<GetAccessRightsResponse>.Result.Ok(response);
            }
        }
    }

    /// <summary>
    /// Both lists start empty, so a path that fills only ModuleItems still returns an empty
    /// AccessRights list rather than null.
    /// </summary>
    public class GetAccessRightsResponse
    {
        public List<ModuleItem> ModuleItems { get; set; } = new List<ModuleItem>();
        public List<AccessRight> AccessRights { get; set; } = new List<AccessRight>();
    }
}
