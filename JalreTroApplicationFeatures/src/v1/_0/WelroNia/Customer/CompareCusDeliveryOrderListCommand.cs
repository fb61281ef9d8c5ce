/*
 * MediatR request carrying a connection ID and a date range, answered with an Envelope holding a
 * CompareCusDeliveryOrderListResponse.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using System;

namespace JalreTro.Application.Features.v1._0.WelroNia.Customer
{
    public class CompareCusDeliveryOrderListCommand : IRequest<Envelope<CompareCusDeliveryOrderListResponse>>
    {
        public string ConnectionID { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }
    }
}
