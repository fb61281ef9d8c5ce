/*
 * Applies the same non-empty user ID rule to the linked-user list query, with the same
 * user-ID-required message.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.Identity.LinkedGalsaroUsers.Queries.GetLinkedGalsaroUserList;

public class GetLinkedGalsaroUserListQueryValidator : AbstractValidator<GetLinkedGalsaroUserListQuery>
{
    public GetLinkedGalsaroUserListQueryValidator()
    {
        RuleFor(v => v.Id)
            .Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(Resource.ValidationError_UserIdIsRequired);
    }
}
