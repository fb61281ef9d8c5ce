/*
 * Validates an SEPRecoveryCommand according to its Step value. Step 1 requires a TIN. Step 2
 * requires a non-empty GalsaroConfigs collection in which every entry has a connection string. Any
 * other Step value gets no rules from this validator.
 */
using FluentValidation;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.SEPSetup.Commands.SEPRecovery;

public class SEPRecoveryCommandValidator : AbstractValidator<SEPRecoveryCommand>
{
    #region Constructor(s)
    
    public SEPRecoveryCommandValidator()
    {
        RuleStep1();
        RuleStep2();
    }

    #endregion
    
    #region Private Method(s)
    
    private void RuleStep1()
    {
        When(v => v.Step == 1, () =>
        {
            RuleFor(v => v.TIN)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(Resource.ValidationError_TaxIdentificationNumberIsRequired);
        });
    }

    private void RuleStep2()
    {
        When(v => v.Step == 2, () =>
        {
            // NotNull must pass before Must is checked. Cascade Stop then keeps Count from being
            // read on a null collection.
            RuleFor(v => v.GalsaroConfigs)
                .Cascade(CascadeMode.Stop)
                .NotNull()
                .WithMessage(Resource.Company_ValidationError_GalsaroConfiguration)
                .Must(galsaroConfigs => galsaroConfigs.Count > 0)
                .WithMessage(Resource.Company_ValidationError_GalsaroConfiguration);
            
            // Each entry is checked on its own. The message formats in that entry's ID, so the
            // failing configuration can be identified.
            RuleForEach(v => v.GalsaroConfigs)
                .ChildRules(galsaroConfig =>
                {
                    galsaroConfig.RuleFor(config => config.GalsaroConStr)
                        .NotEmpty()
                        .WithMessage(v =>
                            string.Format(Resource.Company_ValidationError_GalsaroConfigurationConnectionString, v.ID));
                });
        });
    }

    #endregion
}
