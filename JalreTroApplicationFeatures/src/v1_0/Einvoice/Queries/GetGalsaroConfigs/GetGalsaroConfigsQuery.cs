/*
 * Requests the Galsaro configurations for one tenant and turns each stored configuration entity
 * into a display item. While mapping, a configuration with no stored database name has its
 * Base64-encoded connection string decoded and opened so the name can be read from the live
 * connection. That name is written back to the entity. The handler supplies the entities, a
 * version label and the db context, and a single SaveChangesAsync call runs at the end only when
 * at least one name was filled in.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;

namespace JalreTro.Application.Features.v1_0.Einvoice.Queries.GetGalsaroConfigs
{
    public class GetGalsaroConfigsQuery : IRequest<Envelope<GetGalsaroConfigsResponse>>
    {
        public Guid tenantID { get; set; }

        public async Task<List<GalsaroConfigItem>> MapToEntityAsync(
            List<AcGalsaroConfigurations> galsaroConfigs,
            string tellaNexVersion,
            IApplicationDbContext dbContext,
            CancellationToken cancellationToken)
        {
            // Null or empty input returns an empty list without touching the database.
            if (galsaroConfigs == null || galsaroConfigs.Count <= 0)
                return new List<GalsaroConfigItem>();

            var result = new List<GalsaroConfigItem>();
            // Set when any entity receives a database name, so changes are saved at most once per
            // call.
            var hasChanges = false;

            foreach (var config in galsaroConfigs)
            {
                var dbName = config.DatabaseName;

                // Extract database name from connection string if it's missing (safe execution)
                if (string.IsNullOrWhiteSpace(dbName) && !string.IsNullOrWhiteSpace(config.GalsaroConStr))
                {
                    try
                    {
                        // Opening the connection is how the name is found; any failure in
                        // decoding, parsing or connecting, including cancellation, falls to the
                        // catch.
                        var decodedConStr = EncryptionService.DecodeFromBase64(config.GalsaroConStr);
                        using var con = new Microsoft.Data.SqlClient.SqlConnection(decodedConStr);
                        await con.OpenAsync(cancellationToken);
                        dbName = con.Database;
                        await con.CloseAsync();

                        config.DatabaseName = dbName;
                        hasChanges = true;
                    }
                    catch
                    {
                        // The item shows "Unknown", but the entity is left unchanged, so the
                        // lookup is tried again on the next call.
                        dbName = "Unknown";
                    }
                }

                // Every item carries the same version label, which can be null, and the ID is
                // uppercased, e.g. "ab12-..." becomes "AB12-...".
                result.Add(new GalsaroConfigItem
                {
                    ConfigID = config.ID.ToString().ToUpper(),
                    ConfigDesc = config.GalsaroDesc,
                    DatabaseName = dbName,
                    Version = tellaNexVersion,
                    IsUpdatedLatestVersion = config.IsUpdatedLatestVersion
                });
            }

            if (hasChanges)
            {
                await dbContext.SaveChangesAsync(cancellationToken);
            }

            return result;
        }
    }
}
