/*
 * MediatR query for email settings. Unlike the status and grid-column queries, it is scoped to a
 * company as well as to the tenant and configuration.
 */
using MediatR;
using System.Text.Json.Serialization;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetEmailSettings
{
    public class GetEmailSettingsQuery : IRequest<Envelope<GetEmailSettingsResponse>>
    {
        #region Request Parameters
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }
        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }
        /// <summary>
        /// CompanyID narrows the settings below the tenant-and-configuration level.
        /// </summary>
        [JsonPropertyName("companyID")]
        public string CompanyID { get; set; }
        #endregion
    }
}
