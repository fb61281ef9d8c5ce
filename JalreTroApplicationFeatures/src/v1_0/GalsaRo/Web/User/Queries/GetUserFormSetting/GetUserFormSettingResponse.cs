/*
 * Holds the saved layout text, or null when the user has none stored.
 */
namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.User.Queries.GetUserFormSetting
{
    public class GetUserFormSettingResponse
    {
        public string formSetting { get; set; }
    }
}
