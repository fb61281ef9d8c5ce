/*
 * Requires the user ID of a link-list update to be non-empty, rejecting null, empty or whitespace
 * strings with the user-ID-required message.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.Identity.LinkedGalsaroUsers.Commands.UpdateLinkedGalsaroUserList;

public class UpdateLinkedGalsaroUserListCommandValidator : AbstractValidator<UpdateLinkedGalsaroUserListCommand>
{
    public UpdateLinkedGalsaroUserListCommandValidator()
    {
        RuleFor(v => v.Id)
            .Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(Resource.ValidationError_UserIdIsRequired);
    }
}
