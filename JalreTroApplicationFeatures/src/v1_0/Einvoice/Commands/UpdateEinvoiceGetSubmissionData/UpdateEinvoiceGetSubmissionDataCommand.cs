/*
 * MediatR request that carries the configuration ID, buyer and document details, and the request
 * and get-submission response objects. Sending it yields an
 * UpdateEinvoiceGetSubmissionDataResponse wrapped in an Envelope.
 */
using MediatR;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using System;

namespace JalreTro.Application.Features.v1_0.Einvoice.Commands.UpdateEinvoiceGetSubmissionData
{
    public class UpdateEinvoiceGetSubmissionDataCommand : IRequest<Envelope<UpdateEinvoiceGetSubmissionDataResponse>>
    {
        public Guid AcGalsaroConfigurationID { get; set; }
        public string BuyerDetails { get; set; }
        public string DocumentNumber { get; set; }
        public string DocumentType { get; set; }
        public RequestObject RequestObj { get; set; }
        public GetSubmissionResponseObject ResponseObj { get; set; }
    }
}
