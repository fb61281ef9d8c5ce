/*
 * Validates a stock-take sync command: ConnectionID must be non-empty, and on failure the message
 * is built from resource strings, with " ID" appended to the configuration-ID label.
 */
using FluentValidation;
using AppResources = JalreTro.AppResources;

using JalreTro.Domain.Entities.WelroNia;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Features.v1._0.WelroNia.Inventory;

namespace JalreTro.Application.Features.v1_0.WelroNia.Inventory
{
    public class SyncStockTakeListCommandValidator : AbstractValidator<SyncStockTakeListCommand>
    {
        public SyncStockTakeListCommandValidator()
        {
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.Company_GalsaroConfigurationID, " ID")));
        }
    }
}
