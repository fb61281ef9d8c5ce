/*
 * Builds the read model of one stored connection from its entity plus the company and user lists
 * the caller has already loaded. MapFromEntity copies the fields, turns the ID into text and
 * decrypts the stored password.
 */
using JalreTro.Domain.Entities;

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
        /// <summary>
        /// Both lists start empty, but MapFromEntity replaces them with the caller's lists, so they
        /// end up exactly as passed in, null included.
        /// </summary>
        public List<GalsaroCompanyItem> GalsaroCompanies { get; set; } = new List<GalsaroCompanyItem>();
        public List<GalsaroUserItem> GalsaroUsers { get; set; } = new List<GalsaroUserItem>();

        public static GalsaroConfigForGet MapFromEntity(AcGalsaroConfigurations config, List<GalsaroCompanyItem> galsaroCompanies, List<GalsaroUserItem> galsaroUsers)
        {
            return new GalsaroConfigForGet
            {
                ID = config.ID.ToString(),
                GalsaroDesc = config.GalsaroDesc,
                GalsaroServer = config.GalsaroServer,
                GalsaroUsername = config.GalsaroUsername,
                GalsaroPwd = config.GalsaroPwd != null ? EncryptionService.DecryptData(config.GalsaroPwd, DataSecurityMethod.TripleDES_EldeNix) : null,
                GalsaroConStr = config.GalsaroConStr,
                IsUpdatedLatestVersion = config.IsUpdatedLatestVersion,
                ConcurrencyStamp = config.ConcurrencyStamp,
                GalsaroCompanies = galsaroCompanies,
                GalsaroUsers = galsaroUsers
            };
        }
    }
}
