/*
 * Validates GetGalsaRoSupPORequestorListQuery by requiring ConnectionID, with a localized
 * required-field message.
 */
using FluentValidation;
using MediatR;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using Dapper;

using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Services;

using Microsoft.Extensions.Configuration;
using JalreTro.AppResources;
using Microsoft.Data.SqlClient;
using System.Transactions;
using Newtonsoft.Json;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    public class GetGalsaRoSupPORequestorListQueryValidator : AbstractValidator<GetGalsaRoSupPORequestorListQuery>
    {
        public GetGalsaRoSupPORequestorListQueryValidator()
        {
            // NotEmpty rejects null, empty and whitespace-only strings; the message nests the
            // connection-ID label, formatted with the suffix " ID", inside the Item_IsRequired
            // template, and is built only when the rule fails.
            RuleFor(v => v.ConnectionID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
        }
    }
}
