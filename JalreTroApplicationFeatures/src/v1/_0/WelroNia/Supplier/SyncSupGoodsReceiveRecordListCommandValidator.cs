/*
 * Rejects a command whose ConnectionID is empty, stopping at that first failure and returning a
 * required-item message built from resource strings.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
    public class SyncSupGoodsReceiveRecordListCommandValidator : AbstractValidator<SyncSupGoodsReceiveRecordListCommand>
    {
        public SyncSupGoodsReceiveRecordListCommandValidator()
        {
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));
        }
    }
}
