namespace JalreTro.Application.Common.Helpers
{
    /// <summary>
    /// The ERP companies of one connection with their locations, for the SEP location configuration.
    /// </summary>
    public class CompaniesLocation
    {
        public string galsaroConfigID { get; set; }
        public string galsaroConfigDesc { get; set; }
        public bool IsError { get; set; }
        public bool IsFirst { get; set; }
        public List<CompanyLocation> CompanyLocation { get; set; }
    }
}
