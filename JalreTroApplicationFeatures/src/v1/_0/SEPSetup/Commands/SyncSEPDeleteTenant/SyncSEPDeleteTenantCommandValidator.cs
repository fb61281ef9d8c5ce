/*
 * Validates SyncSEPDeleteTenantCommand: ERPTenantID must not be empty, and a failure reports the
 * localized ERPTenantID-required resource message.
 */
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using FluentValidation;
using R = JalreTro.AppResources;
using Microsoft.EntityFrameworkCore;

namespace JalreTro.Application.Features.v1._0.SEPSetup.Commands.SyncSEPDeleteTenant;
public class SyncSEPDeleteTenantCommandValidator : AbstractValidator<SyncSEPDeleteTenantCommand>
{

    public SyncSEPDeleteTenantCommandValidator()
    {
        RuleFor(v => v.ERPTenantID).NotEmpty().WithMessage(R.Resource.ValidationError_ERPTenantIDIsRequired);
    }

}
