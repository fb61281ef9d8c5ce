/*
 * Manages automatic document numbering by running Dapper queries and stored procedures on a
 * connection and transaction that the caller supplies. One group of methods reports a yes/no
 * answer in a TrueFalseResponse: whether a document series has a lock row, whether a lock token
 * row exists, and whether a document number is already used. Another group performs writes and
 * returns null on success or an error message string on failure: taking a lock, advancing the next
 * number, deleting a lock token, and setting the next system number. No method lets an exception
 * escape; each catches it and turns it into the error text. Because every command is enlisted in
 * the passed transaction, a caller that uses one transaction for a lock, its number update and its
 * token deletion can commit or roll them back together.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Dapper;
using System.Data;
using Microsoft.Data.SqlClient;
using System.Threading.Tasks;

namespace JalreTro.Application.Common.Helpers.GalsaRo.Web
{
    /// <summary>
    /// Holds no fields, so each method depends only on its arguments and the database.
    /// </summary>
    public class DocumentHelper
    {
        public async Task<TrueFalseResponse> DoAutoDocumentNumberCheckIsLock(SqlConnection connection, string documentsAsID, SqlTransaction transaction)
        {
            bool bResult = false;
            TrueFalseResponse response = new TrueFalseResponse();
            try
            {
                // Only the existence of a row matters here, so any lock row for the series,
                // however old, makes the result true.
                string sql = "SELECT TOP 1 CreateBy, CreateDate" +
                " FROM AcDocumentLockAs WHERE AcDocumentAsID = @AcDocumentAsID ORDER BY CreateDate DESC";

                var queryResult = await connection.QueryAsync<object>(sql, commandType: CommandType.Text, transaction: transaction,
                    param: new
                    {
                        AcDocumentAsID = documentsAsID
                    });

                // If the query returned null, bResult keeps its initial false.
                if (queryResult != null)
                {
                    if (queryResult.Count() > 0)
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }
                }

                response.Result = bResult;

                return response;
            }
            catch (Exception ex)
            {
                // On failure Result is false, the same as "not locked". Callers must check
                // ErrorMessage to tell a failed query from an unlocked series.
                response.Result = bResult;
                response.ErrorMessage = string.Format("Unable to check if Auto Document Number is locked. Please try again. {0}", ex.Message);
                return response;
            }
        }

        /// <summary>
        /// When no token id is given, the literal "X" is sent to the procedure as the lock id.
        /// </summary>
        public async Task<TrueFalseResponse> DoAutoDocumentNumberLock(SqlConnection connection, string createBy, string documentsAsID, SqlTransaction transaction, string paramAcDocumentLockAsID = "X")
        {
            bool bResult = false;
            TrueFalseResponse response = new TrueFalseResponse();
            try
            {
                // Result reports only whether the procedure returned at least one row. A procedure
                // that finishes without a result set gives false.
                string sql = "EXEC pfGenLockForAcDocumentLockAs @AcDocumentAsID, @CreateBy, @AcDocumentLockAsID";

                var queryResult = await connection.QueryAsync<object>(sql, commandType: CommandType.Text, transaction: transaction,
                    param: new
                    {
                        AcDocumentAsID = documentsAsID,
                        CreateBy = createBy,
                        AcDocumentLockAsID = paramAcDocumentLockAsID
                    });

                if (queryResult != null)
                {
                    if (queryResult.Count() > 0)
                    {
                        bResult = true;
                    }
                    else
                    {
                        bResult = false;
                    }
                }

                response.Result = bResult;

                return response;
            }
            catch (Exception ex)
            {
                response.Result = bResult;
                response.ErrorMessage = string.Format("Unable to perform lock Auto Document Number. Please try again. {0}", ex.Message);
                return response;
            }
        }

        public async Task<TrueFalseResponse> IsAutoNumberLockTokenFound(SqlConnection connection, SqlTransaction transaction, string paramAcDocumentLockAsID = "X")
        {
            bool bResult = false;
            TrueFalseResponse response = new TrueFalseResponse();
            try
            {
                // Matches on the token id alone, so "X" finds rows only if a lock was stored under
                // that literal.
                string sql = "SELECT a.* FROM AcDocumentLockAs a WHERE a.AcDocumentLockAsID = @AcDocumentLockAsID";

                var queryResult = await connection.QueryAsync<object>(sql, commandType: CommandType.Text, transaction: transaction,
                    param: new
                    {
                        AcDocumentLockAsID = paramAcDocumentLockAsID
                    });

                if (queryResult != null)
                {
                    // True when at least one row carries the token.
                    bResult = queryResult.Any();
                }

                response.Result = bResult;

                return response;
            }
            catch (Exception ex)
            {
                response.Result = bResult;
                response.ErrorMessage = string.Format("Unable to perform lock Auto Document Number. Please try again. {0}", ex.Message);
                return response;
            }
        }

        public async Task<TrueFalseResponse> IsDocumentNumberExists(SqlConnection connection, string documentNo, string documentType, SqlTransaction transaction)
        {
            bool bResult = false;
            TrueFalseResponse response = new TrueFalseResponse();
            try
            {
                // documentType is pasted into the procedure name, so only letters, digits and
                // underscores are allowed. A null or empty value skips this check and concatenates
                // as nothing.
                if (!string.IsNullOrEmpty(documentType) && !Regex.IsMatch(documentType, "^[A-Za-z0-9_]+$"))
                {
                    response.Result = bResult;
                    response.ErrorMessage = "Invalid document type.";
                    return response;
                }

                // For example, documentType "SO" builds "EXEC pfSOMDuplicateCheck
                // @DocumentNumber", and an empty type builds "EXEC pfMDuplicateCheck
                // @DocumentNumber".
                string sql = "EXEC pf" + documentType + "MDuplicateCheck @DocumentNumber";

                var queryResult = await connection.QueryAsync<object>(sql, commandType: CommandType.Text, transaction: transaction,
                    param: new
                    {
                        DocumentNumber = documentNo
                    });

                if (queryResult != null)
                {
                    // Any row returned by the duplicate-check procedure counts as the number
                    // already existing.
                    bResult = queryResult.Any();
                }

                response.Result = bResult;

                return response;
            }
            catch (Exception ex)
            {
                // As in the other checks, an exception leaves Result false, so "no duplicate" and
                // "check failed" differ only by ErrorMessage.
                response.Result = bResult;
                response.ErrorMessage = string.Format("Unable to perform lock Auto Document Number. Please try again. {0}", ex.Message);
                return response;
            }
        }

        public async Task<string> DoUpdateNextAutoNumberByLock(SqlConnection connection, string documentLockAsID, DateTime documentDate, SqlTransaction transaction)
        {
            try
            {
                // Advances the next number for the series identified by the lock row, using
                // documentDate. The affected-row count is ignored.
                string sql = "EXEC pfAcDocumentAsUpdateNextNumberByLock @AcDocumentLockAsID, @DocumentDate";

                var queryResult = await connection.ExecuteAsync(sql, commandType: CommandType.Text, transaction: transaction,
                    param: new
                    {
                        AcDocumentLockAsID = documentLockAsID,
                        DocumentDate = documentDate
                    });
                // A null return means success. Callers test for a non-null string to detect
                // failure.
                return null;
            }
            catch (Exception ex)
            {
                return string.Format("Unable to perform lock Auto Document Number. Please try again. {0}", ex.Message);
            }
        }

        public async Task<string> DoDeleteAutoNumberLockToken(SqlConnection connection, string documentLockAsID, SqlTransaction transaction)
        {
            try
            {
                // Removes the token row. When no row matches, nothing is deleted and the method
                // still returns null.
                string sql = "DELETE AcDocumentLockAs WHERE AcDocumentLockAsID = @AcDocumentLockAsID";

                var queryResult = await connection.ExecuteAsync(sql, commandType: CommandType.Text, transaction: transaction,
                    param: new
                    {
                        AcDocumentLockAsID = documentLockAsID
                    });
                return null;
            }
            catch (Exception ex)
            {
                return string.Format("Unable to perform lock Auto Document Number. Please try again. {0}", ex.Message);
            }
        }

        public async Task<string> UpdateNextDocumentNumber(SqlConnection connection, string documentLockAsID, string documentDID, string companyID, SqlTransaction transaction, DateTime documentDate = default(DateTime))
        {
            try
            {
                // The documentLockAsID argument fills the @AcDocumentAsID parameter, next to the
                // document, series and company ids.
                string sql = "EXEC dbo.pfSetSystemDocumentNextNumber @AcDocumentDID, @AcDocumentAsID, @AcCompanyID, @DocumentDate";
                var queryResult = await connection.ExecuteAsync(sql, commandType: CommandType.Text, transaction: transaction,
                    param: new
                    {
                        AcDocumentDID = documentDID,
                        AcDocumentAsID = documentLockAsID,
                        AcCompanyID = companyID,
                        DocumentDate = documentDate
                    });
                return null;
            }
            catch (Exception ex)
            {
                // The failure text is worded for posting, unlike the lock-related messages above,
                // but it is returned the same way instead of being thrown.
                return string.Format("Unable to post Document. Please try again. {0}", ex.Message);
            }
        }
    }
}
