/*
 * Helpers for the stock transit handler that work on the database directly through Dapper. One
 * gives a stored document its number from its connection's sequence setting and can then run a
 * posting procedure. The other clears a connection's voided stock transits that were never posted.
 * Both open the passed connection if it is not open, but only the delete helper closes it
 * afterwards. Errors from their database work are caught and come back as values: ResultInt -1
 * with a logged entry, or a single failed row.
 */
using Dapper;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using Microsoft.Data.SqlClient;
using System.Data;
using System.Text.Json;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public partial class CreateStockTransitListHandler
    {
        /// <summary>
        /// Numbers a stored document by its sequence setting: the next number of the stock transit
        /// series at its location, for its connection, becomes its PostMID; invokePostSP, when
        /// named, then runs for it with avgGenType. saveInTransaction "Y" makes both one
        /// transaction. A failure is logged under serviceName and comes back with ResultInt -1.
        /// </summary>
        private async Task<GenSequenceResult> ApplyGenSequenceSetting(SqlConnection connection, string saveInTransaction, string companyId, string serviceName,
            string locationID, string tableName, string documentMID, string invokePostSP, int avgGenType, ExceptionLogService exceptionLogService)
        {
            var result = new GenSequenceResult();
            // This stays null unless saveInTransaction is exactly "Y", and every later call passes
            // it on; without a transaction each statement commits on its own.
            SqlTransaction? transaction = null;
            try
            {
                // Callers may pass a connection that is already open, and this method leaves it
                // open when it returns.
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();
                if (saveInTransaction == "Y")
                    transaction = (SqlTransaction)await connection.BeginTransactionAsync();

                // The table name goes into the SQL inside brackets, and the key column is the
                // table name plus "ID"; only the document ID is a parameter. A missing row gives
                // null.
                string? connectionID = await connection.QueryFirstOrDefaultAsync<string>($"SELECT AcWelroNiaConnectionID FROM [{tableName}] WHERE [{tableName}ID] = @DocumentMID", new { DocumentMID = documentMID }, transaction);
                // With no connection ID no number is asked for, and an empty DocNo from either
                // path is what marks the setting as missing.
                result.DocNo = connectionID == null ? "" : await _welroNiaService.GenerateNewPostDocumentNo(connection, connectionID, locationID, "STOCK TRANSIT", transaction);
                result.IsSettingFound = result.DocNo != "";
                // A missing setting is not a failure: ResultInt becomes 1, and any open
                // transaction is committed because nothing has been written yet.
                if (!result.IsSettingFound)
                {
                    result.ResultInt = 1;
                    result.Message = $"No sequence setting for {tableName} at {locationID}";
                    if (transaction != null) await transaction.CommitAsync();
                    return result;
                }

                // The series is the leading run of non-digit characters, so "ST00125" gives "ST".
                result.DocSeriesNo = new string(result.DocNo.TakeWhile(c => !char.IsDigit(c)).ToArray());
                // The check digit uses every digit in DocNo wherever it sits, so "ST00125" gives
                // "00125".
                result.LuhnCheckDigit = LuhnCheckDigit(new string(result.DocNo.Where(char.IsDigit).ToArray()));
                // PostMID is written before the post procedure runs, so with a transaction a
                // failure in the procedure undoes both.
                await connection.ExecuteAsync($"UPDATE [{tableName}] SET PostMID = @DocNo WHERE [{tableName}ID] = @DocumentMID", new { result.DocNo, DocumentMID = documentMID }, transaction);
                // Dapper passes the procedure @DocumentMID and @AvgGenType.
                if (!string.IsNullOrEmpty(invokePostSP))
                    await connection.ExecuteAsync(invokePostSP, new { DocumentMID = documentMID, AvgGenType = avgGenType }, transaction, commandType: CommandType.StoredProcedure);

                if (transaction != null) await transaction.CommitAsync();
                result.Message = "Success";
                return result;
            }
            catch (Exception ex)
            {
                // Work is undone only when a transaction was started; without one, a PostMID
                // update made before the failure stays stored.
                if (transaction != null) await transaction.RollbackAsync();
                await exceptionLogService.LogExceptionError(serviceName, "ApplyGenSequenceSetting", ex.ToString(), JsonSerializer.Serialize(new { CompanyId = companyId, TableName = tableName, DocumentMID = documentMID }));
                // A value of -1 lets callers tell a failure apart from the missing-setting case,
                // which is 1.
                result.ResultInt = -1;
                result.Message = ex.Message;
                return result;
            }
        }

        /// <summary>
        /// The Luhn check digit of a string of digits; empty when there are none.
        /// </summary>
        private static string LuhnCheckDigit(string digits)
        {
            // No digits give an empty check digit rather than "0".
            if (digits.Length == 0) return "";
            int sum = 0;
            for (int i = 0; i < digits.Length; i++)
            {
                // Digits are read from the right. Positions 0, 2, 4 and so on are doubled, and a
                // doubled value above 9 has 9 taken off.
                int d = digits[digits.Length - 1 - i] - '0';
                if (i % 2 == 0) { d *= 2; if (d > 9) d -= 9; }
                sum += d;
            }
            // For "00125": 5 doubles to 10 and becomes 1, then 2, then 1 doubles to 2, then 0 and
            // 0, for a sum of 5 and a check digit of (10-5)%10 = 5. A sum ending in 0 gives 0
            // through the outer modulo.
            return ((10 - sum % 10) % 10).ToString();
        }

        /// <summary>
        /// Deletes the connection's voided stock transits (Status 2) that were never posted, lines
        /// first, in one transaction; one entry per deleted document, or one failed entry naming
        /// the connection.
        /// </summary>
        private async Task<List<ExecResponseWelroNia>> DeleteStockTransitFromGalsaRo(SqlConnection connection, string connectionID)
        {
            try
            {
                if (connection.State != ConnectionState.Open)
                    await connection.OpenAsync();
                // The transaction is disposed when the try block is left, so deletes that were not
                // committed are rolled back before the catch runs.
                using var transaction = connection.BeginTransaction();
                // Only masters of this connection with Status 2 and no PostDate are picked, and
                // their IDs are collected before any delete.
                var documentMIDs = (await connection.QueryAsync<string>("SELECT AcWelroNiaStockTransitMID FROM AcWelroNiaStockTransitM WHERE AcWelroNiaConnectionID = @ConnectionID AND Status = 2 AND PostDate IS NULL", new { ConnectionID = connectionID }, transaction)).ToList();
                foreach (var documentMID in documentMIDs)
                {
                    // Each document's lines are deleted before its master row.
                    await connection.ExecuteAsync("DELETE FROM AcWelroNiaStockTransitD WHERE AcWelroNiaStockTransitMID = @DocumentMID", new { DocumentMID = documentMID }, transaction);
                    await connection.ExecuteAsync("DELETE FROM AcWelroNiaStockTransitM WHERE AcWelroNiaStockTransitMID = @DocumentMID", new { DocumentMID = documentMID }, transaction);
                }
                await transaction.CommitAsync();
                // Success rows are built only after the commit. When there are no such transits
                // the result is an empty list, not a failure.
                return documentMIDs.Select(documentMID => new ExecResponseWelroNia { DocumentMID = documentMID, IsSuccess = true, Message = "Deleted" }).ToList();
            }
            catch (Exception ex)
            {
                // Any failure gives one row that names the connection instead of a document, with
                // no rows per document.
                return new List<ExecResponseWelroNia> { new ExecResponseWelroNia { DocumentMID = $"Connection ID : {connectionID}", IsSuccess = false, Message = $"Database operation failed: {ex.Message}" } };
            }
            finally
            {
                // The connection is closed on every path, even when the caller passed it in
                // already open.
                if (connection.State != ConnectionState.Closed)
                    await connection.CloseAsync();
            }
        }
    }
}
