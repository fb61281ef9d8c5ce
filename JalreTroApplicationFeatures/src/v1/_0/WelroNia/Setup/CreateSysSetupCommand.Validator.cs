using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Helpers;
using JalreTro.Domain.Entities.WelroNia;
using System;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup
{
#if DUPLICATE_CLASS
    #region Command
    /// <summary>
    /// Input for a company's default stock-take and supplier purchase-request settings. The
    /// validator below requires all six strings to be non-empty.
    /// </summary>
    public class CreateSysSetupCommand : IRequest<Envelope<CommonResponse>>
    {
        public string GalsaRoConfigurationID { get; set; }
        public string CompanyID { get; set; }
        public string StockTakeUDGroup { get; set; }
        public string StockTakeUDGClosingTime { get; set; }
        public string SupPOReqUDGroup { get; set; }
        public string SupPOReqUDGClosingTime { get; set; }
    }


    #endregion
#endif

    #region Validator
    public class CreateSysSetupCommandValidator : AbstractValidator<CreateSysSetupCommand>
    {
        public CreateSysSetupCommandValidator()
        {
            // The " ID" argument only appears in the message if the label resource contains a {0}
            // placeholder. Otherwise string.Format ignores it.
            RuleFor(v => v.GalsaRoConfigurationID).Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.Company_GalsaroConfigurationID, " ID")));

            RuleFor(v => v.CompanyID).Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.Company_CompanyID)));

            // With CascadeMode.Stop, Must runs only after NotEmpty passes, so m is never null in
            // the Equals calls. Only UDG1, UDG2 or UDG3 are accepted, case-insensitive under the
            // current culture.
            RuleFor(v => v.StockTakeUDGroup).Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_DefaultStockTakeUDG)))
                .Must(m => m.Equals("UDG1", StringComparison.CurrentCultureIgnoreCase) || m.Equals("UDG2", StringComparison.CurrentCultureIgnoreCase) || m.Equals("UDG3", StringComparison.CurrentCultureIgnoreCase))

                .WithMessage(m => string.Format(AppResources.Resource.Item_IsInvalid, AppResources.Resource.WelroNia_DefaultStockTakeUDG));

            // Same accepted set and cascade rule as the stock-take group.
            RuleFor(v => v.SupPOReqUDGroup).Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_DefaultSupPOReqUDG)))
                .Must(m => m.Equals("UDG1", StringComparison.CurrentCultureIgnoreCase) || m.Equals("UDG2", StringComparison.CurrentCultureIgnoreCase) || m.Equals("UDG3", StringComparison.CurrentCultureIgnoreCase))

                .WithMessage(m => string.Format(AppResources.Resource.Item_IsInvalid, AppResources.Resource.WelroNia_DefaultSupPOReqUDG));

            // The closing times are checked only for presence. Their format is not validated here.
            RuleFor(v => v.StockTakeUDGClosingTime).Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_DefaultStockTakeUDGClosingTime)));

            RuleFor(v => v.SupPOReqUDGClosingTime).Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_DefaultSupPOReqUDGClosingTime)));
        }
    }
    #endregion

}
