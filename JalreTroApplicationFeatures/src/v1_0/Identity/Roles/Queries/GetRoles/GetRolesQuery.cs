/*
 * Lists application roles one page at a time. The handler takes the role manager's role set,
 * narrows it by the request's search text and orders it. It then projects each role into a
 * RoleItem, pages the result and wraps it in a successful Envelope. RoleItem.MapFromEntity uses
 * the user manager to flag roles that some user already holds.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities.Identity;

namespace JalreTro.Application.Features.v1_0.Identity.Roles.Queries.GetRoles;

public class GetRolesQuery : FilterableQuery, IRequest<Envelope<GetRolesResponse>>
{
    public class GetRolesQueryHandler : IRequestHandler<GetRolesQuery, Envelope<GetRolesResponse>>
    {
        readonly ApplicationRoleManager _roleManager;
        readonly ApplicationUserManager _userManager;

        public GetRolesQueryHandler(ApplicationRoleManager roleManager, ApplicationUserManager userManager)
        {
            _roleManager = roleManager;
            _userManager = userManager;
        }

        public async Task<Envelope<GetRolesResponse>> Handle(GetRolesQuery request, CancellationToken cancellationToken)
        {
            IQueryable<ApplicationRole> query = _roleManager.Roles.AsQueryable();

            // A null, empty or whitespace-only search text leaves every role in the query;
            // otherwise only roles whose name contains the text remain.
            if (!string.IsNullOrWhiteSpace(request.SearchText))
            {
                query = query.Where(r => r.Name.Contains(request.SearchText));
            }

            // With no sort key the roles are ordered by name, which keeps the pages in a fixed
            // order; a given key is handed to the SortBy extension instead.
            query = string.IsNullOrWhiteSpace(request.SortBy)
                ? query.OrderBy(r => r.Name)
                : query.SortBy(request.SortBy);

            var roles =
                await query
                    .Select(q => RoleItem.MapFromEntity(q, _userManager))
                    .AsNoTracking()
                    .ToPagedListAsync(request.PageNumber, request.RowsPerPage);

            var response = new GetRolesResponse
            {
                Roles = roles
            };

            return Envelope<GetRolesResponse>.Result.Ok(response);
        }
    }
}

public class GetRolesResponse
{
    public PagedList<RoleItem> Roles { get; set; }
}

/// <summary>
/// One role as shown in the list; MapFromEntity leaves Checked at false.
/// </summary>
public class RoleItem : AuditableDto
{
    public string Id { get; set; }
    public string Name { get; set; }
    public bool Checked { get; set; }
    public bool IsNotAllowDelete { get; set; }
    public bool IsDefault { get; set; }
    public bool IsStatic { get; set; }

    /// <summary>
    /// IsNotAllowDelete is true when at least one user has a UserRoles entry with this role's id.
    /// For example, a role held by two users maps to true and a role held by none maps to false.
    /// The other fields are copied from the role and its audit columns.
    /// </summary>
    public static RoleItem MapFromEntity(ApplicationRole applicationRole, ApplicationUserManager userManager)
    {
        return new RoleItem()
        {
            Id = applicationRole.Id,
            Name = applicationRole.Name,
            IsNotAllowDelete = userManager.Users.Any(u => u.UserRoles.Any(r => r.RoleId == applicationRole.Id)),
            IsDefault = applicationRole.IsDefault,
            IsStatic = applicationRole.IsStatic,
            CreatedOn = applicationRole.CreatedOn,
            CreatedBy = applicationRole.CreatedBy,
            ModifiedOn = applicationRole.ModifiedOn,
            ModifiedBy = applicationRole.ModifiedBy,
        };
    }
}
