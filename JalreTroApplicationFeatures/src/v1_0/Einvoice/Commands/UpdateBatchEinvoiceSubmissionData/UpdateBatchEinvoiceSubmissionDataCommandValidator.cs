/*
 * Rejects a batch command whose configuration ID is empty or whose transaction list is null or
 * empty; each rule stops at its first failure.
 */
using FluentValidation;
using JalreTro.AppResources;
using JalreTro.Domain.Entities;

namespace JalreTro.Application.Features.v1_0.Einvoice.Commands.UpdateBatchEinvoiceSubmissionData;

public class UpdateBatchEinvoiceSubmissionDataCommandValidator : AbstractValidator<UpdateBatchEinvoiceSubmissionDataCommand>
{
    public UpdateBatchEinvoiceSubmissionDataCommandValidator()
    {
        RuleFor(v => v.AcGalsaroConfigurationID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(Resource.ValidationError_GalsaroConfigurationIDRequired);

        RuleFor(v => v.EInvoiceTransactions)
            .Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(Resource.ValidationError_EInvoiceTransactionsRequired);
    }
}
