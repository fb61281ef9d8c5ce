using System.Data;
using System.Globalization;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;

namespace JalreTro.Application.Common.Helpers;

public static class SyncDBHelper
{
    /// <summary>
    /// Posts one stock take (DocumentType.STK: its header) or stock-take cycle (DocumentType.STKCYC:
    /// the cycle) of the connection at the location: when it is not posted yet and its date lies
    /// within dateFrom..dateTo (either end may be null, leaving that side open), it gets the next
    /// post number of its kind and today's post date. tableName, idColumn and midColumn name the
    /// document as the caller knows it and go into the message.
    /// </summary>
    public static async Task<SyncDateRangeWelroNia> SyncDBDateRange(string documentType, IApplicationDbContext dbContext,
        string tableName, string idColumn, string midColumn, string? dateFrom, string? dateTo,
        string connectionID, string locationID, string documentMID)
    {
        DateTime? from = string.IsNullOrEmpty(dateFrom) ? null : DateTime.Parse(dateFrom, CultureInfo.InvariantCulture);
        DateTime? to = string.IsNullOrEmpty(dateTo) ? null : DateTime.Parse(dateTo, CultureInfo.InvariantCulture);
        var postNos = new List<string>();

        if (documentType == DocumentType.STK)
        {
            var headers = await dbContext.AcWelroNiaStockTakeM
                .Where(p => p.AcWelroNiaConnectionID == connectionID && p.AcDYMLocationID == locationID && p.AcWelroNiaStockTakeMID == documentMID
                    && p.PostDate == null && (from == null || p.DocumentDate >= from) && (to == null || p.DocumentDate <= to))
                .ToListAsync();
            foreach (var header in headers)
            {
                header.PostMID = await NextPostNo(dbContext, connectionID, locationID, documentType);
                header.PostDate = DateTime.Now;
                postNos.Add(header.PostMID);
            }
        }
        else if (documentType == DocumentType.STKCYC)
        {
            var cycles = await dbContext.AcWelroNiaStockTakeCycle
                .Where(p => p.AcWelroNiaConnectionID == connectionID && p.AcDYMLocationID == locationID && p.AcWelroNiaStockTakeCycleID == documentMID
                    && p.PostDate == null && (from == null || p.ClosedDate >= from) && (to == null || p.ClosedDate <= to))
                .ToListAsync();
            foreach (var cycle in cycles)
            {
                cycle.PostMID = await NextPostNo(dbContext, connectionID, locationID, documentType);
                cycle.PostDate = DateTime.Now;
                postNos.Add(cycle.PostMID);
            }
        }

        await dbContext.SaveChangesAsync();
        return new SyncDateRangeWelroNia
        {
            StockTakePostNo = string.Join(";", postNos),
            Message = $"{tableName} ({idColumn}, {midColumn}) {documentMID}: {postNos.Count} posted"
        };
    }

    /// <summary>
    /// The next number of the document kind's series at the location, from WelroNia_GenerateSysDocNo
    /// on the context's own connection.
    /// </summary>
    private static async Task<string> NextPostNo(IApplicationDbContext dbContext, string connectionID, string locationID, string documentType)
    {
        var connection = (SqlConnection)dbContext.Database.GetDbConnection();
        if (connection.State != ConnectionState.Open)
            await dbContext.Database.OpenConnectionAsync();

        using var command = new SqlCommand("WelroNia_GenerateSysDocNo", connection);
        command.CommandType = CommandType.StoredProcedure;
        command.Parameters.AddWithValue("@ConnectionID", connectionID);
        command.Parameters.AddWithValue("@LocationID", locationID);
        command.Parameters.AddWithValue("@DocType", documentType);
        var outputParam = new SqlParameter("@PostDocumentNo", SqlDbType.VarChar, 20) { Direction = ParameterDirection.Output };
        command.Parameters.Add(outputParam);
        await command.ExecuteNonQueryAsync();
        return outputParam.Value.ToString() ?? string.Empty;
    }

    /// <summary>
    /// The date as SQL text ("yyyy-MM-dd HH:mm:ss"); null stays null.
    /// </summary>
    public static string? ToDateForDB(this DateTime? date)
        => date?.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
}
