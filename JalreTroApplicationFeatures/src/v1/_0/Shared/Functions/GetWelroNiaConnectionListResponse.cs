/*
 * Output shapes for the connection list: a wrapper holding the list, and one record per connection
 * that inherits AuditableDto and is filled by MapFromEntity.
 */
namespace JalreTro.Application.Features.v1._0.Shared.Functions
{
    public class GetWelroNiaConnectionListResponse
    {
        /// <summary>
        /// Starts as an empty list, so a freshly built wrapper serializes an empty list.
        /// </summary>
        public List<GetWelroNiaConnectionResponse> WelroNiaConnectionList { get; set; } = new List<GetWelroNiaConnectionResponse>();
    }
    public class GetWelroNiaConnectionResponse : Common.Models.AuditableDto
    {
        public string ConnectionID { get; set; }
        public string GalsaRoName { get; set; }
        public string CompanyID { get; set; }
        public string? GalsaroConfigurationID { get; set; }
        public bool Enabled { get; set; }
        public string ConcurrencyStamp { get; set; }
        /// <summary>
        /// GalsaroName is exposed as GalsaRoName and AcDYMCompanyID as CompanyID.
        /// GalsaroConfigurationID may be null.
        /// </summary>
        public static GetWelroNiaConnectionResponse MapFromEntity(Domain.Entities.WelroNia.AcWelroNiaConnections connection)
        {
            // Only the six properties declared on this class are set; inherited AuditableDto
            // members keep whatever AuditableDto gives them.
            return new GetWelroNiaConnectionResponse
            {
                ConnectionID = connection.AcWelroNiaConnectionID,
                GalsaRoName = connection.GalsaroName,
                CompanyID = connection.AcDYMCompanyID,
                GalsaroConfigurationID = connection.AcGalsaroConfigurationID,
                Enabled = connection.Enabled,
                ConcurrencyStamp = connection.ConcurrencyStamp
            };
        }
    }
}
