/*
 * Response holding the single sandbox flag for the system environment.
 */
using JalreTro.Application.Common.Helpers;
namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetSystemEnvironmentSettings
{
    public class GetSystemEnvironmentSettingsResponse
    {
        public bool IsSandbox { get; set; }
    }
}
