/*
 * Returns the user groups the signed-in user may choose from, as id and name pairs sorted by name.
 * The handler loads every group row, finds the current user from the HTTP context, and returns a
 * bad-request envelope if that user has no account row. Super administrators get all groups.
 * Everyone else gets only groups whose static flag is exactly "N".
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.Identity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1_0.Identity.UserGroups.Queries.GetUserGroupList
{
    public class GetUserGroupListQuery : IRequest<Envelope<GetUserGroupListResponse>>
    {
        public GetUserGroupListQuery()
        {
        }
    }

    public class GetUserGroupListQueryHandler : IRequestHandler<GetUserGroupListQuery, Envelope<GetUserGroupListResponse>>
    {
        private readonly IApplicationDbContext _dbContext;
        private readonly IHttpContextAccessor _httpContextAccessor;

        public GetUserGroupListQueryHandler(IApplicationDbContext dbContext, IHttpContextAccessor httpContextAccessor)
        {
            _dbContext = dbContext;
            _httpContextAccessor = httpContextAccessor;
        }

        public async Task<Envelope<GetUserGroupListResponse>> Handle(GetUserGroupListQuery request, CancellationToken cancellationToken)
        {
            // All groups are read at the start, before the user check, and are then filtered in
            // memory below.
            var userGroups = await _dbContext.AcTellaNexUserGroup.ToListAsync(cancellationToken);

            // The claim id is lowercased here and compared with the lowercased stored id, so the
            // user lookup ignores case.
            string userId = _httpContextAccessor.GetUserId()?.ToLower();

            ApplicationUser user = await _dbContext.Users.Where(u => u.Id.ToLower() == userId)
                                                         .FirstOrDefaultAsync();

            if (user == null)
            {
                return Envelope<GetUserGroupListResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.General_UserAccount));
            }

            List<UserGroup> userGroupList = new List<UserGroup>();

            foreach (var item in userGroups)
            {
                var userGroup = new UserGroup()
                { 
                    ID = item.AcTellaNexUserGroupID,
                    Name = item.AcTellaNexUserGroupDesc
                };

                if (user.IsSuperAdmin)
                {
                    userGroupList.Add(userGroup);
                }
                else
                {
                    // Only the literal "N" passes this check. A null or any other flag value hides
                    // the group from users who are not super admins.
                    if (item.IsStatic == "N")
                    {
                        userGroupList.Add(userGroup);
                    }
                }
            }

            // Sorting by Name happens after filtering, so the result order does not depend on the
            // order of rows in the database.
            var response = new GetUserGroupListResponse()
            {
                UserGroupList = userGroupList.OrderBy(x => x.Name).ToList()
            };

            return Envelope<GetUserGroupListResponse>.Result.Ok(response);
        }
    }
}
