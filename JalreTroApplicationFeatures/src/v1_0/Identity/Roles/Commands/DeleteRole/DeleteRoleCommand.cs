/*
 * Handles a MediatR request that deletes one role by Id and reports the outcome through an
 * Envelope<string> status. Checks run in a fixed order (blank Id, unknown role, static role), so
 * each failure gets its own message and a static role is refused before anything is removed.
 * Within this handler, only the role manager's DeleteAsync changes data, and its Identity errors
 * are passed back as a server error.
 */
using MediatR;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using System.Net;

namespace JalreTro.Application.Features.v1_0.Identity.Roles.Commands.DeleteRole
{
    /// <summary>
    /// Deletes a role with its claims and user links. Static roles cannot be deleted.
    /// </summary>
    public class DeleteRoleCommand : IRequest<Envelope<string>>
    {
        public string Id { get; set; }

        public class DeleteRoleCommandHandler : IRequestHandler<DeleteRoleCommand, Envelope<string>>
        {
            private readonly ApplicationRoleManager _roleManager;

            public DeleteRoleCommandHandler(ApplicationRoleManager roleManager)
            {
                _roleManager = roleManager;
            }

            public async Task<Envelope<string>> Handle(DeleteRoleCommand request, CancellationToken cancellationToken)
            {
                // A whitespace-only Id counts as blank and is rejected without any lookup.
                if (string.IsNullOrWhiteSpace(request.Id))
                    return Envelope<string>.Result.BadRequest(Resource.ValidationError_InvalidRoleId);

                var role = await _roleManager.FindByIdAsync(request.Id);
                if (role == null)
                    return Envelope<string>.Result.NotFound(Resource.ValidationError_UnableToLoadRole);

                if (role.IsStatic)
                    return Envelope<string>.Result.BadRequest(Resource.ValidationError_UnableToDeleteStaticRole);

                var identityResult = await _roleManager.DeleteAsync(role);

                // A failed delete maps the IdentityResult errors into the envelope with HTTP 500;
                // a successful one returns a message, not the Id.
                return !identityResult.Succeeded ? Envelope<string>.Result.AddErrors(identityResult.Errors.ToApplicationResult(), HttpStatusCode.InternalServerError)
                    : Envelope<string>.Result.Ok(Resource.Role_RoleDeletedSuccessfully);
            }
        }
    }
}
