/*
 * Checks an UpdateEinvoiceGetSubmissionDataCommand by requiring its configuration ID, buyer
 * details, document number, request object and response object to be non-empty, and hands the
 * request object to RequestObjectValidator to check its inner fields. A small response type
 * holding a single message string sits beside it.
 */
using MediatR;
using System.Net.Http;
using JalreTro.Application.Features.v1_0.Einvoice.Queries;
using FluentValidation;
using JalreTro.Application.Common.Models;
using Microsoft.AspNetCore.Identity;
using System.Security.Claims;
using JalreTro.Application.Common.Helpers;
using Microsoft.Extensions.Configuration;
using System.Text.Json;
using System.Net.Http.Headers;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.Einvoice.Commands.UpdateEinvoiceGetSubmissionData
{
	public class UpdateEinvoiceGetSubmissionDataCommandValidator : AbstractValidator<UpdateEinvoiceGetSubmissionDataCommand>
    {
        public UpdateEinvoiceGetSubmissionDataCommandValidator()
        {

            // NotEmpty treats Guid.Empty as missing, so an ID that was never set fails here.
            RuleFor(v => v.AcGalsaroConfigurationID).Cascade(CascadeMode.Stop).NotEmpty()
                .WithMessage(Resource.ValidationError_GalsaroConfigurationIDRequired);

            RuleFor(v => v.BuyerDetails).Cascade(CascadeMode.Stop).NotEmpty()
                .WithMessage(Resource.ValidationError_BuyerDetailsRequired);
            
			RuleFor(v => v.DocumentNumber).Cascade(CascadeMode.Stop).NotEmpty()
                .WithMessage(Resource.ValidationError_DocumentNumberRequired);

            // CascadeMode.Stop means RequestObjectValidator runs only after RequestObj passes
            // NotEmpty, so it never receives a null or empty object.
            RuleFor(v => v.RequestObj).Cascade(CascadeMode.Stop).NotEmpty()
                .WithMessage(Resource.ValidationError_RequestObjectRequired).SetValidator(new RequestObjectValidator());

			RuleFor(v => v.ResponseObj).Cascade(CascadeMode.Stop).NotEmpty()
                .WithMessage(Resource.ValidationError_ResponseObjectRequired);
        }
    }
	
    public class UpdateEinvoiceGetSubmissionDataResponse
    {
        public string message { get; set; }
    }
}
