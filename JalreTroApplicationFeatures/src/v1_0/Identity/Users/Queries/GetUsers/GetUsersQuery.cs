/*
 * Returns a filtered, sorted, paged list of user accounts for the calling user. The handler first
 * loads the caller's own account and returns a bad request if no row matches. A caller flagged as
 * super admin then gets every unsuspended user. Any other caller gets only unsuspended users whose
 * group row has IsStatic "N". The list is then narrowed in memory by search text and the two flag
 * filters, sorted, mapped to UserItem and cut into one page inside an Envelope.
 */
using System.Collections.Generic;
using System.Linq;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using Microsoft.AspNetCore.Http;
using JalreTro.Domain.Entities.Identity;
using Microsoft.EntityFrameworkCore;
using JalreTro.AppResources;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using JalreTro.Domain.Entities;

namespace JalreTro.Application.Features.v1_0.Identity.Users.Queries.GetUsers
{
    /// <summary>
    /// Search text, sort field and paging values come from FilterableQuery, and MediatR sends the
    /// request to the nested handler.
    /// </summary>
    public class GetUsersQuery : FilterableQuery, IRequest<Envelope<GetUsersResponse>>
    {
        public IReadOnlyList<string> SelectedRoleIds { get; set; } = new List<string>();
        /// <summary>
        /// 0 applies no filter, 1 keeps only API users and 2 keeps only non-API users; any other
        /// value also leaves the list unfiltered.
        /// </summary>
        public int IsAPIUser { get; set; } = 0;
        /// <summary>
        /// Uses the same tri-state scheme as IsAPIUser, applied to the super admin flag.
        /// </summary>
        public int IsSuperAdmin { get; set; } = 0;
        public class GetUsersQueryHandler : IRequestHandler<GetUsersQuery, Envelope<GetUsersResponse>>
        {
            private readonly IApplicationDbContext _dbContext;
            private readonly IHttpContextAccessor _httpContextAccessor;

            public GetUsersQueryHandler(IApplicationDbContext dbContext,  IHttpContextAccessor httpContextAccessor)
            {
                _dbContext = dbContext;
                _httpContextAccessor = httpContextAccessor;
            }

            public async Task<Envelope<GetUsersResponse>> Handle(GetUsersQuery request, CancellationToken cancellationToken)
            {                
                try
                {                    
                    var userId = _httpContextAccessor.GetUserId();
                    // Only the stored Id is lowercased, so a row matches only when the value from
                    // GetUserId is already in that lowercase form.
                    var applicationUser  = await _dbContext.Users                        
                        .Where(u => u.Id.ToLower() == userId )
                        .FirstOrDefaultAsync();

                    if (applicationUser == null)
                    {
                        // Without the caller's own account no user list is built at all.
                        return Envelope<GetUsersResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.General_UserAccount));
                    }
                    List<ApplicationUser> users = new List<ApplicationUser>();
                    // if Superadmin, get all users
                    if (applicationUser.IsSuperAdmin == true)
                    {
                        // Tracking is off because these entities are only read and mapped, never
                        // saved.
                        users = await _dbContext.Users
                            .AsNoTracking()
                            .Where(x => x.IsSuspended == false)
                            .ToListAsync(cancellationToken);
                    }
                    else
                    {
                        // This is an inner join, so users with no matching group row are dropped,
                        // and a user appears once for each group row that shares its group ID.
                        var userGroups = await _dbContext.Users
                        .Join(_dbContext.AcTellaNexUserGroup, us => us.AcTellaNexUserGroupID, ug => ug.AcTellaNexUserGroupID, (us, ug) => new { us, ug })
                        .Where(h => h.ug.IsStatic == "N")
                        .Select(ug_us => new
                        { 
                            User = ug_us.us,
                            UserGroup = ug_us.ug
                        })
                        .AsNoTracking()
                        .Where(x => x.User.IsSuspended == false)
                        .ToListAsync(cancellationToken);
                        users = userGroups.Select(a => a.User).ToList();
                    }
             
                    // From here on every filter runs in memory over the loaded list using ordinal,
                    // case-sensitive string.Contains; search text "ad" matches user name "admin"
                    // but not "Admin".
                    if (!string.IsNullOrWhiteSpace(request.SearchText))
                    {
                        users = users.Where(u => u.UserName.Contains(request.SearchText)
                                                 || u.Email.Contains(request.SearchText)
                        ).ToList();
                    }

                    if (request.IsAPIUser == 1)
                    {
                        users = users.Where(x => x.IsApiUser).ToList();
                    }else if (request.IsAPIUser == 2)
                    {
                        users = users.Where(x => !x.IsApiUser).ToList();
                    }

                    if (request.IsSuperAdmin == 1)
                    {
                        users = users.Where(x => x.IsSuperAdmin).ToList();
                    }
                    else if (request.IsSuperAdmin == 2)
                    {
                        users = users.Where(x => !x.IsSuperAdmin).ToList();
                    }

                    // With no sort field, the list falls back to ascending user name.
                    users = !string.IsNullOrWhiteSpace(request.SortBy)
                ? users.SortBy(request.SortBy).ToList()
                : users.OrderBy(u => u.UserName).ToList();

                    var userItemsList = users.Select(UserItem.MapFromEntity).ToList();
                    
                    // Paging comes after filtering and sorting, so each page is a slice of the
                    // final ordered list.
                    var pagedUsers = await userItemsList.ToPagedListAsync(request.PageNumber, request.RowsPerPage);

                    var data = new GetUsersResponse
                    {
                        Users = pagedUsers
                    };

                    return Envelope<GetUsersResponse>.Result.Ok(data);

                }
                catch (System.Exception)
                {
                    throw;
                }
            }
        }
    }

    public class GetUsersResponse
    {
        /// <summary>
        /// Holds the paged list built from the filtered, sorted and mapped users.
        /// </summary>
        public PagedList<UserItem> Users { get; set; }
    }
}
