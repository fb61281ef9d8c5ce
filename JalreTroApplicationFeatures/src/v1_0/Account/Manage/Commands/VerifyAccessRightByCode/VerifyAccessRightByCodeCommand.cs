/*
 * Checks whether the user found by a verification code holds a named access right. The handler
 * finds the user by VerificationCode, asks the permission service for that user's access rights,
 * and returns the answer in CommonResponse.IsSuccess. Only missing inputs produce a bad request.
 * An unknown code or a right the user lacks still comes back as an Ok envelope with IsSuccess
 * false and a message. FluentValidation validators for this command and for
 * ShowVerificationCodeCommand are declared with it.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Identity.Permissions.Queries.GetPermissions;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.Identity;

namespace JalreTro.Application.Features.v1_0.Account.Manage.Commands.VerifyAccessRightByCode
{
    public class VerifyAccessRightByCodeCommand : IRequest<Envelope<CommonResponse>>
    {
        public string VerificationCode { get; set; }
        public string AccessRightCode { get; set; }

        public class VerifyAccessRightByCodeCommandHandler : IRequestHandler<VerifyAccessRightByCodeCommand, Envelope<CommonResponse>>
        {
            private readonly IApplicationDbContext _dbContext;
            private readonly IPermissionService _permissionService;

            public VerifyAccessRightByCodeCommandHandler(IApplicationDbContext dbContext, IPermissionService permissionService,
                IHttpContextAccessor httpContextAccessor)
            {
                _dbContext = dbContext;
                _permissionService = permissionService;


            }

            public async Task<Envelope<CommonResponse>> Handle(VerifyAccessRightByCodeCommand request, CancellationToken cancellationToken)
            {
                // The response is created before any check, so every Ok path returns the submitted
                // code in Id.
                CommonResponse response = new()
                {
                    Id = request.VerificationCode,
                    IsSuccess = false,
                    Message = "",
                };


                // These checks repeat the validator's NotEmpty rules inside the handler, using the
                // same messages, and return false as the extra argument to BadRequest.
                if (request.VerificationCode.IsNullOrEmpty())
                {
                    return Envelope<CommonResponse>.Result.BadRequest($"{string.Format(Resource.Item_IsRequired, Resource.General_VerificationCode)}", false);
                }
                if (request.AccessRightCode.IsNullOrEmpty())
                {
                    return Envelope<CommonResponse>.Result.BadRequest($"{string.Format(Resource.Item_IsRequired, Resource.General_AccessRight)}", false);
                }

                // FirstOrDefaultAsync takes the first matching row. With no ordering, which user
                // is chosen is not defined if several users share a code.
                var user = await _dbContext.Users.Where(x=> x.VerificationCode == request.VerificationCode).FirstOrDefaultAsync();           
                if (user == null)
                {
                    response.IsSuccess = false;
                    response.Message = string.Format(Resource.Item_NotFound, Resource.General_UserAccount);
                    return Envelope<CommonResponse>.Result.Ok(response);
                }

                var userNonExcludedPermissions = new List<PermissionItem>();
                var apiPermissions = await _permissionService.GetUserPermissionsExceptExcluded(user);
                userNonExcludedPermissions = await _permissionService.GetUserAccessRights(user);

                // Matching is an exact, case-sensitive comparison on Name over the in-memory list.
                // For example, "Users.Edit" does not match "users.edit".
                if (userNonExcludedPermissions.Where(x => x.Name == request.AccessRightCode).Any())
                {
                    response.IsSuccess = true;
                    response.Message = string.Format(Resource.AccessRights_GrantAcess);
                    return Envelope<CommonResponse>.Result.Ok(response);
                }
                else
                {
                    response.IsSuccess = false;
                    response.Message = string.Format(Resource.ValidationError_NotAuthorized, "");
                    return Envelope<CommonResponse>.Result.Ok(response);
                }
            }
        }
    }
}

namespace JalreTro.Application.Features.v1_0.Account.Manage.Commands.SetPassword
{
    using JalreTro.Application.Features.v1_0.Account.Manage.Commands.VerifyAccessRightByCode;

    /// <summary>
    /// Only checks that Email and Password are non-empty, and does not check the format of the
    /// address.
    /// </summary>
    public class ShowVerificationCodeCommandValidator : AbstractValidator<ShowVerificationCodeCommand>
    {
        public ShowVerificationCodeCommandValidator()
        {
            RuleFor(v => v.Email)
                .NotEmpty().WithMessage(Resource.ValidationError_EmailInvalid);

            RuleFor(v => v.Password)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, Resource.General_Password));
        }
    }

    /// <summary>
    /// Mirrors the handler's early checks so that empty values can be rejected with the same
    /// messages before the handler runs.
    /// </summary>
    public class VerifyAccessRightByCodeCommandValidator : AbstractValidator<VerifyAccessRightByCodeCommand>
    {
        public VerifyAccessRightByCodeCommandValidator()
        {
            RuleFor(v => v.VerificationCode)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, Resource.General_VerificationCode));
            RuleFor(v => v.AccessRightCode)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, Resource.General_AccessRight));
        }
    }
}
