/*
 * Uses FluentValidation to reject a GetCusDeliveryOrderQuery whose ConnectionID is empty.
 */
using Dapper;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Domain.Common;
using JalreTro.Domain.Entities;
using JalreTro.Domain.Entities.WelroNia;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using JalreTro.Application.Common.Helpers;
using FluentValidation;
using Microsoft.EntityFrameworkCore;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Customer;

public class GetCusDeliveryOrderQueryValidator : AbstractValidator<GetCusDeliveryOrderQuery>
{
    public GetCusDeliveryOrderQueryValidator()
    {

        // NotEmpty also fails on null. The message nests two resource strings:
        // Resource.WelroNia_ConnectionID formatted with " ID" becomes the argument of
        // Resource.Item_IsRequired.
        RuleFor(v => v.ConnectionID)
            .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, $" ID")));

    }
}
