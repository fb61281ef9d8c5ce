/*
 * Defines a MediatR request that carries one configuration ID and a list of MasterData e-invoice
 * transactions; its handler answers with an Envelope wrapping an
 * UpdateBatchEinvoiceSubmissionDataResponse.
 */
using MediatR;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Einvoice.Queries;
using JalreTro.AppResources;
using JalreTro.Domain.Entities;
using FluentValidation;
using Microsoft.AspNetCore.Identity;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using System;
using System.Net.Http;
using System.Linq.Expressions;
using System.Security.Claims;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Text.Json;
using System.Security.Cryptography;
using Microsoft.Extensions.Primitives;
using System.Net.Http.Headers;
using System.ComponentModel.DataAnnotations;

namespace JalreTro.Application.Features.v1_0.Einvoice.Commands.UpdateBatchEinvoiceSubmissionData
{
    public class UpdateBatchEinvoiceSubmissionDataCommand : IRequest<Envelope<UpdateBatchEinvoiceSubmissionDataResponse>>
    {
        public Guid AcGalsaroConfigurationID { get; set; }
        /// <summary>
        /// Holds several transactions so that one request covers a whole batch; nothing in this
        /// class sets it, so it stays null unless the caller assigns it.
        /// </summary>
        public List<MasterData> EInvoiceTransactions { get; set; }
    }
}
