/*
 * Handles a MediatR query that signs in to a SQL Server with the login fields from
 * DatabaseServerLogin and returns the names of its non-system databases in name order. Any
 * exception becomes a BadRequest carrying the driver's message.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1_0.Shared.Functions.GetDatabaseName
{
    /// <summary>
    /// Lists the user databases of the given server, by name, for the connection wizard to pick
    /// from.
    /// </summary>
    public class GetDatabaseNameQuery : DatabaseServerLogin, IRequest<Envelope<GetDatabaseNameResponse>>
    {
        public class GetDatabaseNameQueryHandler : IRequestHandler<GetDatabaseNameQuery, Envelope<GetDatabaseNameResponse>>
        {
            public async Task<Envelope<GetDatabaseNameResponse>> Handle(GetDatabaseNameQuery request, CancellationToken cancellationToken)
            {
                try
                {
                    using var connection = new SqlConnection(request.ToConnectionString());
                    // Dapper opens the closed connection for the query and closes it again;
                    // database_id > 4 skips master, tempdb, model and msdb, which hold IDs 1 to 4.
                    var databaseNames = await connection.QueryAsync<string>("SELECT name FROM sys.databases WHERE database_id > 4 ORDER BY name");

                    return Envelope<GetDatabaseNameResponse>.Result.Ok(new GetDatabaseNameResponse { DatabaseNames = databaseNames.ToList() });
                }
                catch (Exception ex)
                {
                    // A wrong login and an unreachable server both end up here.
                    return Envelope<GetDatabaseNameResponse>.Result.BadRequest($"{Resource.Snackbar_ConnectionFailed} {ex.Message}", false);
                }
            }
        }
    }

    public class GetDatabaseNameResponse
    {
        public List<string> DatabaseNames { get; set; } = new List<string>();
    }
}
