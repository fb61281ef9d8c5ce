/*
 * Handles a MediatR query that returns every role ordered by name, with no paging or filtering.
 * Roles are read untracked in one query, then each one is mapped to a RoleItem, with the user
 * manager handed to RoleItem.MapFromEntity.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Identity.Roles.Queries.GetRoles;

namespace JalreTro.Application.Features.v1_0.Identity.Roles.Queries.GetRoleList
{
    public class GetRoleListQueryHandler : IRequestHandler<GetRoleListQuery, Envelope<GetRoleListResponse>>
    {
        private readonly ApplicationRoleManager _roleManager;
        private readonly ApplicationUserManager _userManager;

        public GetRoleListQueryHandler(ApplicationRoleManager roleManager, ApplicationUserManager userManager)
        {
            _roleManager = roleManager;
            _userManager = userManager;
        }

        public async Task<Envelope<GetRoleListResponse>> Handle(GetRoleListQuery request, CancellationToken cancellationToken)
        {
            // AsNoTracking keeps this read-only list out of the change tracker; the sort runs in
            // the database before the list is materialised.
            var roles = await _roleManager.Roles
                .OrderBy(r => r.Name)
                .AsNoTracking()
                .ToListAsync(cancellationToken);

            var response = new GetRoleListResponse
            {
                Roles = roles.Select(r => RoleItem.MapFromEntity(r, _userManager)).ToList()
            };

            return Envelope<GetRoleListResponse>.Result.Ok(response);
        }
    }
}
