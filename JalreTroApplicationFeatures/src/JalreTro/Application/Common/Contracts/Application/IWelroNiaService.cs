/*
 * Contract for the WelroNia side: checking a connection's setup, uploading sync data, per-key
 * locks, access tokens, ID lookups, document numbering and stock take updates over its own SQL
 * connection.
 */
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using Microsoft.Data.SqlClient;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Common.Contracts.Application;

public interface IWelroNiaService
{
    Task<CheckWelroNiaSetupResponse> CheckWelroNiaSetup(CheckWelroNiaSetupCommand request);
    Task<CheckWelroNiaSetupResponse> CheckWelroNiaSetup(CheckWelroNiaSetupCommand request, string connectionID);
    Task<IDisposable> AcquireLockAsync(string key);
    Task<SyncResponseWelroNia> SyncUpload(SyncUploadCommand request);
    Task<string?> GetLatestAccessToken();
    Task<bool> CheckIDExistsAsync(SqlConnection connection, string tableName, string id);
    /// <summary>
    /// Takes the caller's connection and an optional transaction, so the new number can be drawn
    /// inside work the caller already has open.
    /// </summary>
    Task<string> GenerateNewPostDocumentNo(SqlConnection connection, string connectionID, string locationID, string type, SqlTransaction? transaction = null);
    Task<ExecResponseWelroNia?> EditExistingStockTakeWithTotals(string documentMID, int totalItem, string? remark, int status);
    /// <summary>
    /// Same as the overload above, but it also passes a total quantity.
    /// </summary>
    Task<ExecResponseWelroNia?> EditExistingStockTakeWithTotals(string documentMID, int totalItem, decimal totalQuantity, string? remark, int status);
    System.Data.Common.DbConnection Connection { get; }
    string LicenseNo { get; set; }
}
