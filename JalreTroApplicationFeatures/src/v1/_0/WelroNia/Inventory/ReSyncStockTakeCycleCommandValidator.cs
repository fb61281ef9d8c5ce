using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using FluentValidation;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    /// <summary>
    /// Validator for the ReSyncStockTakeCycleCommand to ensure the connection ID and stock take cycle ID are provided.
    /// </summary>
    public class ReSyncStockTakeCycleCommandValidator : AbstractValidator<ReSyncStockTakeCycleCommand>
    {
        public ReSyncStockTakeCycleCommandValidator()
        {
            // NotEmpty rejects null, empty and whitespace-only values. The handler calls ToLower
            // on ConnectionID, so a null value would fail there.
            RuleFor(v => v.ConnectionID)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

            // The cycle ID is matched exactly in the lookup and passed to the procedure as given.
            RuleFor(v => v.StockTakeCycleID)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_StockTakeCycle, " ID")));
        }
    }
}
