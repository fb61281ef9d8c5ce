namespace JalreTro.Application.Common.Helpers
{
    /// <summary>
    /// The SEP API credentials of a tenant, kept as JSON in the tenant record.
    /// </summary>
    public class ApiStore
    {
    }
}
