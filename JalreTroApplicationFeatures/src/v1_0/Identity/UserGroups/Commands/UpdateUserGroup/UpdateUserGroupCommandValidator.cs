/*
 * Requires both Id and Desc to be non-empty on an update-user-group command; each rule stops at
 * its first failure and reports its own resource message.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.Identity.UserGroups.Commands.UpdateUserGroup;

public class UpdateUserGroupCommandValidator : AbstractValidator<UpdateUserGroupCommand>
{
    public UpdateUserGroupCommandValidator()
    {
        RuleFor(v => v.Id).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(Resource.ValidationError_InvalidRoleId);

        RuleFor(r => r.Desc).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(Resource.ValidationError_RoleNameIsRequired);
    }
}
