/*
 * Loads the signed-in user's editable profile. The handler reads the user id from the current HTTP
 * context through GetUserId, loads that user with ApplicationUserManager, and copies the stored
 * fields plus a HasPassword flag into GetCurrentUserForEditResponse, wrapped in an Envelope. A
 * missing id ends in BadRequest and an id with no stored user ends in NotFound, so only a found
 * user reaches the mapping step. The query itself carries no data.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.Account.Manage.Queries.GetUser
{
    /// <summary>
    /// The signed-in user's own profile. The user comes from the access token, not from the
    /// request.
    /// </summary>
    public class GetCurrentUserForEditQuery : IRequest<Envelope<GetCurrentUserForEditResponse>>
    {
        /// <summary>
        /// MediatR resolves this handler for each GetCurrentUserForEditQuery; both dependencies
        /// come in through the constructor and are only read afterwards.
        /// </summary>
        public class GetCurrentUserForEditQueryHandler : IRequestHandler<GetCurrentUserForEditQuery, Envelope<GetCurrentUserForEditResponse>>
        {
            private readonly ApplicationUserManager _userManager;
            private readonly IHttpContextAccessor _httpContextAccessor;

            public GetCurrentUserForEditQueryHandler(ApplicationUserManager userManager, IHttpContextAccessor httpContextAccessor)
            {
                _userManager = userManager;
                _httpContextAccessor = httpContextAccessor;
            }

            public async Task<Envelope<GetCurrentUserForEditResponse>> Handle(GetCurrentUserForEditQuery request, CancellationToken cancellationToken)
            {
                // The id is taken from the HTTP context, not from the request, so the same query
                // returns a different user for each caller.
                string userId = _httpContextAccessor.GetUserId();

                // Null and empty both count as no signed-in user, and the store is never queried
                // in that case.
                if (string.IsNullOrEmpty(userId))
                    return Envelope<GetCurrentUserForEditResponse>.Result.BadRequest(Resource.ValidationError_InvalidUseIId);

                var user = await _userManager.FindByIdAsync(userId);

                // A context can carry an id that names no stored user; that case gives NotFound
                // rather than BadRequest.
                if (user == null)
                    return Envelope<GetCurrentUserForEditResponse>.Result.NotFound(Resource.ValidationError_UnableToLoadUser);

                // Fields are copied one to one. HasPassword is the only value computed here,
                // through a second awaited call to the manager inside the initializer.
                var response = new GetCurrentUserForEditResponse
                {
                    Id = user.Id,
                    UserName = user.UserName,
                    Email = user.Email,
                    EmailConfirmed = user.EmailConfirmed,
                    Name = user.Name,
                    Surname = user.Surname,
                    FullName = user.FullName,
                    JobTitle = user.JobTitle,
                    PhoneNumber = user.PhoneNumber,
                    AvatarUri = user.AvatarUri,
                    AcTellaNexUserGroupID = user.AcTellaNexUserGroupID,
                    IsSuperAdmin = user.IsSuperAdmin,
                    HasPassword = await _userManager.HasPasswordAsync(user),
                    ConcurrencyStamp = user.ConcurrencyStamp
                };

                return Envelope<GetCurrentUserForEditResponse>.Result.Ok(response);
            }
        }
    }

    /// <summary>
    /// A flat copy of the user for the edit form; Id and FullName are the only non-nullable
    /// reference properties.
    /// </summary>
    public class GetCurrentUserForEditResponse
    {
        public string Id { get; set; }
        public string? UserName { get; set; }
        public string? Email { get; set; }
        public bool EmailConfirmed { get; set; }
        public string? Name { get; set; }
        public string? Surname { get; set; }
        public string FullName { get; set; }
        public string? JobTitle { get; set; }
        public string? PhoneNumber { get; set; }
        public string? AvatarUri { get; set; }
        public string? AcTellaNexUserGroupID { get; set; }
        public bool IsSuperAdmin { get; set; }
        /// <summary>
        /// False for an account with no password yet, which must use SetPassword, not
        /// ChangePassword.
        /// </summary>
        public bool HasPassword { get; set; }
        /// <summary>
        /// Identity's concurrency stamp is copied as read, so a later update can be matched against
        /// the version the form was loaded from.
        /// </summary>
        public string? ConcurrencyStamp { get; set; }
    }
}
