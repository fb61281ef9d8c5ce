/*
 * A MediatR request for the location filter that applies to one user within one company, answered
 * with an Envelope wrapping GetLocationAccessibleFilterResponse. ERPTenantID and
 * GalsaroConfigurationsID select the tenant database, while UserID and CompanyID are passed to the
 * stored procedure that builds the filter.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using Microsoft.EntityFrameworkCore;
using JalreTro.Domain.Entities;
using System.Text.Json.Serialization;
using Microsoft.Data.SqlClient;
using Dapper;
using Newtonsoft.Json;
using JalreTro.Application.Common.Services;
using Newtonsoft.Json.Linq;
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.User.Queries.GetLocationAccessibleFilter
{
    public class GetLocationAccessibleFilterQuery : IRequest<Envelope<GetLocationAccessibleFilterResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }

        [JsonPropertyName("userID")]
        public string UserID { get; set; }

        [JsonPropertyName("companyID")]
        public string CompanyID { get; set; }
    }
}
