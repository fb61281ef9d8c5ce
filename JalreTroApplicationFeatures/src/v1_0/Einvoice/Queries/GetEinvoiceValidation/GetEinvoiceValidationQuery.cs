/*
 * Carries the input for an e-invoice validation request through MediatR: a configuration ID and an
 * optional document number, answered by an Envelope wrapping GetEinvoiceValidationResponse.
 */
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using System.Transactions;

namespace JalreTro.Application.Features.v1_0.Einvoice.Queries.GetEinvoiceValidation;

public class GetEinvoiceValidationQuery : IRequest<Envelope<GetEinvoiceValidationResponse>>
{
    public Guid AcGalsaroConfigurationID { get; set; }
    public string? DocumentNumber { get; set; }
}
