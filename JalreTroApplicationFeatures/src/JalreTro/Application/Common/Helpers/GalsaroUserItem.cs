/*
 * Pairs an ERP user ID with its name, as listed in GalsaroConfigForGet.
 */
namespace JalreTro.Application.Common.Helpers
{
    public class GalsaroUserItem
    {
        public string AcUserID { get; set; }
        public string AcUserName { get; set; }
    }
}
