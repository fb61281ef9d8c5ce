/*
 * MediatR request pairing a connection identifier with a date range, answered by an envelope
 * around a stock transfer comparison response.
 */
using System;
using MediatR;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class CompareStockTransferListCommand : IRequest<Envelope<CompareStockTransferListResponse>>
    {
        public string ConnectionID { get; set; }

        /// <summary>
        /// Both dates stay at DateTime.MinValue if unset.
        /// </summary>
        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }
    }
}
