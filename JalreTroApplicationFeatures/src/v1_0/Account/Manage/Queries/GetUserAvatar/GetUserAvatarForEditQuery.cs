/*
 * Returns only the signed-in user's avatar address. It takes the same steps as the profile query:
 * it reads the user id from the HTTP context, returns BadRequest when that id is null or empty,
 * looks the user up through ApplicationUserManager, returns NotFound when no user has that id, and
 * otherwise returns Ok with AvatarUri copied from the user.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.Account.Manage.Queries.GetUserAvatar
{
    /// <summary>
    /// The signed-in user's avatar address, as UpdateUserAvatar stored it.
    /// </summary>
    public class GetUserAvatarForEditQuery : IRequest<Envelope<GetUserAvatarForEditResponse>>
    {
        public class GetUserAvatarForEditQueryHandler : IRequestHandler<GetUserAvatarForEditQuery, Envelope<GetUserAvatarForEditResponse>>
        {
            private readonly ApplicationUserManager _userManager;
            private readonly IHttpContextAccessor _httpContextAccessor;

            public GetUserAvatarForEditQueryHandler(ApplicationUserManager userManager, IHttpContextAccessor httpContextAccessor)
            {
                _userManager = userManager;
                _httpContextAccessor = httpContextAccessor;
            }

            public async Task<Envelope<GetUserAvatarForEditResponse>> Handle(GetUserAvatarForEditQuery request, CancellationToken cancellationToken)
            {
                string userId = _httpContextAccessor.GetUserId();

                // The store is not queried when no id is available.
                if (string.IsNullOrEmpty(userId))
                    return Envelope<GetUserAvatarForEditResponse>.Result.BadRequest(Resource.ValidationError_InvalidUseIId);

                var user = await _userManager.FindByIdAsync(userId);

                if (user == null)
                    return Envelope<GetUserAvatarForEditResponse>.Result.NotFound(Resource.ValidationError_UnableToLoadUser);

                // A user with no avatar still gets Ok; a null stored AvatarUri comes back as null,
                // not as an error.
                return Envelope<GetUserAvatarForEditResponse>.Result.Ok(new GetUserAvatarForEditResponse { AvatarUri = user.AvatarUri });
            }
        }
    }

    public class GetUserAvatarForEditResponse
    {
        public string? AvatarUri { get; set; }
    }
}
