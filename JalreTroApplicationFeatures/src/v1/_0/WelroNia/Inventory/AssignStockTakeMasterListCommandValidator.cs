/*
 * Validates an AssignStockTakeMasterListCommand. ConnectionID must be non-empty, and
 * DocumentMIDList must be non-null and hold at least one entry. Each rule stops at its first
 * failure and builds its message from localized resource strings.
 */
using FluentValidation;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using Dapper;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using Newtonsoft.Json;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

public class AssignStockTakeMasterListCommandValidator : AbstractValidator<AssignStockTakeMasterListCommand>
{
    public AssignStockTakeMasterListCommandValidator()
    {
        RuleFor(v => v.ConnectionID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(
                AppResources.Resource.Item_IsRequired,
                string.Format(AppResources.Resource.Company_GalsaroConfigurationID, " ID")));

        // A null list fails this check without throwing, because the null test short-circuits
        // before Count is read.
        RuleFor(v => v.DocumentMIDList)
            .Cascade(CascadeMode.Stop)
            .Must(v => v != null && v.Count > 0).WithMessage(m => string.Format(
                AppResources.Resource.Item_IsRequired,
                string.Format(AppResources.Resource.WelroNia_StockTake)));
    }
}
