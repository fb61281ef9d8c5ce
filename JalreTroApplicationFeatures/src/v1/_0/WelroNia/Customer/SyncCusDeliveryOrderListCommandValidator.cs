/*
 * Rejects a sync command whose ConnectionID is empty. The error text puts a resource label with "
 * ID" appended into the required-item message format.
 */
using FluentValidation;
using JalreTro.AppResources;


namespace JalreTro.Application.Features.v1._0.WelroNia.Customer;

public class SyncCusDeliveryOrderListCommandValidator : AbstractValidator<SyncCusDeliveryOrderListCommand>
{
    public SyncCusDeliveryOrderListCommandValidator()
    {
        RuleFor(v => v.ConnectionID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));
    }
}
