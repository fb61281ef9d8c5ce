/*
 * Checks a CompareStockTakeListCommand before it is handled, requiring ConnectionID, StartDate and
 * EndDate to be non-empty. Each rule builds its error text only when the rule fails, putting a
 * field name from resources into Item_IsRequired. NotEmpty also fails on null, on whitespace-only
 * strings and on a type's default value.
 */
namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.WelroNia;
using System.Net.Http;
using System.Security.Claims;

public class CompareStockTakeListCommandValidator : AbstractValidator<CompareStockTakeListCommand>
{
    public CompareStockTakeListCommandValidator()
    {
        // The field name comes from Company_GalsaroConfigurationID formatted with " ID", and is
        // then placed into the Item_IsRequired message.
        RuleFor(v => v.ConnectionID)
            .NotEmpty().WithMessage(m => string.Format(JalreTro.AppResources.Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

        // The inner string.Format gets no arguments, so the General_StartDate text is used as the
        // field name as it stands; EndDate below follows the same pattern with General_EndDate.
        RuleFor(v => v.StartDate)
            .NotEmpty().WithMessage(m => string.Format(JalreTro.AppResources.Resource.Item_IsRequired, string.Format(Resource.General_StartDate)));

        RuleFor(v => v.EndDate)
            .NotEmpty().WithMessage(m => string.Format(JalreTro.AppResources.Resource.Item_IsRequired, string.Format(Resource.General_EndDate)));
    }
}
