using Microsoft.Data.SqlClient;

namespace JalreTro.Application.Common.Helpers
{
    /// <summary>
    /// The SQL Server and sign-in a company's ERP connection is set up with, as the connection
    /// wizard sends them.
    /// </summary>
    public class DatabaseServerLogin
    {
        public string Server { get; set; }
        public bool IsIntegratedSecurity { get; set; }
        public string? Username { get; set; }
        public string? Password { get; set; }

        public string ToConnectionString(string? databaseName = null)
        {
            var builder = new SqlConnectionStringBuilder
            {
                DataSource = Server,
                IntegratedSecurity = IsIntegratedSecurity,
                Encrypt = false,
                TrustServerCertificate = true
            };
            if (!string.IsNullOrEmpty(databaseName))
                builder.InitialCatalog = databaseName;
            if (!IsIntegratedSecurity)
            {
                builder.UserID = Username;
                builder.Password = Password;
            }
            return builder.ConnectionString;
        }
    }
}
