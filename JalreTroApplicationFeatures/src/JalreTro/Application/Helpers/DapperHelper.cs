/*
 * Runs Dapper queries and commands against SQL Server using a connection string set after
 * construction, so SetConnectionString must be called before any query. Each call opens its own
 * SqlConnection and disposes of it when the awaited work completes.
 */
using System.Data;
using System.Threading.Tasks;
using Dapper;
using Microsoft.Data.SqlClient;

namespace JalreTro.Application.Helpers
{
    public class DapperHelper
    {
        private string _connectionString;

        public DapperHelper()
        {

        }

        // Method to set the connection string
        public void SetConnectionString(string connectionString)
        {
            _connectionString = connectionString;
        }

        private IDbConnection CreateConnection()
        {
            // Null and empty both count as not set, so a call made before SetConnectionString
            // fails here with a clear message rather than inside SqlConnection.
            if (string.IsNullOrEmpty(_connectionString))
                throw new InvalidOperationException("Connection string has not been set. Call SetConnectionString() before using DapperHelper.");

            return new SqlConnection(_connectionString);
        }

        // Dapper will automatically close the db connection
        public async Task<IEnumerable<T>> QueryAsync<T>(string sql, object parameters = null)
        {
            using (var connection = CreateConnection())
            {
                return await connection.QueryAsync<T>(sql, parameters);
            }
        }

        // Dapper will automatically close the db connection
        public async Task<T> QuerySingleAsync<T>(string sql, object parameters = null)
        {
            using (var connection = CreateConnection())
            {
                // Returns default(T) when no row matches; more than one row makes Dapper throw.
                return await connection.QuerySingleOrDefaultAsync<T>(sql, parameters);
            }
        }

        // Dapper will automatically close the db connection
        public async Task<int> ExecuteAsync(string sql, object parameters = null)
        {
            using (var connection = CreateConnection())
            {
                return await connection.ExecuteAsync(sql, parameters);
            }
        }
    }
}
