/*
 * Rejects a GetSysSetupQuery whose ConnectionID is null, empty or whitespace, with a required-item
 * message built from the connection label and " ID".
 */
using FluentValidation;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup
{
    public class GetSysSetupQueryValidator : AbstractValidator<GetSysSetupQuery>
    {
        public GetSysSetupQueryValidator()
        {
            RuleFor(v => v.ConnectionID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_DBConnection, " ID")));
        }
    }
}
