/*
 * Offers two string helpers. One parses a semicolon-separated connection string into key/value
 * pairs to pull out the database name. The other Base64-encodes image bytes and adds a data-URI
 * prefix when the encoded text starts with a recognised pattern. The methods share no state.
 */
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using System;
using System.Collections.Generic;

namespace JalreTro.Application.Common.Helpers
{
    public class ObjectHelper
    {
        private readonly IApplicationDbContext _dbContext;
        /// <summary>
        /// Keys are trimmed and matched case-sensitively, and a later duplicate key overwrites an
        /// earlier one. Example: "Server=x; Initial Catalog = Sales ;Database=Other" yields
        /// "Sales", because Initial Catalog is checked before Database.
        /// </summary>
        public string getDatabaseNameFromGalsaroConStr(string galsaroConStr)
        {
            if (string.IsNullOrEmpty(galsaroConStr))
            {
                throw new ArgumentException("Connection string cannot be null or empty", nameof(galsaroConStr));
            }

            var connectionStringBuilder = new Dictionary<string, string>();
            var parameters = galsaroConStr.Split(';');

            foreach (var parameter in parameters)
            {
                if (string.IsNullOrEmpty(parameter)) continue;

                // The limit of 2 keeps any further '=' inside the value. A part with no '=' gives
                // a single element and is dropped.
                var keyValue = parameter.Split(new[] { '=' }, 2);
                if (keyValue.Length == 2)
                {
                    connectionStringBuilder[keyValue[0].Trim()] = keyValue[1].Trim();
                }
            }

            // Check for 'Initial Catalog' first, then 'Database' as fallback
            if (connectionStringBuilder.TryGetValue("Initial Catalog", out var dbCatalog))
            {
                return dbCatalog;
            }

            if (connectionStringBuilder.TryGetValue("Database", out var dbName))
            {
                return dbName;
            }

            // Reached when neither key is present, for example with "Server=x;User Id=y".
            return "";
        }

        /// <summary>
        /// Null input gives an empty string. Otherwise the prefix is chosen from the first
        /// characters of the Base64 text.
        /// </summary>
        public string formatStockImage(byte[] stockImageBytes)
        {
            if (stockImageBytes == null)
            {
                return "";
            }
            else
            {
                var stockImage = Convert.ToBase64String(stockImageBytes);
                if (stockImage.StartsWith("data:image"))
                {
                    return stockImage;
                }
                else if (stockImage.StartsWith("/9j"))
                {
                    return "data:image/jpeg;base64," + stockImage;
                }
                else if (stockImage.StartsWith("iV"))
                {
                    return "data:image/png;base64," + stockImage;
                }
                else
                {
                    // Any other start is returned without a prefix. An empty array encodes to ""
                    // and ends here, giving the same result as null.
                    return stockImage;
                }
            }
        }
    }
}
