/*
 * Defines the input for changing a barcode scan rule that belongs to a connection.
 */
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Helpers;
using JalreTro.Domain.Entities.WelroNia;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup
{
    #region Command
    public class ModifySysBarcodeScanRuleCommand : IRequest<Envelope<CommonResponse>>
    {
        public string ConnectionID { get; set; }
        public string BarcodeScanRuleID { get; set; }
        public string Keyword { get; set; }
        /// <summary>
        /// These are two independent flags, and nothing in this type ties them to Keyword or to
        /// each other.
        /// </summary>
        public bool IsSkipStart { get; set; }
        public bool IsSkipEnd { get; set; }
        public bool IsActive { get; set; }
        public string ConcurrenryStamp { get; set; }
        /// <summary>
        /// Defaults to false when the caller leaves it out of the request.
        /// </summary>
        public bool IsEdit { get; set; } = false;
    }
    #endregion
}
