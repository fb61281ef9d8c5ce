namespace JalreTro.Application.Common.Helpers
{
    /// <summary>
    /// One ERP company with its locations.
    /// </summary>
    public class CompanyLocation
    {
        public string AcCompanyID { get; set; }
        public string AcCompanyName { get; set; }
        public bool IsFirst { get; set; }
        public List<Location> Locations { get; set; }
    }
}
