/*
 * Links a company in a configured database to WelroNia. The handler checks the request against the
 * application context, then writes the data in three phases on the shared multi-tenant connection
 * string. First it looks up the configuration, refuses a company that is already linked, and reads
 * a database name from the configuration's decoded connection string. Next it inserts a connection
 * row and a settings row in one SQL transaction, and then it runs two stored procedures, each in
 * its own scope. Any phase that fails returns a server error at once, and the work of earlier
 * phases stays committed.
 */
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.AppResources;
using JalreTro.Domain.Entities;
using JalreTro.Domain.Entities.WelroNia;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using Microsoft.Data.SqlClient;
using System.Data.Common;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup
{
    /// <summary>
    /// Handles CreateSysSetupCommand by linking a company in a configured database to WelroNia. It
    /// writes one connection row and one settings row, then runs two stored procedures keyed by the
    /// new IDs.
    /// </summary>
    public class CreateSysSetupHandler : IRequestHandler<CreateSysSetupCommand, Envelope<CommonResponse>>
    {
        /// <summary>
        /// Used only to read the current user's ID, which is stamped as CreatedBy on both new rows.
        /// </summary>
        private readonly IHttpContextAccessor _httpContextAccessor;
        /// <summary>
        /// Used only for the two read-only lookups, both with AsNoTracking. Every write goes
        /// through raw SqlConnection commands instead of this context.
        /// </summary>
        private readonly IApplicationDbContext _dbContext;
        /// <summary>
        /// Only the catch blocks of the three write phases log here. Validation failures, the
        /// rollback path inside the insert phase and the final catch return without logging.
        /// </summary>
        private readonly ExceptionLogService _exceptionLogService;
        /// <summary>
        /// Supplies the "MultiTenantSharedDbConnection" string. All three write phases open their
        /// own SqlConnection from it.
        /// </summary>
        private readonly IConfiguration _configuration;

        /// <summary>
        /// Only stores the four dependencies; no work happens until Handle runs.
        /// </summary>
        public CreateSysSetupHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            _httpContextAccessor = httpContextAccessor;
            _dbContext = dbContext;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }
        /// <summary>
        /// Runs in a fixed order: validate, build both rows in memory, insert them, generate the
        /// document number list, then sync settings. Expected problems become BadRequest results,
        /// and failures become ServerError results. Nothing is rethrown, so callers always get an
        /// envelope.
        /// </summary>
        public async Task<Envelope<CommonResponse>> Handle(CreateSysSetupCommand request, CancellationToken cancellationToken)
        {
            // Used only to pull the database name out of the decoded configuration string.
            var objectHelper = new ObjectHelper();
            // Read once, so both rows carry the same CreatedBy value.
            var userId = _httpContextAccessor.GetUserId();
            try
            {
                // The configuration ID is compared as its string form. The request value must
                // match that text exactly, because no case folding is applied here.
                var galsaroConfiguration = await _dbContext.AcGalsaroConfigurations
                    .Where(c => c.ID.ToString() == request.GalsaRoConfigurationID)
                    .AsNoTracking()
                    .FirstOrDefaultAsync();
                // An unknown configuration stops the request before anything is written.
                if (galsaroConfiguration == null)
                {
                    return Envelope<CommonResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.Company_GalsaroConfigurationID));
                }
                // Duplicate check on the pair of configuration and company. The company ID is
                // upper-cased on both sides, so "abc" and "ABC" count as the same company. The
                // configuration ID is compared as plain text.
                var connection = await _dbContext.AcWelroNiaConnections
                    .Where(c => c.AcGalsaroConfigurationID == request.GalsaRoConfigurationID && c.AcDYMCompanyID.ToUpper() == request.CompanyID.ToUpper())
                    .AsNoTracking()
                    .FirstOrDefaultAsync();
                // Reports both IDs in the message so the caller can see which pair already exists.
                if (connection != null)
                {
                    return Envelope<CommonResponse>.Result.BadRequest(string.Format(Resource.Item_IsExist, string.Format(Resource.Item_ContainA, Resource.WelroNia_DBConnection, $"{Resource.Company_GalsaroConfigurationID} {request.GalsaRoConfigurationID}, {Resource.Company_CompanyID} {request.CompanyID}")));
                }
                // The stored string is Base64 text. It is decoded here only so the database name
                // can be read from it, and the decoded value is not stored.
                string decodedGalsaroConStr = EncryptionService.DecodeFromBase64(galsaroConfiguration.GalsaroConStr);
                string databaseName = objectHelper.getDatabaseNameFromGalsaroConStr(decodedGalsaroConStr);
                // Without a database name the connection row would have no GalsaroName, so the
                // request is refused before anything is written.
                if (string.IsNullOrEmpty(databaseName))
                {
                    return Envelope<CommonResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.Company_Database_Name));
                }
                // The new ID is generated in code rather than by the database. The settings row
                // and both stored procedures can therefore use it before or without any round
                // trip.
                var newConnection = new AcWelroNiaConnections()
                {
                    AcWelroNiaConnectionID = Guid.NewGuid().ToString(),
                    AcDYMCompanyID = request.CompanyID,
                    AcGalsaroConfigurationID = request.GalsaRoConfigurationID,
                    GalsaroName = databaseName,
                    Enabled = true,
                    CreatedBy = userId,
                    CreatedOn = DateTime.UtcNow
                };
                // Links to the connection through the ID generated just above. The request fields
                // are copied as they are, but the five approval flags, location control and
                // department stock control are always written as false, whatever the request
                // holds.
                var newSysSettings = new AcWelroNiaSysSettings()
                {
                    AcWelroNiaSysSettingID = Guid.NewGuid().ToString(),
                    AcWelroNiaConnectionID = newConnection.AcWelroNiaConnectionID,
                    IsStockTakePostAsHold = request.IsStockTakePostAsHold,
                    IsEnableStockTakeProcess = request.IsEnableStockTakeProcess,
                    IsStockTakeProcessAsHold = request.IsStockTakeProcessAsHold,
                    IsStockTakeProcessMultiUOMOnly = request.IsStockTakeProcessMultiUOMOnly,
                    StockTakeUDGroup = request.StockTakeUDGroup,
                    SupPOReqUDGroup = request.SupPOReqUDGroup,
                    StockTakeUDGClosingTime = request.StockTakeUDGClosingTime,
                    SupPOReqUDGClosingTime = request.SupPOReqUDGClosingTime,
                    IsEnableStockTakeUDGClosingTime = request.IsEnableStockTakeUDGClosingTime,
                    IsEnableSupPOReqUDGClosingTime = request.IsEnableSupPOReqUDGClosingTime,
                    IsCombineMultiStockBarcode = request.IsCombineMultiStockBarcode,
                    IsEnforceGReceiveRToGReceiveN = request.IsEnforceGReceiveRToGReceiveN,

                    IsEnableStockAdjustmentClosingTime = request.IsEnableStockAdjustmentClosingTime,
                    IsEnableStockTransferClosingTime = request.IsEnableStockTransferClosingTime,
                    IsEnableStockTransitClosingTime = request.IsEnableStockTransitClosingTime,
                    StockAdjustmentClosingTime = request.StockAdjustmentClosingTime,
                    StockTransferClosingTime = request.StockTransferClosingTime,
                    StockTransitClosingTime = request.StockTransitClosingTime,

                    IsEnableStockTakeCycleProcess = request.IsEnableStockTakeCycleProcess,
                    IsStockTakeCycleProcessAsHold = request.IsStockTakeCycleProcessAsHold,
                    IsStockTakeCycleProcessMultiUOMOnly = request.IsStockTakeCycleProcessMultiUOMOnly,

                    IsDeliveryOrderApproval = false,
                    IsGoodsReceiveNoteApproval = false,
                    IsGoodsReturnNoteApproval = false,
                    IsPurchaseOrderApproval = false,
                    IsStockAdjustmentApproval = false,
                    IsEnableLocationControl = false,
                    IsEnableStockControlByStockDepartment = false,
                    CreatedBy = userId,
                    CreatedOn = DateTime.UtcNow
                };

                // Read once and reused by all three phases, each of which opens and closes its own
                // connection.
                string connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                try
                {
                    // Phase one gets its own new scope with a two-minute timeout. Async flow is
                    // enabled so the ambient transaction follows the awaits below onto other
                    // threads.
                    using (var tranScope = new TransactionScope(TransactionScopeOption.RequiresNew,
                        new TransactionOptions
                        {
                            IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                            Timeout = TimeSpan.FromMinutes(2)
                        },
                        TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                        {
                            // Opened synchronously inside the scope, before the explicit
                            // transaction begins.
                            sqlConnection.Open();
                            // A single transaction shared by both inserts, so either both rows
                            // exist or neither does.
                            using (var transaction = sqlConnection.BeginTransaction())
                            {
                                try
                                {
                                    // The connection row goes in first because the settings row
                                    // carries its ID.
                                    await InsertWelroNiaConnection(sqlConnection, transaction, newConnection);
                                    await InsertWelroNiaSetup(sqlConnection, transaction, newSysSettings);
                                    await transaction.CommitAsync();
                                }
                                catch (Exception ex)
                                {
                                    // A failure is rolled back and returned here, inside the scope
                                    // and without Complete, so the outer catch and its logging do
                                    // not run for it. The message includes the settings ID that
                                    // was not saved.
                                    await transaction.RollbackAsync();
                                    return Envelope<CommonResponse>.Result.ServerError("Error Create Document " + newSysSettings.AcWelroNiaSysSettingID + ": " + ex.Message);
                                }
                            }
                            // Reached only after a successful commit. Complete marks the scope as
                            // done, so disposing it does not roll back.
                            sqlConnection.Close();
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A failure in this block is logged and returned, and the steps below do
                    // not run.
                    await _exceptionLogService.LogExceptionError("Sync Sys Settings", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    return Envelope<CommonResponse>.Result.ServerError(ex.Message);
                }

                // Each routine runs in its own new scope, so a failure in one does not undo the
                // inserts. A failure is logged and answered as a server error, and the steps after
                // it do not run.
                try
                {
                    // Phase two has a new scope with a one-minute timeout. It runs only after both
                    // rows have been committed.
                    using (var tranScope = new TransactionScope(TransactionScopeOption.RequiresNew, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(1) }, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                        {
                            sqlConnection.Open();
                            // Stored procedure called with the new connection ID and the company
                            // ID exactly as the request sent it, without upper-casing.
                            string sql = "WelroNia_GenSysDocNoList";
                            using (SqlCommand command = new SqlCommand(sql, sqlConnection))
                            {
                                // Allows the procedure up to 600 seconds, separate from the
                                // scope's own timeout.
                                command.CommandTimeout = 600;
                                command.CommandType = System.Data.CommandType.StoredProcedure;
                                command.Parameters.AddWithValue("@ConnectionID", newConnection.AcWelroNiaConnectionID);
                                command.Parameters.AddWithValue("@CompanyID", newConnection.AcDYMCompanyID);
                                var result = await command.ExecuteNonQueryAsync();
                            }
                            sqlConnection.Close();
                            // If the procedure throws, this line is skipped, the scope is disposed
                            // without completion, and its work is rolled back. The rows from phase
                            // one remain.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logged under "CreateSysDocNoList". The sync procedure below is never
                    // reached, so the caller must deal with a linked company whose settings were
                    // not synced.
                    await _exceptionLogService.LogExceptionError("CreateSysDocNoList", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    return Envelope<CommonResponse>.Result.ServerError(ex.Message);
                }

                try
                {
                    // Phase three runs only when phase two has completed, again in a new
                    // one-minute scope.
                    using (var tranScope = new TransactionScope(TransactionScopeOption.RequiresNew, new TransactionOptions { IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted, Timeout = TimeSpan.FromMinutes(1) }, TransactionScopeAsyncFlowOption.Enabled))
                    {
                        using (SqlConnection sqlConnection = new SqlConnection(connectionString))
                        {
                            sqlConnection.Open();
                            // Takes the connection ID and settings ID from the settings row, which
                            // are the same IDs phase one inserted.
                            string sql = "DYM_SyncSysSettings";
                            using (SqlCommand command = new SqlCommand(sql, sqlConnection))
                            {
                                command.CommandTimeout = 600;
                                command.CommandType = System.Data.CommandType.StoredProcedure;
                                command.Parameters.AddWithValue("@ConnectionID", newSysSettings.AcWelroNiaConnectionID);
                                command.Parameters.AddWithValue("@WelroNiaSysSettingID", newSysSettings.AcWelroNiaSysSettingID);
                                var result = await command.ExecuteNonQueryAsync();
                            }
                            sqlConnection.Close();
                            // As in phase two, a failure skips Complete, so only this procedure's
                            // work is undone.
                            tranScope.Complete();
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Logged under "UpdateGalsaroSysSetting". When this phase fails, the rows and
                    // the document number list from the earlier phases are left in place.
                    await _exceptionLogService.LogExceptionError("UpdateGalsaroSysSetting", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
                    return Envelope<CommonResponse>.Result.ServerError(ex.Message);
                }

                // The returned Id is the connection ID, not the settings ID. Callers use it to
                // refer to the setup.
                var response = new CommonResponse()
                {
                    Id = newConnection.AcWelroNiaConnectionID,
                    Message = string.Format(Resource.Item_CreateSuccessfully, Resource.WelroNia_SysSetup + " " + newConnection.AcWelroNiaConnectionID),
                };
                // Reached only when validation passed and all three phases succeeded.
                return Envelope<CommonResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Catches failures outside the phase blocks, such as the lookups, Base64 decoding
                // or name parsing. These return only the message and are not logged.
                return Envelope<CommonResponse>.Result.ServerError(ex.Message);
            }
        }

        /// <summary>
        /// Inserts one AcWelroNiaSysSettings row on the caller's connection and transaction. Each
        /// column is bound as a parameter by the same name.
        /// </summary>
        private async Task InsertWelroNiaSetup(SqlConnection connection, SqlTransaction transaction, AcWelroNiaSysSettings newSettings)
        {
            // The statement lists 32 columns, and each one needs its matching entry in the VALUES
            // list and its own AddWithValue call below. A missing or misspelled parameter fails
            // the whole insert, which rolls back the connection row with it. The approval,
            // location and department columns are written from the flags that Handle fixes to
            // false.
            using (SqlCommand command = new SqlCommand(
                  @"INSERT INTO AcWelroNiaSysSettings (AcWelroNiaSysSettingID, AcWelroNiaConnectionID, 
    IsEnforceGReceiveRToGReceiveN, IsStockTakePostAsHold, IsCombineMultiStockBarcode, 
    IsEnableStockControlByStockDepartment, IsDeliveryOrderApproval,IsGoodsReceiveNoteApproval, IsGoodsReturnNoteApproval, IsPurchaseOrderApproval, IsStockAdjustmentApproval, IsEnableLocationControl, 
    IsEnableStockTakeUDGClosingTime, StockTakeUDGroup, StockTakeUDGClosingTime, IsEnableStockTakeProcess, IsStockTakeProcessAsHold, IsStockTakeProcessMultiUOMOnly, IsEnableStockTakeCycleProcess, IsStockTakeCycleProcessAsHold, IsStockTakeCycleProcessMultiUOMOnly, 
    IsEnableSupPOReqUDGClosingTime, SupPOReqUDGroup, SupPOReqUDGClosingTime, IsEnableStockTransferClosingTime, StockTransferClosingTime, IsEnableStockTransitClosingTime, StockTransitClosingTime, 
    IsEnableStockAdjustmentClosingTime, StockAdjustmentClosingTime, CreatedOn, CreatedBy ) 
            VALUES (@AcWelroNiaSysSettingID, @AcWelroNiaConnectionID, 
    @IsEnforceGReceiveRToGReceiveN, @IsStockTakePostAsHold, @IsCombineMultiStockBarcode, 
    @IsEnableStockControlByStockDepartment, @IsDeliveryOrderApproval, @IsGoodsReceiveNoteApproval, @IsGoodsReturnNoteApproval, @IsPurchaseOrderApproval, @IsStockAdjustmentApproval, @IsEnableLocationControl,
    @IsEnableStockTakeUDGClosingTime, @StockTakeUDGroup, @StockTakeUDGClosingTime, @IsEnableStockTakeProcess, @IsStockTakeProcessAsHold, @IsStockTakeProcessMultiUOMOnly, @IsEnableStockTakeCycleProcess, @IsStockTakeCycleProcessAsHold, @IsStockTakeCycleProcessMultiUOMOnly, 
    @IsEnableSupPOReqUDGClosingTime, @SupPOReqUDGroup, @SupPOReqUDGClosingTime, @IsEnableStockTransferClosingTime, @StockTransferClosingTime, @IsEnableStockTransitClosingTime, @StockTransitClosingTime, 
    @IsEnableStockAdjustmentClosingTime, @StockAdjustmentClosingTime, @CreatedOn, @CreatedBy )", connection, transaction))
            {
                // Parameter types are inferred from the property values by AddWithValue, so
                // changing a property's type changes what is sent to the column.
                command.Parameters.AddWithValue("@AcWelroNiaSysSettingID", newSettings.AcWelroNiaSysSettingID);
                command.Parameters.AddWithValue("@AcWelroNiaConnectionID", newSettings.AcWelroNiaConnectionID);
                command.Parameters.AddWithValue("@IsEnforceGReceiveRToGReceiveN", newSettings.IsEnforceGReceiveRToGReceiveN);
                command.Parameters.AddWithValue("@IsStockTakePostAsHold", newSettings.IsStockTakePostAsHold);
                command.Parameters.AddWithValue("@IsCombineMultiStockBarcode", newSettings.IsCombineMultiStockBarcode);
                command.Parameters.AddWithValue("@IsEnableStockControlByStockDepartment", newSettings.IsEnableStockControlByStockDepartment);
                command.Parameters.AddWithValue("@IsDeliveryOrderApproval", newSettings.IsDeliveryOrderApproval);
                command.Parameters.AddWithValue("@IsGoodsReceiveNoteApproval", newSettings.IsGoodsReceiveNoteApproval);
                command.Parameters.AddWithValue("@IsGoodsReturnNoteApproval", newSettings.IsGoodsReturnNoteApproval);
                command.Parameters.AddWithValue("@IsPurchaseOrderApproval", newSettings.IsPurchaseOrderApproval);
                command.Parameters.AddWithValue("@IsStockAdjustmentApproval", newSettings.IsStockAdjustmentApproval);
                command.Parameters.AddWithValue("@IsEnableLocationControl", newSettings.IsEnableLocationControl);
                command.Parameters.AddWithValue("@IsEnableStockTakeUDGClosingTime", newSettings.IsEnableStockTakeUDGClosingTime);
                command.Parameters.AddWithValue("@StockTakeUDGroup", newSettings.StockTakeUDGroup);
                command.Parameters.AddWithValue("@StockTakeUDGClosingTime", newSettings.StockTakeUDGClosingTime);
                command.Parameters.AddWithValue("@IsEnableStockTakeProcess", newSettings.IsEnableStockTakeProcess);
                command.Parameters.AddWithValue("@IsStockTakeProcessAsHold", newSettings.IsStockTakeProcessAsHold);
                command.Parameters.AddWithValue("@IsStockTakeProcessMultiUOMOnly", newSettings.IsStockTakeProcessMultiUOMOnly);
                command.Parameters.AddWithValue("@IsEnableStockTakeCycleProcess", newSettings.IsEnableStockTakeCycleProcess);
                command.Parameters.AddWithValue("@IsStockTakeCycleProcessAsHold", newSettings.IsStockTakeCycleProcessAsHold);
                command.Parameters.AddWithValue("@IsStockTakeCycleProcessMultiUOMOnly", newSettings.IsStockTakeCycleProcessMultiUOMOnly);
                command.Parameters.AddWithValue("@IsEnableSupPOReqUDGClosingTime", newSettings.IsEnableSupPOReqUDGClosingTime);
                command.Parameters.AddWithValue("@SupPOReqUDGroup", newSettings.SupPOReqUDGroup);
                command.Parameters.AddWithValue("@SupPOReqUDGClosingTime", newSettings.SupPOReqUDGClosingTime);
                command.Parameters.AddWithValue("@IsEnableStockTransferClosingTime", newSettings.IsEnableStockTransferClosingTime);
                command.Parameters.AddWithValue("@StockTransferClosingTime", newSettings.StockTransferClosingTime);
                command.Parameters.AddWithValue("@IsEnableStockTransitClosingTime", newSettings.IsEnableStockTransitClosingTime);
                command.Parameters.AddWithValue("@StockTransitClosingTime", newSettings.StockTransitClosingTime);
                command.Parameters.AddWithValue("@IsEnableStockAdjustmentClosingTime", newSettings.IsEnableStockAdjustmentClosingTime);
                command.Parameters.AddWithValue("@StockAdjustmentClosingTime", newSettings.StockAdjustmentClosingTime);
                // CreatedOn is UTC, set when Handle built the row, not when the insert runs.
                command.Parameters.AddWithValue("@CreatedOn", newSettings.CreatedOn);
                command.Parameters.AddWithValue("@CreatedBy", newSettings.CreatedBy);
                // The 500-second timeout applies to this command. The two-minute scope around it
                // in Handle can still end the transaction earlier.
                command.CommandTimeout = 500;
                // No row count is checked. Success is assumed unless the call throws.
                await command.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Inserts one AcWelroNiaConnections row on the caller's connection and transaction, so it
        /// commits or rolls back together with the settings row.
        /// </summary>
        private async Task InsertWelroNiaConnection(SqlConnection connection, SqlTransaction transaction, AcWelroNiaConnections newConnection)
        {
            // Inserts seven columns. GalsaroName holds the database name that Handle parsed and
            // already checked is not empty. The company ID is stored as sent, in its original
            // case.
            using (SqlCommand command = new SqlCommand(@"INSERT INTO AcWelroNiaConnections (AcWelroNiaConnectionID, AcDYMCompanyID, GalsaroName, AcGalsaroConfigurationID, Enabled, CreatedOn, CreatedBy ) 
            VALUES (@AcWelroNiaConnectionID, @AcDYMCompanyID, @GalsaroName, @AcGalsaroConfigurationID, @Enabled, @CreatedOn, @CreatedBy )", connection, transaction))
            {
                command.Parameters.AddWithValue("@AcWelroNiaConnectionID", newConnection.AcWelroNiaConnectionID);
                command.Parameters.AddWithValue("@AcDYMCompanyID", newConnection.AcDYMCompanyID);
                command.Parameters.AddWithValue("@GalsaroName", newConnection.GalsaroName);
                command.Parameters.AddWithValue("@AcGalsaroConfigurationID", newConnection.AcGalsaroConfigurationID);
                command.Parameters.AddWithValue("@Enabled", newConnection.Enabled);
                command.Parameters.AddWithValue("@CreatedOn", newConnection.CreatedOn);
                command.Parameters.AddWithValue("@CreatedBy", newConnection.CreatedBy);
                // Same timeout as the settings insert. Both commands share the caller's
                // transaction and its outer scope limit.
                command.CommandTimeout = 500;
                // Runs first in the shared transaction. If the settings insert fails afterwards,
                // this row is rolled back as well.
                await command.ExecuteNonQueryAsync();
            }
        }
    }
}
