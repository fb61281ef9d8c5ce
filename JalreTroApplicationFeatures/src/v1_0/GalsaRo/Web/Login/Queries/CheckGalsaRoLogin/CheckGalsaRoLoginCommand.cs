/*
 * Login request carrying the tenant ID, the user's email, the ERP user ID and password, and the
 * databaseId that selects a configuration. Only the tenant ID has an explicit JSON name.
 */
using JalreTro.Application.Common.Models;
using MediatR;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Login.Queries.CheckGalsaRoLogin
{
    public class CheckGalsaRoLoginCommand : IRequest<Envelope<CheckGalsaRoLoginResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        public string Email { get; set; }
        public string userID { get; set; }
        public string password { get; set; }
        public string databaseId { get; set; }
    }
}
