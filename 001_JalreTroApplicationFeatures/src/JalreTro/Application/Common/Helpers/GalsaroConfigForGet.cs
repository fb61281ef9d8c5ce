namespace JalreTro.Application.Common.Helpers
{
    /// <summary>
    /// One ERP connection of a tenant as the tenant screen shows it, the password decrypted.
    /// </summary>
    public class GalsaroConfigForGet
    {
        public string ID { get; set; }
        public string? GalsaroDesc { get; set; }
        public string? GalsaroServer { get; set; }
        public string? GalsaroUsername { get; set; }
        public string? GalsaroPwd { get; set; }
        public string? GalsaroConStr { get; set; }
        public bool IsUpdatedLatestVersion { get; set; }
        public string? ConcurrencyStamp { get; set; }
    }
}
