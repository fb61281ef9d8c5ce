/*
 * Pairs an ERP company ID with its name, as listed in GalsaroConfigForGet.
 */
namespace JalreTro.Application.Common.Helpers
{
    public class GalsaroCompanyItem
    {
        public string AcCompanyID { get; set; }
        public string AcCompanyName { get; set; }
    }
}
