/*
 * Requires a non-empty Desc on a create-user-group command, and Cascade Stop ends checks on Desc
 * at its first failure. Only Desc is checked here; this class does not validate the id.
 */
using FluentValidation;
using JalreTro.Application.Common.Contracts.Infrastructure;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.Identity;

namespace JalreTro.Application.Features.v1_0.Identity.UserGroups.Commands.CreateUserGroup;

public class CreateUserGroupCommandValidator : AbstractValidator<CreateUserGroupCommand>
{
    public CreateUserGroupCommandValidator()
    {
        RuleFor(v => v.Desc).Cascade(CascadeMode.Stop)
             .NotEmpty().WithMessage(Resource.ValidationError_RoleNameIsRequired);
    }
}
