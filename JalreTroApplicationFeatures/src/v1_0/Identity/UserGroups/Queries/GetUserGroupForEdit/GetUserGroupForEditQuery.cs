/*
 * Loads one user group by its identifier for an edit screen and returns it wrapped in an envelope.
 * The handler checks the id, queries the group table, and maps the row through
 * GetUserGroupForEditResponse.MapFromEntity. A blank id gives a bad-request result, and an id with
 * no matching row gives a not-found result.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1_0.Identity.UserGroups.Queries.GetUserGroupForEdit
{
    public class GetUserGroupForEditQuery : IRequest<Envelope<GetUserGroupForEditResponse>>
    {
        public string Id { get; set; }

        public class GetUserGroupForEditQueryHandler : IRequestHandler<GetUserGroupForEditQuery, Envelope<GetUserGroupForEditResponse>>
        {
            private readonly IApplicationDbContext _dbContext;

            public GetUserGroupForEditQueryHandler(IApplicationDbContext dbContext, IHttpContextAccessor httpContextAccessor)
            {
                _dbContext = dbContext;
            }

            public async Task<Envelope<GetUserGroupForEditResponse>> Handle(GetUserGroupForEditQuery request, CancellationToken cancellationToken)
            {
                // Null, empty or whitespace-only ids are rejected before any database call, so the
                // query never runs with an unusable key.
                if (string.IsNullOrWhiteSpace(request.Id))
                    return Envelope<GetUserGroupForEditResponse>.Result.BadRequest(Resource.ValidationError_InvalidRoleId);

                // The id must match exactly. When no row matches, FirstOrDefaultAsync returns null
                // instead of throwing.
                var userGroup = await _dbContext.AcTellaNexUserGroup
                                                .Where(ug => ug.AcTellaNexUserGroupID == request.Id)
                                                .FirstOrDefaultAsync(cancellationToken);

                if (userGroup == null)
                    return Envelope<GetUserGroupForEditResponse>.Result.NotFound(Resource.ValidationError_UnableToLoadRole);

                var userGroupForEditResponse = GetUserGroupForEditResponse.MapFromEntity(userGroup);

                return Envelope<GetUserGroupForEditResponse>.Result.Ok(userGroupForEditResponse);
            }
        }
    }
}
