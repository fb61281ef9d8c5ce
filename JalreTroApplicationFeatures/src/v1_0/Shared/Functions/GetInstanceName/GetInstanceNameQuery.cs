/*
 * Handles a MediatR query that connects with the DatabaseServerLogin fields and reads two server
 * properties in one round trip: @@SERVERNAME and SERVERPROPERTY('InstanceName'). Both go back in
 * the response, and any connection or query failure becomes a BadRequest carrying the driver's
 * message.
 */
using MediatR;
using Microsoft.Data.SqlClient;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.Shared.Functions.GetInstanceName
{
    /// <summary>
    /// Signs in to the given server and reads the full name it reports for itself, machine and
    /// instance, e.g. "HOST\SQLEXPRESS".
    /// </summary>
    public class GetInstanceNameQuery : DatabaseServerLogin, IRequest<Envelope<GetInstanceNameResponse>>
    {
        public class GetInstanceNameQueryHandler : IRequestHandler<GetInstanceNameQuery, Envelope<GetInstanceNameResponse>>
        {
            public async Task<Envelope<GetInstanceNameResponse>> Handle(GetInstanceNameQuery request, CancellationToken cancellationToken)
            {
                try
                {
                    using var connection = new SqlConnection(request.ToConnectionString());
                    // A raw SqlCommand needs an open connection, so the connection is opened here
                    // before the command is built.
                    await connection.OpenAsync(cancellationToken);
                    using var command = new SqlCommand("SELECT @@SERVERNAME AS ServerName, SERVERPROPERTY('InstanceName') AS InstanceName", connection);
                    using var reader = await command.ExecuteReaderAsync(cancellationToken);
                    // The query has no FROM clause, so it yields one row, which this single read
                    // moves onto.
                    await reader.ReadAsync(cancellationToken);

                    // SERVERPROPERTY('InstanceName') is NULL on a default instance, so DBNull maps
                    // to null; on a named instance it holds the part after the backslash, e.g.
                    // SQLEXPRESS.
                    return Envelope<GetInstanceNameResponse>.Result.Ok(new GetInstanceNameResponse
                    {
                        ServerName = reader["ServerName"]?.ToString(),
                        InstanceName = reader["InstanceName"] == DBNull.Value ? null : reader["InstanceName"].ToString()
                    });
                }
                catch (Exception ex)
                {
                    return Envelope<GetInstanceNameResponse>.Result.BadRequest($"{Resource.Snackbar_ConnectionFailed} {ex.Message}", false);
                }
            }
        }
    }

    public class GetInstanceNameResponse
    {
        public string? ServerName { get; set; }
        /// <summary>
        /// Null for a default instance.
        /// </summary>
        public string? InstanceName { get; set; }
    }
}
