/*
 * MediatR request that asks for e-invoice data for several document numbers under one
 * configuration ID, answered with an Envelope wrapping the batch response.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using System;
using System.Collections.Generic;

namespace JalreTro.Application.Features.v1_0.Einvoice.Queries.GetBatchEinvoiceData
{
    public class GetBatchEinvoiceDataQuery : IRequest<Envelope<GetBatchEinvoiceDataResponse>>
    {
        public Guid AcGalsaroConfigurationID { get; set; }

        public List<string> DocumentNumbers { get; set; }
    }
}
