/*
 * A MediatR request for a user's saved layout for one object and page type, answered with an
 * Envelope wrapping GetUserFormSettingResponse. UserID, ObjectID and PageType form the same key
 * that UpdateUserFormSettingQueryHandler writes under, and the two tenant fields select the tenant
 * database.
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
using JalreTro.Application.Common.Helpers;
using Microsoft.IdentityModel.Tokens;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.User.Queries.GetUserFormSetting
{
    public class GetUserFormSettingQuery : IRequest<Envelope<GetUserFormSettingResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }

        [JsonPropertyName("userID")]
        public string UserID { get; set; }

        [JsonPropertyName("pageType")]
        public string PageType { get; set; }

        [JsonPropertyName("objectID")]
        public string ObjectID { get; set; }
    }
}
