/*
 * Creates a role for the signed-in user's tenant and attaches its permission claims. The validator
 * only requires a non-empty Name. The handler then rejects a name that RoleExistsAsync already
 * knows, reads the caller's TenantId from Users with query filters off, and creates the role and
 * its claims through ApplicationRoleManager inside one TransactionScope. Any failed Identity
 * result returns InternalServerError with the errors, and leaving the scope without Complete rolls
 * the ambient transaction back. On success the new role's Id comes back with a success message.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Managers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.Identity;
using System.Net;
using System.Security.Claims;
using System.Transactions;

namespace JalreTro.Application.Features.v1_0.Identity.Roles.Commands.CreateRole
{
    /// <summary>
    /// Adds a role to the signed-in user's company. Each selected permission name becomes a
    /// "permissions" claim of the role, the claim the authorization policies read.
    /// </summary>
    public class CreateRoleCommand : IRequest<Envelope<CreateRoleResponse>>
    {
        public string Name { get; set; }
        public bool IsDefault { get; set; }
        /// <summary>
        /// Defaults to an empty list, so a role can be created with no permission claims.
        /// </summary>
        public IReadOnlyList<string> SelectedPermissions { get; set; } = new List<string>();

        public class CreateRoleCommandHandler : IRequestHandler<CreateRoleCommand, Envelope<CreateRoleResponse>>
        {
            private readonly ApplicationRoleManager _roleManager;
            private readonly IApplicationDbContext _dbContext;
            private readonly IHttpContextAccessor _httpContextAccessor;

            public CreateRoleCommandHandler(ApplicationRoleManager roleManager, IApplicationDbContext dbContext, IHttpContextAccessor httpContextAccessor)
            {
                _roleManager = roleManager;
                _dbContext = dbContext;
                _httpContextAccessor = httpContextAccessor;
            }

            public async Task<Envelope<CreateRoleResponse>> Handle(CreateRoleCommand request, CancellationToken cancellationToken)
            {
                // The name is checked before the transaction starts, so a taken name is refused
                // without any write.
                if (await _roleManager.RoleExistsAsync(request.Name))
                    return Envelope<CreateRoleResponse>.Result.BadRequest(Resource.ValidationError_RoleNameAlreadyTaken);

                // Query filters are ignored so that the caller's row is found whatever filters
                // apply; if no row matches, TenantId gets its type's default value.
                var tenantId = await _dbContext.Users.IgnoreQueryFilters()
                                                     .Where(u => u.Id == _httpContextAccessor.GetUserId())
                                                     .Select(u => u.TenantId)
                                                     .FirstOrDefaultAsync(cancellationToken);

                var role = new ApplicationRole
                {
                    Name = request.Name,
                    IsDefault = request.IsDefault,
                    TenantId = tenantId
                };

                // Async flow lets the awaited manager calls join the ambient transaction across
                // awaits.
                using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    var identityResult = await _roleManager.CreateAsync(role);
                    if (!identityResult.Succeeded)
                        return Envelope<CreateRoleResponse>.Result.AddErrors(identityResult.Errors.ToApplicationResult(), HttpStatusCode.InternalServerError);

                    // Distinct stops the same claim from being added twice; ["A", "A", "B"] adds
                    // two claims.
                    foreach (var permission in request.SelectedPermissions.Distinct())
                    {
                        identityResult = await _roleManager.AddClaimAsync(role, new Claim("permissions", permission));
                        // This early return skips Complete, so the role created above is rolled
                        // back with the ambient transaction.
                        if (!identityResult.Succeeded)
                            return Envelope<CreateRoleResponse>.Result.AddErrors(identityResult.Errors.ToApplicationResult(), HttpStatusCode.InternalServerError);
                    }

                    scope.Complete();
                }

                // role.Id is read after CreateAsync has stored the role.
                return Envelope<CreateRoleResponse>.Result.Ok(new CreateRoleResponse
                {
                    Id = role.Id,
                    SuccessMessage = Resource.Role_RoleCreatedSuccessfully
                });
            }
        }
    }

    public class CreateRoleResponse
    {
        public string Id { get; set; }
        public string SuccessMessage { get; set; }
    }

    public class CreateRoleCommandValidator : AbstractValidator<CreateRoleCommand>
    {
        public CreateRoleCommandValidator()
        {
            // NotEmpty rejects null, empty and whitespace-only names; no length or character rule
            // is set here.
            RuleFor(v => v.Name)
                .NotEmpty().WithMessage(Resource.ValidationError_RoleNameIsRequired);
        }
    }
}
