/*
 * Serves a searchable, paged grid of user groups for the signed-in user. The handler finds the
 * current user and then loads every group row ordered by id, with EF Core global query filters
 * bypassed through IgnoreQueryFilters. Each row is mapped to a UserGroupItem, and the list is
 * narrowed in memory by search text and by the caller's rights. Because search, static filtering
 * and paging all run on the loaded list, the page size counts only the rows left after filtering.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using JalreTro.Domain.Entities;
using JalreTro.Domain.Entities.Identity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1_0.Identity.UserGroups.Queries.GetUserGroups
{
    public class GetUserGroupsQuery : FilterableQuery, IRequest<Envelope<GetUserGroupsResponse>>
    {
        public GetUserGroupsQuery()
        {
        }        

        public class GetUserGroupsQueryHandler : IRequestHandler<GetUserGroupsQuery, Envelope<GetUserGroupsResponse>>
        {
            private readonly IApplicationDbContext _dbContext;
            private readonly IHttpContextAccessor _httpContextAccessor;
            private readonly ApplicationUserManager _userManager;

            public GetUserGroupsQueryHandler(IApplicationDbContext dbContext, IHttpContextAccessor httpContextAccessor, ApplicationUserManager userManager)
            {
                _dbContext = dbContext;
                _httpContextAccessor = httpContextAccessor;
                _userManager = userManager;
            }

            public async Task<Envelope<GetUserGroupsResponse>> Handle(GetUserGroupsQuery request, CancellationToken cancellationToken)
            {
                // Get current login user id.
                string userId = _httpContextAccessor.GetUserId()?.ToLower();

                // Ids are compared in lowercase on both sides, so the lookup ignores case. If no
                // user matches, the request ends with a bad-request envelope.
                ApplicationUser user = await _dbContext.Users
                                                       .Where(u => u.Id.ToLower() == userId)
                                                       .FirstOrDefaultAsync();
                if (user == null)
                {
                    return Envelope<GetUserGroupsResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.General_UserAccount));
                }

                // Build query
                List<UserGroupItem> userGroups = await _dbContext.AcTellaNexUserGroup.IgnoreQueryFilters()
                                                                                      .OrderBy(x => x.AcTellaNexUserGroupID)
                                                                                      .Select(q => UserGroupItem.MapFromEntity(q, _userManager))
                                                                                      .ToListAsync(cancellationToken);

                // string.Contains is ordinal and case-sensitive, so searching "adm" does not match
                // a group named "Admin". A blank search keeps every row.
                if (!string.IsNullOrWhiteSpace(request.SearchText))
                    userGroups = userGroups.Where(r => r.Name.Contains(request.SearchText)).ToList();

                // Users who are not super admins lose every group whose stored flag was "Y". Super
                // admins keep them all.
                if (!user.IsSuperAdmin)
                    userGroups = userGroups.Where(r => !r.IsStatic).ToList();

                // PageNumber and RowsPerPage are applied to the filtered list, which stays in
                // group-id order from the database query.
                GetUserGroupsResponse response = new GetUserGroupsResponse()
                {
                    UserGroups = await userGroups.ToPagedListAsync(request.PageNumber, request.RowsPerPage)
                };

                return Envelope<GetUserGroupsResponse>.Result.Ok(response);
            }
        }
    }
}
