/*
 * Carries the localized outcome message of a layout save or reset.
 */
namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.User.Commands.UpdateUserFormSetting
{
    public class UpdateUserFormSettingResponse
    {
        public string result { get; set; }
    }
}
