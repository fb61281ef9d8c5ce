/*
 * Validates GetSupGoodsReceiveRecordQuery with FluentValidation by rejecting a null, empty or
 * whitespace ConnectionID.
 */
using FluentValidation;
using JalreTro.Application.Features.v1_0.WelroNia.Supplier;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;

public class GetSupGoodsReceiveRecordQueryValidator : AbstractValidator<GetSupGoodsReceiveRecordQuery>
{
    public GetSupGoodsReceiveRecordQueryValidator()
    {
        // The message is built only on failure, by placing the WelroNia_ConnectionID resource,
        // formatted with " ID", into the Item_IsRequired resource.
        RuleFor(v => v.ConnectionID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired,
                                                       string.Format(AppResources.Resource.WelroNia_ConnectionID, " ID")));
    }
}
