/*
 * Handles a MediatR request that renames a role, sets its default flag and brings its permission
 * claims in line with a chosen list, and adds a FluentValidation validator for Id and Name. The
 * handler loads the role, refuses static roles and names held by another role, then updates the
 * role and adds and removes claims inside one ambient transaction. Any failing Identity call
 * returns at once, leaving the scope uncompleted, so the transaction is rolled back when it is
 * disposed.
 */
using FluentValidation;
using MediatR;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using System.Net;
using System.Security.Claims;
using System.Transactions;

namespace JalreTro.Application.Features.v1_0.Identity.Roles.Commands.UpdateRole
{
    /// <summary>
    /// Saves a role's name and default flag and makes its "permissions" claims equal to the
    /// selected permission names. Static roles cannot be changed.
    /// </summary>
    public class UpdateRoleCommand : IRequest<Envelope<string>>
    {
        public string Id { get; set; }
        public string Name { get; set; }
        public bool IsDefault { get; set; }
        public IReadOnlyList<string> SelectedPermissions { get; set; } = new List<string>();

        public class UpdateRoleCommandHandler : IRequestHandler<UpdateRoleCommand, Envelope<string>>
        {
            private readonly ApplicationRoleManager _roleManager;

            public UpdateRoleCommandHandler(ApplicationRoleManager roleManager)
            {
                _roleManager = roleManager;
            }

            public async Task<Envelope<string>> Handle(UpdateRoleCommand request, CancellationToken cancellationToken)
            {
                var role = await _roleManager.FindByIdAsync(request.Id);
                if (role == null)
                    return Envelope<string>.Result.NotFound(Resource.ValidationError_UnableToLoadRole);

                if (role.IsStatic)
                    return Envelope<string>.Result.BadRequest(Resource.ValidationError_UnableToUpdateStaticRole);

                // A match on the role's own Id is allowed, so saving under an unchanged name
                // passes.
                var sameName = await _roleManager.FindByNameAsync(request.Name);
                if (sameName != null && sameName.Id != role.Id)
                    return Envelope<string>.Result.BadRequest(Resource.ValidationError_RoleNameAlreadyTaken);

                // These edit the loaded entity in memory only; UpdateAsync below is what writes
                // them.
                role.Name = request.Name;
                role.IsDefault = request.IsDefault;

                // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction follow the
                // awaits; without it the scope would not carry across the async calls.
                using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    var identityResult = await _roleManager.UpdateAsync(role);
                    if (!identityResult.Succeeded)
                        return Envelope<string>.Result.AddErrors(identityResult.Errors.ToApplicationResult(), HttpStatusCode.InternalServerError);

                    // Only claims of type "permissions" are compared; claims of any other type on
                    // the role are left alone.
                    var claims = (await _roleManager.GetClaimsAsync(role)).Where(c => c.Type == "permissions").ToList();

                    // Removes stored permissions that are not in the selection; e.g. stored {A, B}
                    // with selection {B, C} removes A.
                    foreach (var claim in claims.Where(c => !request.SelectedPermissions.Contains(c.Value)))
                    {
                        identityResult = await _roleManager.RemoveClaimAsync(role, claim);
                        if (!identityResult.Succeeded)
                            return Envelope<string>.Result.AddErrors(identityResult.Errors.ToApplicationResult(), HttpStatusCode.InternalServerError);
                    }

                    // Distinct keeps a repeated selection from adding the same claim twice;
                    // continuing the example, only C is added, leaving {B, C}.
                    foreach (var permission in request.SelectedPermissions.Distinct().Where(p => !claims.Any(c => c.Value == p)))
                    {
                        identityResult = await _roleManager.AddClaimAsync(role, new Claim("permissions", permission));
                        if (!identityResult.Succeeded)
                            return Envelope<string>.Result.AddErrors(identityResult.Errors.ToApplicationResult(), HttpStatusCode.InternalServerError);
                    }

                    // Complete is reached only when every call succeeded; disposing the scope
                    // without it rolls the work back.
                    scope.Complete();
                }

                return Envelope<string>.Result.Ok(Resource.Role_RoleUpdatedSuccessfully);
            }
        }
    }

    /// <summary>
    /// Requires a non-empty Id and Name; the handler itself checks neither.
    /// </summary>
    public class UpdateRoleCommandValidator : AbstractValidator<UpdateRoleCommand>
    {
        public UpdateRoleCommandValidator()
        {
            RuleFor(v => v.Id)
                .NotEmpty().WithMessage(Resource.ValidationError_InvalidRoleId);
            RuleFor(v => v.Name)
                .NotEmpty().WithMessage(Resource.ValidationError_RoleNameIsRequired);
        }
    }
}
