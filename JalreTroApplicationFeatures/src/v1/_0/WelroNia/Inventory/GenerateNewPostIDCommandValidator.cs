/*
 * Rejects a GenerateNewPostIDCommand unless ConnectionID, LocationID, DocumentMID and DocumentType
 * are all non-empty, with each failure producing its own localized required-field message.
 */
using FluentValidation;
using MediatR;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using Infrastructure = JalreTro.Application.Common.Contracts.Infrastructure;
using System.Net.Http.Headers;
using JalreTro.Application.Features.v1._0.WelroNia.Shared;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class GenerateNewPostIDCommandValidator : AbstractValidator<GenerateNewPostIDCommand>
    {
        public GenerateNewPostIDCommandValidator()
        {
            // Each message nests one resource format inside another: the inner call fills the
            // label's placeholder with " ID", and the result fills the placeholder in
            // Item_IsRequired. The lambda builds the text only when the rule fails.
            RuleFor(v => v.ConnectionID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));
            RuleFor(v => v.LocationID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Location, " ID")));
            RuleFor(v => v.DocumentMID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Document, " ID")));
            RuleFor(v => v.DocumentType).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_DocType)));
        }
    }
}
