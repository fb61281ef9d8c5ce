/*
 * Serves the WelroNia link through two data paths: Entity Framework queries on the application
 * context for setup checks, settings and stock-take header edits, and raw SqlClient commands for
 * stored procedures, post number generation and existence checks. The SqlClient methods run on a
 * connection and optional transaction handed in by the caller, and start and commit their own
 * transaction only when none is given. Each instance keeps one lazily opened connection, released
 * by Dispose, and the LicenseNo value that the stock-take edit copies into PostMID. A static keyed
 * semaphore table lets callers across all instances serialize work on the same key.
 */
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Features.v1._0.WelroNia.Customer;
using JalreTro.Application.Features.v1._0.WelroNia.Inventory;
using JalreTro.Application.Features.v1._0.WelroNia.Supplier;
using JalreTro.Application.Features.v1_0.Identity.Permissions.Queries.GetPermissions;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Domain.Entities.Identity;
using System.Collections.Concurrent;
using System.Data;
using JalreTro.Application.Common.Helpers;
using JalreTro.AppResources;
using Microsoft.Extensions.Configuration;

namespace JalreTro.Application.Services
{
    /// <summary>
    /// Back-office operations for the WelroNia link: setup checks, database-generated post document
    /// numbers, number existence checks and remark building.
    /// </summary>
    public class WelroNiaService : IWelroNiaService, IDisposable
    {
        /// <summary>
        /// Entity Framework context behind the setup check, the settings lookup in SyncUpload and
        /// the stock-take edit.
        /// </summary>
        private readonly IApplicationDbContext _dbContext;
        /// <summary>
        /// Gives the current HTTP request, which supplies the bearer token and the user ID stamped
        /// on edits; HttpContext can be null outside a request.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Source of the MultiTenantSharedDbConnection connection string, read again by each method
        /// that needs it.
        /// </summary>
        private readonly IConfiguration _configuration;

        public WelroNiaService(IApplicationDbContext dbContext, IHttpContextAccessor httpContextAccessor, IConfiguration configuration)
        {
            _dbContext = dbContext;
            _httpContextAccessor = httpContextAccessor;
            _configuration = configuration;
        }

        /// <summary>
        /// Each flag comes from its own AnyAsync query. With a ConnectionID the queries are limited
        /// to that connection. Without one they only ask whether any row exists in each table, and
        /// the connection-specific details below are left unset. IsWelroNiaSetup is true only when
        /// all four flags are true.
        /// </summary>
        public async Task<CheckWelroNiaSetupResponse> CheckWelroNiaSetup(CheckWelroNiaSetupCommand request)
        {
            try
            {
                // An empty string counts the same as null, so "" widens every check to the whole
                // table.
                bool isConnectionIDExist = !string.IsNullOrEmpty(request.ConnectionID) ? true : false;
                CheckWelroNiaSetupResponse response = new CheckWelroNiaSetupResponse();
                response.TerminalID = request.TerminalID;
                response.ConnectionID = request.ConnectionID;
                response.IsWelroNiaDBConnectionExist = isConnectionIDExist ? await _dbContext.AcWelroNiaConnections.Where(p => request.ConnectionID == p.AcWelroNiaConnectionID).AnyAsync() : await _dbContext.AcWelroNiaConnections.AnyAsync();
                // Exists and Activate are separate queries: a connection row with Enabled false
                // makes the first true and the second false, which still fails the setup.
                response.IsWelroNiaDBConnectionActivate = isConnectionIDExist ? await _dbContext.AcWelroNiaConnections.Where(p => request.ConnectionID == p.AcWelroNiaConnectionID && p.Enabled == true).AnyAsync() : await _dbContext.AcWelroNiaConnections.Where(p => p.Enabled == true).AnyAsync();
                response.IsWelroNiaSysDocNoExist = isConnectionIDExist ? await _dbContext.AcWelroNiaSysDocNo.Where(p => request.ConnectionID == p.AcWelroNiaConnectionID).AnyAsync() : await _dbContext.AcWelroNiaSysDocNo.AnyAsync();
                response.IsWelroNiaSysSettingsExist = isConnectionIDExist ? await _dbContext.AcWelroNiaSysSettings.Where(p => request.ConnectionID == p.AcWelroNiaConnectionID).AnyAsync() : await _dbContext.AcWelroNiaSysSettings.AnyAsync();
                response.IsWelroNiaSetup = response.IsWelroNiaSysDocNoExist && response.IsWelroNiaSysSettingsExist && response.IsWelroNiaDBConnectionExist && response.IsWelroNiaDBConnectionActivate;
                
                if (isConnectionIDExist) {
                    // FirstOrDefault gives null when the ID has no connection row, which skips
                    // every detail below even though the flags were already filled in.
                    response.CurrentConnection = await _dbContext.AcWelroNiaConnections.Where(p => p.AcWelroNiaConnectionID == request.ConnectionID).FirstOrDefaultAsync();
                }

                if (response.CurrentConnection != null)
                {
                    // The latest PostDate among the connection's posted goods return notes; with
                    // none posted, the nullable max is null and DateTime.MinValue is used instead.
                    response.LastSyncOn = await _dbContext.AcWelroNiaSupGoodsReturnNoteM.Where(p => p.AcWelroNiaConnectionID == request.ConnectionID && p.PostDate != null).MaxAsync(p => p.PostDate) ?? DateTime.MinValue;
                    // Settings come from the first row for the connection; when none exists the
                    // stock adjustment config keeps its defaults.
                    var sysSettings = await _dbContext.AcWelroNiaSysSettings.FirstOrDefaultAsync(p => p.AcWelroNiaConnectionID == request.ConnectionID);
                    if (sysSettings != null)
                    {
                        response.GalsaroStockAdjustmentConfig.AcDYMLocationID = sysSettings.StockAdjustmentLocationID;
                        // Unset retry hours, minutes and count each become 0.
                        response.GalsaroStockAdjustmentConfig.AcDYM_RetryHours = sysSettings.StockAdjustmentRetryHours ?? 0;
                        response.GalsaroStockAdjustmentConfig.AcDYM_RetryMinutes = sysSettings.StockAdjustmentRetryMinutes ?? 0;
                        response.GalsaroStockAdjustmentConfig.AcDYM_RetryCount = sysSettings.StockAdjustmentRetryCount ?? 0;
                    }
                    // The connection string is taken from configuration, not from the connection
                    // row, so every connection reports the same one.
                    response.ConnectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                    // AcGalsaroConfigurationID is a string; when it does not parse as a Guid no
                    // lookup is made and the Galsaro string stays unset.
                    var galsaroConfiguration = Guid.TryParse(response.CurrentConnection.AcGalsaroConfigurationID, out var galsaroConfigurationID) ? await _dbContext.AcGalsaroConfigurations.FirstOrDefaultAsync(p => p.ID == galsaroConfigurationID) : null;
                    // The stored value goes through EncryptionService.DecodeFromBase64 only when
                    // the configuration row exists and its GalsaroConStr is non-empty.
                    if (!string.IsNullOrEmpty(galsaroConfiguration?.GalsaroConStr))
                        response.GalsaRoConnectionString = EncryptionService.DecodeFromBase64(galsaroConfiguration.GalsaroConStr);
                }
                // The message is set on every failed setup, including when no ConnectionID was
                // given and the tables are empty.
                if (!response.IsWelroNiaSetup)
                    response.Message = Resource.WelroNia_SetupInvalid_or_SetupNotFound_Message;
                
                return response;
            }
            catch (Exception ex)
            {
                throw;
            }
        }

        /// <summary>
        /// Syncs the connection's settings from its ERP (DYM_SyncSysSettings). Without
        /// IsForceStructureSync, a connection whose settings were synced before (ModifiedOn set) is
        /// left as it is. A database error comes back as a failed response.
        /// </summary>
        public async Task<SyncResponseWelroNia> SyncUpload(SyncUploadCommand request)
        {
            // The settings row is required before any database work; without it the result is a
            // failure and the stored procedure is never called.
            var sysSettings = await _dbContext.AcWelroNiaSysSettings.FirstOrDefaultAsync(p => p.AcWelroNiaConnectionID == request.ConnectionID);
            if (sysSettings == null)
                return new SyncResponseWelroNia { IsSuccess = false, ErrorMessage = Resource.WelroNia_SetupInvalid_or_SetupNotFound_Message };
            // Example: a row with ModifiedOn set and IsForceStructureSync false returns success
            // with SkipCount 1 and makes no call; forcing the sync, or a row never modified, goes
            // on to the procedure.
            if (!request.IsForceStructureSync && sysSettings.ModifiedOn != null)
                return new SyncResponseWelroNia { IsSuccess = true, SkipCount = 1 };

            try
            {
                // Opens its own connection rather than using the Connection property, so the sync
                // runs outside any transaction the caller holds, and the connection is closed when
                // the method returns.
                using var connection = new SqlConnection(_configuration.GetConnectionString("MultiTenantSharedDbConnection"));
                await connection.OpenAsync();
                // The procedure may run up to 600 seconds before the command times out, against
                // the SqlClient default of 30.
                using var command = new SqlCommand("DYM_SyncSysSettings", connection) { CommandType = CommandType.StoredProcedure, CommandTimeout = 600 };
                command.Parameters.AddWithValue("@ConnectionID", request.ConnectionID);
                command.Parameters.AddWithValue("@WelroNiaSysSettingID", sysSettings.AcWelroNiaSysSettingID);
                await command.ExecuteNonQueryAsync();
                // SyncDateTime is local server time from DateTime.Now.
                return new SyncResponseWelroNia { IsSuccess = true, SuccessCount = 1, Method = "DYM_SyncSysSettings", SyncDateTime = DateTime.Now };
            }
            catch (SqlException ex)
            {
                // Only SqlException becomes a failed response; any other exception type propagates
                // to the caller.
                return new SyncResponseWelroNia { IsSuccess = false, FailedCount = 1, ErrorMessage = ex.Message, Method = "DYM_SyncSysSettings" };
            }
        }

        /// <summary>
        /// The same check for the given connection, whatever the command names.
        /// </summary>
        public Task<CheckWelroNiaSetupResponse> CheckWelroNiaSetup(CheckWelroNiaSetupCommand request, string connectionID)
        {
            // Overwrites ConnectionID on the caller's own request object, so the caller sees the
            // new value after the call.
            request.ConnectionID = connectionID;
            return CheckWelroNiaSetup(request);
        }

        /// <summary>
        /// Gets the next post document number for a connection, location and document type from the
        /// WelroNia_GenerateSysDocNo procedure. The connection must already be open. When the
        /// caller passes a transaction, the procedure runs inside it and the caller owns the
        /// commit; otherwise a local transaction is started, committed after the call and disposed
        /// on return.
        /// </summary>
        public async Task<string> GenerateNewPostDocumentNo(SqlConnection connection, string connectionID, string locationID, string type, SqlTransaction? transaction = null)
        {
            if (transaction is null)
            {
                // A SqlConnection allows only one local transaction at a time, so calling without
                // a transaction while the connection already has one makes BeginTransaction throw.
                // If the procedure fails, the commit is skipped and disposing the uncommitted
                // transaction rolls it back.
                using var transaction2 = connection.BeginTransaction();
                return await ExecuteGeneratePostDocumentNo(connection, transaction2, connectionID, locationID, type, true);
            }

            // needCommit is false here, so the caller's transaction stays open for the rest of its
            // work.
            return await ExecuteGeneratePostDocumentNo(connection, transaction, connectionID, locationID, type, false);
        }

        /// <summary>
        /// Reports whether a post number is already in use for a connection and document type;
        /// ExecuteCheckPostDocumenNoExists decides the table and the answer on failure.
        /// </summary>
        public async Task<bool> CheckPostDocumenNoExists(SqlConnection connection, string postDocumentID, string connectionID, string type, SqlTransaction? transaction = null)
        {
            if (transaction is null)
            {
                // This local transaction is never committed: the check only reads, so disposing it
                // uncommitted loses no changes. As with number generation, this throws if the
                // connection already has an open transaction that was not passed in.
                using var transaction2 = connection.BeginTransaction();
                return await ExecuteCheckPostDocumenNoExists(connection, transaction2, postDocumentID, connectionID, type);
            }

            return await ExecuteCheckPostDocumenNoExists(connection, transaction, postDocumentID, connectionID, type);
        }

        /// <summary>
        /// Appends a summary of the documents the detail lines were matched from. The list's
        /// element type is chosen from its first element, out of seven detail types; a list of any
        /// other type returns the remark unchanged. A line counts only when IsMatch is true and
        /// both MatchType and MatchDocumentNo are non-empty.
        /// </summary>
        public string BuildMatchingRemark(string originalRemark, List<object>? detailsList)
        {

            // Null or empty lists return the remark as given, before any type test.
            if (detailsList == null || detailsList.Count == 0)
            {
                return originalRemark;
            }

            const string prefix = "Import From";
            const string separator = " | ";

            const string separator2 = ",";
            List<CommonMatchingDoc> matchingDocs = new List<CommonMatchingDoc>();
            string stringResult = "";

            List<string> importInfos;

            // Every element must be of the first element's type, since Cast to that type throws
            // InvalidCastException on any other.
            var firstItem = detailsList.Cast<object>().ToList().First();
            if (firstItem is CreateStockTransferD)
            {
                var standardItems = detailsList.Cast<CreateStockTransferD>().ToList();

                // Grouping on type and number merges lines that share a matched document. OrderBy
                // is stable, so the numbers within one type keep the order in which they first
                // appear.
                matchingDocs = standardItems
                    .Where(d => !string.IsNullOrEmpty(d.MatchDocumentNo) &&
                                !string.IsNullOrEmpty(d.MatchType) &&
                                d.IsMatch)
                    .GroupBy(d => new { d.MatchType, d.MatchDocumentNo })
                    .Select(g => new CommonMatchingDoc
                    {
                        MatchingDocMID = g.Key.MatchDocumentNo,
                        MatchingDocType = g.Key.MatchType
                    })
                    .OrderBy(x => x.MatchingDocType)   // sort by type first
                    .ToList();
            }
            else if (firstItem is CreateCusDeliveryOrderD)
            {
                var standardItems = detailsList.Cast<CreateCusDeliveryOrderD>().ToList();

                matchingDocs = standardItems
                    .Where(d => !string.IsNullOrEmpty(d.MatchDocumentNo) &&
                                !string.IsNullOrEmpty(d.MatchType) &&
                                d.IsMatch)
                    .GroupBy(d => new { d.MatchType, d.MatchDocumentNo })
                    .Select(g => new CommonMatchingDoc
                    {
                        MatchingDocMID = g.Key.MatchDocumentNo,
                        MatchingDocType = g.Key.MatchType
                    })
                    .OrderBy(x => x.MatchingDocType)   // sort by type first
                    .ToList();
            }
            else if (firstItem is CreateStockTransitD)
            {
                var standardItems = detailsList.Cast<CreateStockTransitD>().ToList();

                matchingDocs = standardItems
                    .Where(d => !string.IsNullOrEmpty(d.MatchDocumentNo) &&
                                !string.IsNullOrEmpty(d.MatchType) &&
                                d.IsMatch)
                    .GroupBy(d => new { d.MatchType, d.MatchDocumentNo })
                    .Select(g => new CommonMatchingDoc
                    {
                        MatchingDocMID = g.Key.MatchDocumentNo,
                        MatchingDocType = g.Key.MatchType
                    })
                    .OrderBy(x => x.MatchingDocType)   // sort by type first
                    .ToList();
            }
            else if (firstItem is CreateSupGoodsReceiveNoteD)
            {
                var standardItems = detailsList.Cast<CreateSupGoodsReceiveNoteD>().ToList();

                matchingDocs = standardItems
                    .Where(d => !string.IsNullOrEmpty(d.MatchDocumentNo) &&
                                !string.IsNullOrEmpty(d.MatchType) &&
                                d.IsMatch)
                    .GroupBy(d => new { d.MatchType, d.MatchDocumentNo })
                    .Select(g => new CommonMatchingDoc
                    {
                        MatchingDocMID = g.Key.MatchDocumentNo,
                        MatchingDocType = g.Key.MatchType
                    })
                    .OrderBy(x => x.MatchingDocType)   // sort by type first
                    .ToList();

            }
            else if (firstItem is CreateSupGoodsReceiveRecordD)
            {
                var standardItems = detailsList.Cast<CreateSupGoodsReceiveRecordD>().ToList();

                matchingDocs = standardItems
                    .Where(d => !string.IsNullOrEmpty(d.MatchDocumentNo) &&
                                !string.IsNullOrEmpty(d.MatchType) &&
                                d.IsMatch)
                    .GroupBy(d => new { d.MatchType, d.MatchDocumentNo })
                    .Select(g => new CommonMatchingDoc
                    {
                        MatchingDocMID = g.Key.MatchDocumentNo,
                        MatchingDocType = g.Key.MatchType
                    })
                    .OrderBy(x => x.MatchingDocType)   // sort by type first
                    .ToList();
            }
            else if (firstItem is CreateSupGoodsReturnNoteD)
            {
                var standardItems = detailsList.Cast<CreateSupGoodsReturnNoteD>().ToList();

                matchingDocs = standardItems
                    .Where(d => !string.IsNullOrEmpty(d.MatchDocumentNo) &&
                                !string.IsNullOrEmpty(d.MatchType) &&
                                d.IsMatch)
                    .GroupBy(d => new { d.MatchType, d.MatchDocumentNo })
                    .Select(g => new CommonMatchingDoc
                    {
                        MatchingDocMID = g.Key.MatchDocumentNo,
                        MatchingDocType = g.Key.MatchType
                    })
                    .OrderBy(x => x.MatchingDocType)   // sort by type first
                    .ToList();
            }
            else if (firstItem is CreateSupPurchaseOrderD)
            {
                var standardItems = detailsList.Cast<CreateSupPurchaseOrderD>().ToList();

                matchingDocs = standardItems
                    .Where(d => !string.IsNullOrEmpty(d.MatchDocumentNo) &&
                                !string.IsNullOrEmpty(d.MatchType) &&
                                d.IsMatch)
                    .GroupBy(d => new { d.MatchType, d.MatchDocumentNo })
                    .Select(g => new CommonMatchingDoc
                    {
                        MatchingDocMID = g.Key.MatchDocumentNo,
                        MatchingDocType = g.Key.MatchType
                    })
                    .OrderBy(x => x.MatchingDocType)   // sort by type first
                    .ToList();
            }



            // Empty when no line qualified or the first element's type is not one of the seven.
            if (!matchingDocs.Any())
            {
                return originalRemark;
            }
            // Worked example: qualifying lines (PO, P1), (PO, P1), (GRN, G1), (PO, P2) become
            // three docs ordered GRN G1, PO P1, PO P2. These then give the parts "Import From GRN
            // (G1)" and "Import From PO (P1 | P2)".
            importInfos = matchingDocs
                .GroupBy(doc => doc.MatchingDocType)
                .Select(group => $"{prefix} {group.Key} ({string.Join(separator, group.Select(g => g.MatchingDocMID))})")
                .ToList();

            // Parts are joined by a bare comma with no space, giving "Import From GRN (G1),Import
            // From PO (P1 | P2)".
            stringResult = string.Join(separator2, importInfos);


            // Check if there are any matching documents (non-null, non-empty)
            if (stringResult.IsNullOrEmpty())
            {
                return originalRemark;
            }

            // One space separates the remark from the summary; a null remark concatenates as
            // empty, so the result then starts with that space.
            return originalRemark + " " + stringResult;
        }

        private async Task<string> ExecuteGeneratePostDocumentNo(SqlConnection connection, SqlTransaction transaction, string connectionID, string locationID, string type, bool needCommit)
        {
            try
            {
                using var command = new SqlCommand("WelroNia_GenerateSysDocNo", connection, transaction);
                command.CommandType = CommandType.StoredProcedure;

                command.Parameters.AddWithValue("@ConnectionID", connectionID);
                command.Parameters.AddWithValue("@LocationID", locationID);
                command.Parameters.AddWithValue("@DocType", type);

                // The output is declared as VarChar(20) and is read back through this parameter
                // object after the call.
                var outputParam = new SqlParameter("@PostDocumentNo", SqlDbType.VarChar, 20)
                {
                    Direction = ParameterDirection.Output
                };
                command.Parameters.Add(outputParam);

                await command.ExecuteNonQueryAsync();

                // The commit comes after the procedure returns without error, so a failed call
                // leaves the locally started transaction uncommitted.
                if (needCommit)
                {
                    await transaction.CommitAsync();
                }

                // If the procedure leaves the output unset, the value is DBNull, and its ToString
                // gives an empty string.
                return outputParam.Value.ToString();
            }
            catch (Exception ex)
            {
                // Any failure, including a failed commit, gives an empty string rather than an
                // exception, so an empty result is the only sign that no number was produced.
                return "";
            }
        }

        /// <summary>
        /// Maps the document type to the master table that holds its post numbers, then counts rows
        /// with that PostMID for the connection. The query runs on the given connection and
        /// transaction, so rows written earlier in the same transaction are counted.
        /// </summary>
        public async Task<bool> ExecuteCheckPostDocumenNoExists(SqlConnection connection, SqlTransaction transaction, string postDocumentID, string connectionID, string type)
        {
            try
            {
                string sqlQuery = "";
                // Types are matched as exact, case-sensitive strings. Each APPROVAL variant shares
                // its base type's table; for example, "PURCHASE ORDER APPROVAL" is looked up in
                // AcWelroNiaSupPurchaseOrderM.
                if (type == "STOCK ADJUSTMENT" || type == "STOCK ADJUSTMENT APPROVAL")
                {
                    sqlQuery = "SELECT COUNT(1) FROM AcWelroNiaStockAdjustmentM WHERE PostMID = @PostDocumentNo AND AcWelroNiaConnectionID = @ConnectionID";
                }
                else if (type == "STOCK TAKE")
                {
                    sqlQuery = "SELECT COUNT(1) FROM AcWelroNiaStockTakeM WHERE PostMID = @PostDocumentNo AND AcWelroNiaConnectionID = @ConnectionID";
                }
                else if (type == "STOCK TAKE CYCLE")
                {
                    sqlQuery = "SELECT COUNT(1) FROM AcWelroNiaStockTakeCycle WHERE PostMID = @PostDocumentNo AND AcWelroNiaConnectionID = @ConnectionID";
                }
                else if (type == "STOCK TRANSFER")
                {
                    sqlQuery = "SELECT COUNT(1) FROM AcWelroNiaStockTransferM WHERE PostMID = @PostDocumentNo AND AcWelroNiaConnectionID = @ConnectionID";
                }
                else if (type == "STOCK TRANSIT")
                {
                    sqlQuery = "SELECT COUNT(1) FROM AcWelroNiaStockTransitM WHERE PostMID = @PostDocumentNo AND AcWelroNiaConnectionID = @ConnectionID";
                }
                else if (type == "GOOD RECEIVE NOTE" || type == "GOOD RECEIVE NOTE APPROVAL")
                {
                    sqlQuery = "SELECT COUNT(1) FROM AcWelroNiaSupGoodsReceiveNoteM WHERE PostMID = @PostDocumentNo AND AcWelroNiaConnectionID = @ConnectionID";
                }
                else if (type == "GOOD RETURN NOTE" || type == "GOOD RETURN NOTE APPROVAL")
                {
                    sqlQuery = "SELECT COUNT(1) FROM AcWelroNiaSupGoodsReturnNoteM WHERE PostMID = @PostDocumentNo AND AcWelroNiaConnectionID = @ConnectionID";
                }
                else if (type == "GOOD RECEIVE RECORD")
                {
                    sqlQuery = "SELECT COUNT(1) FROM AcWelroNiaSupGoodsReceiveRecordM WHERE PostMID = @PostDocumentNo AND AcWelroNiaConnectionID = @ConnectionID";
                }
                else if (type == "PURCHASE ORDER" || type == "PURCHASE ORDER APPROVAL")
                {
                    sqlQuery = "SELECT COUNT(1) FROM AcWelroNiaSupPurchaseOrderM WHERE PostMID = @PostDocumentNo AND AcWelroNiaConnectionID = @ConnectionID";
                }
                else if (type == "PO REQUISITION")
                {
                    sqlQuery = "SELECT COUNT(1) FROM AcWelroNiaSupPurchaseReqM WHERE PostMID = @PostDocumentNo AND AcWelroNiaConnectionID = @ConnectionID";
                }
                else if (type == "DELIVERY ORDER" || type == "DELIVERY ORDER APPROVAL")
                {
                    sqlQuery = "SELECT COUNT(1) FROM AcWelroNiaCusDeliveryOrderM WHERE PostMID = @PostDocumentNo AND AcWelroNiaConnectionID = @ConnectionID";
                }
                else
                {
                    // An unknown type answers true, the same as a number already taken, without
                    // any query.
                    return true;
                }

                if (!sqlQuery.IsNullOrEmpty())
                {
                    using var command = new SqlCommand(sqlQuery, connection, transaction);
                    command.Parameters.AddWithValue("@PostDocumentNo", postDocumentID);
                    command.Parameters.AddWithValue("@ConnectionID", connectionID);

                    // COUNT(1) returns an int, so the scalar unboxes directly; any count above
                    // zero means the number is in use.
                    int count = (int)await command.ExecuteScalarAsync();
                    return count > 0;
                }
            }
            catch (Exception ex)
            {
                // A failed query also answers true, so true means either taken or not confirmed
                // free.
                return true;
            }

            return true;
        }

        /// <summary>
        /// Copies a permission and, recursively, its children into PermissionItem form, with
        /// children sorted by Name. The counter is incremented before the test, so maxParentCount
        /// is the number of levels built. With 2, the given permission and its direct children are
        /// built, and those children get no Permissions list.
        /// </summary>
        private PermissionItem GetPermissionItem(ApplicationPermission permission, int maxParentCount, int currentParentCount = 0)
        {
            currentParentCount++;
            var permissionItem = new PermissionItem
            {
                Id = permission.Id,
                Name = permission.Name,
                ParentId = permission.ParentId,
                IsRoot = permission.Parent == null,
                HasChildren = permission.Permissions.Any(),
                IsCustomPermission = permission.IsCustomPermission
            };

            // HasChildren comes from the source permission, so an item cut off by the depth limit
            // can report children while its Permissions list is left unfilled.
            if (currentParentCount < maxParentCount)
            {
                permissionItem.Permissions = permission.Permissions
                    .Select(p => GetPermissionItem(p, maxParentCount, currentParentCount))
                    .OrderBy(p => p.Name)
                    .ToList();
            }

            return permissionItem;
        }

        /// <summary>
        /// Returns the token from the current request's Authorization header without the "Bearer "
        /// prefix. The prefix test is case-sensitive and needs exactly one space. Any other scheme,
        /// a missing header or no HttpContext gives null. Nothing is awaited, so the result is
        /// wrapped in a completed task.
        /// </summary>
        public Task<string?> GetLatestAccessToken()
        {
            string? authorization = _httpContextAccessor.HttpContext?.Request.Headers.Authorization;
            return Task.FromResult(authorization != null && authorization.StartsWith("Bearer ") ? authorization["Bearer ".Length..] : null);
        }

        /// <summary>
        /// Backing field for Connection; created on first use and held by this instance until
        /// Dispose.
        /// </summary>
        private SqlConnection? _connection;

        /// <summary>
        /// An open connection to the database that keeps the WelroNia documents, shared by the calls
        /// of one request.
        /// </summary>
        public System.Data.Common.DbConnection Connection
        {
            get
            {
                // Created once per service instance; later reads return the same object.
                _connection ??= new SqlConnection(_configuration.GetConnectionString("MultiTenantSharedDbConnection"));
                // A connection that is not open is opened again synchronously on the next read
                // rather than replaced.
                if (_connection.State != ConnectionState.Open)
                    _connection.Open();
                return _connection;
            }
        }

        /// <summary>
        /// The post number an edit keeps on the stock take it edits; empty when none.
        /// </summary>
        public string LicenseNo { get; set; } = string.Empty;

        /// <summary>
        /// Disposes only the lazily created connection; nothing happens when Connection was never
        /// read.
        /// </summary>
        public void Dispose() => _connection?.Dispose();

        /// <summary>
        /// Static, so every instance in the process shares these locks. Each key gets its own
        /// semaphore on first use, and none is ever removed, so the table grows with the number of
        /// distinct keys.
        /// </summary>
        private static readonly ConcurrentDictionary<string, SemaphoreSlim> locks = new();

        /// <summary>
        /// Waits until no other holder has the key, then returns an object whose Dispose releases
        /// it; the caller must dispose it exactly once. The lock is not re-entrant: acquiring the
        /// same key again before releasing waits forever.
        /// </summary>
        public async Task<IDisposable> AcquireLockAsync(string key)
        {
            // Under a race GetOrAdd may run the factory twice, but only one semaphore is stored
            // and returned to all callers.
            var semaphore = locks.GetOrAdd(key, _ => new SemaphoreSlim(1, 1));
            // The wait has no timeout or cancellation token.
            await semaphore.WaitAsync();
            return new LockReleaser(semaphore);
        }

        private sealed class LockReleaser(SemaphoreSlim semaphore) : IDisposable
        {
            /// <summary>
            /// A second Dispose would release a semaphore whose count is already at its maximum of
            /// 1, which throws SemaphoreFullException.
            /// </summary>
            public void Dispose() => semaphore.Release();
        }

        private async Task<int> GetPermissionsMaxParentCount()
        {
            // Counts the distinct ParentId values among all permissions in the database.
            return await _dbContext.ApplicationPermissions.Select(p => p.ParentId).Distinct().CountAsync();
        }

        /// <summary>
        /// True when a row of the AcDYM table has the given ID; the key column is the table name
        /// followed by "ID" (AcDYMUOM → AcDYMUOMID).
        /// </summary>
        public async Task<bool> CheckIDExistsAsync(SqlConnection connection, string tableName, string id)
        {
            // The table name goes into the SQL text inside brackets, with "ID" appended for the
            // key column; only the ID value is a parameter. NOLOCK lets the count read uncommitted
            // rows without taking shared locks.
            using var command = new SqlCommand($"SELECT COUNT(1) FROM [{tableName}] WITH (NOLOCK) WHERE [{tableName}ID] = @ID", connection);
            command.Parameters.AddWithValue("@ID", id);
            // The command gets no transaction, so calling this on a connection with a pending
            // local transaction makes SqlClient throw.
            int count = (int)await command.ExecuteScalarAsync();
            return count > 0;
        }

        /// <summary>
        /// Updates a stored stock take's header totals, remark and status. Returns null when done, or
        /// the failure response when no header has that ID.
        /// </summary>
        /// <param name="totalQuantity">The header keeps no quantity total: the edited quantity is the
        /// lines' own.</param>
        public Task<ExecResponseWelroNia?> EditExistingStockTakeWithTotals(string documentMID, int totalItem, decimal totalQuantity, string? remark, int status)
            => EditExistingStockTakeWithTotals(documentMID, totalItem, remark, status);

        public async Task<ExecResponseWelroNia?> EditExistingStockTakeWithTotals(string documentMID, int totalItem, string? remark, int status)
        {
            // The header is loaded through the tracked context, so SaveChangesAsync saves the
            // changes made below.
            var stockTakeM = await _dbContext.AcWelroNiaStockTakeM.FirstOrDefaultAsync(p => p.AcWelroNiaStockTakeMID == documentMID);
            // A missing header returns a failure with Status "4" and NOT FOUND instead of
            // throwing.
            if (stockTakeM == null)
                return new ExecResponseWelroNia { DocumentMID = documentMID, Status = "4", IsSuccess = false, StatusDescription = "NOT FOUND" };

            stockTakeM.TotalItem = totalItem;
            // LicenseNo, set on this instance beforehand, replaces PostMID only when non-empty;
            // otherwise the stored post number stays.
            if (!string.IsNullOrEmpty(LicenseNo))
                stockTakeM.PostMID = LicenseNo;
            stockTakeM.Remark = remark;
            stockTakeM.Status = status;
            // ModifiedOn is local server time; ModifiedBy is the current request's user, read
            // through the accessor.
            stockTakeM.ModifiedOn = DateTime.Now;
            stockTakeM.ModifiedBy = _httpContextAccessor.GetUserId();
            // SaveChangesAsync writes every pending change tracked by the context, not only this
            // header.
            await _dbContext.SaveChangesAsync();
            // Null signals success, so a non-null result means the edit failed.
            return null;
        }
    }
}
