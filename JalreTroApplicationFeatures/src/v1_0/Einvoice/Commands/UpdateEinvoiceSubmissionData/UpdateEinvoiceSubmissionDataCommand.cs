/*
 * Defines a MediatR request that carries the data for updating an e-invoice submission, and whose
 * handler answers with an Envelope of UpdateEinvoiceSubmissionDataResponse. It bundles the
 * configuration ID, the document's number, type and e-invoice version, the request that was sent
 * and the response that came back, and the time of submission.
 */
using MediatR;
using Microsoft.Extensions.Caching.Memory;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using JalreTro.Domain.Entities;
using System;

namespace JalreTro.Application.Features.v1_0.Einvoice.Commands.UpdateEinvoiceSubmissionData;

public class UpdateEinvoiceSubmissionDataCommand : IRequest<Envelope<UpdateEinvoiceSubmissionDataResponse>>
{
    /// <summary>
    /// An unset Guid stays Guid.Empty; nothing in this class checks it.
    /// </summary>
    public Guid AcGalsaroConfigurationID { get; set; }
    public string DocumentNumber { get; set; }
    public string DocumentType { get; set; }
    public string EInvoiceVersion { get; set; }
    public RequestObject RequestObj { get; set; }
    public SubmitDocumentResponseObject ResponseObj { get; set; }
    public DateTime SubmitDateTime { get; set; }
  
}
