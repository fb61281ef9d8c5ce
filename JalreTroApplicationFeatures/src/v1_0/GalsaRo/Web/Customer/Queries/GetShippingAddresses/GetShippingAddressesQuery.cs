/*
 * Request for the shipping addresses of one customer. The two configuration IDs pick the tenant
 * database, and CustomerID filters the address rows in it.
 */
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetShippingAddresses
{
    public class GetShippingAddressesQuery : IRequest<Envelope<GetShippingAddressesResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }

        [JsonPropertyName("customerID")]
        public string CustomerID { get; set; }
    }

}
