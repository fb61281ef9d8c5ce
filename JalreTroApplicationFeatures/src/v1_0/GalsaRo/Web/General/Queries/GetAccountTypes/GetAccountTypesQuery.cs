using MediatR;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetAccountTypes
{
    /// <summary>
    /// Query for Getting Account
    /// </summary>
    public class GetAccountTypesQuery : IRequest<Envelope<GetAccountTypesResponse>>
    {
        /// <summary>
        /// ERP Tenant ID
        /// </summary>
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        /// <summary>
        /// GalsaRo Configurations ID
        /// </summary>
        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }

        /// <summary>
        /// Customer Code or Supplier Code as per Account Type
        /// </summary>
        [JsonPropertyName("accountFilter")]
        public GalsaRoAccountFilter AccountFilter { get; set; }
    }
}
