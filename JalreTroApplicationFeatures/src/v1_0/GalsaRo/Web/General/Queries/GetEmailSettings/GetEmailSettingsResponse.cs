/*
 * Result shape for the email-settings query: a list of ItemInfo entries.
 */
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetEmailSettings
{
    public class GetEmailSettingsResponse
    {
        public List<ItemInfo> emailSettings { get; set; }
    }
}
