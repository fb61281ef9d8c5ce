/*
 * Request for a paged, sorted and filtered customer list. Its CustomerFilter carries the paging,
 * sort column and direction, filter conditions, and the price and balance bounds that the handler
 * reads.
 */
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetCustomers
{
    public class GetCustomersQuery : IRequest<Envelope<GetCustomersResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }      

        /// <summary>
        /// This must be non-null, and so must its PageSort, because the handler dereferences both
        /// without checking.
        /// </summary>
        [JsonPropertyName("customerFilter")]
        public CustomerFilter CustomerFilter { get; set; }
    }
   
}
