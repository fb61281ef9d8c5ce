namespace JalreTro.Application.Common.Helpers
{
    /// <summary>
    /// One ERP connection of a tenant as the tenant and SEP recovery screens send it.
    /// </summary>
    public class GalsaroConfigForPost
    {
        public Guid ID { get; set; }
        public string? GalsaroDesc { get; set; }
        public string? DBServerFullName { get; set; }
        public string? GalsaroConStr { get; set; }
        public string? GalsaroUsername { get; set; }
        public string? GalsaroPwd { get; set; }
        public string? DatabaseName { get; set; }
        public bool IsEncoded { get; set; }
    }
}
