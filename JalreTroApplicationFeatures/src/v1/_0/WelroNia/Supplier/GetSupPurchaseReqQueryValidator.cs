/*
 * Validates GetSupPurchaseReqQuery by requiring a non-empty ConnectionID, with a
 * resource-formatted "is required" message.
 */
using FluentValidation;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
    public class GetSupPurchaseReqQueryValidator : AbstractValidator<GetSupPurchaseReqQuery>
    {
        public GetSupPurchaseReqQueryValidator()
        {
            // The ConnectionID label is formatted with " ID" before being placed into
            // Item_IsRequired.
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID," ID")));
        }
    }
}
