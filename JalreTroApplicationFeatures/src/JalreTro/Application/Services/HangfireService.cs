/*
 * Runs database jobs by calling SQL Server stored procedures through Dapper on the connection
 * string named MultiTenantSharedDbConnection. Each public method opens its own connection,
 * executes one procedure with no parameters, and disposes the connection when done. The methods
 * share no state beyond the injected services and can be called in any order. Any exception is
 * caught and handed to ExceptionLogService as JSON, together with a class label and a job label.
 * The returned task then completes normally, so a caller sees no exception after a failed job.
 */
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Contracts.Infrastructure.Storage;
using JalreTro.Application.Common.Services;
using System.Data;

namespace JalreTro.Application.Services {
    /// <summary>
    /// Every method follows one template: read the connection string, open a new SqlConnection, run
    /// one stored procedure, and on any exception write a log entry and return. A new job should
    /// copy that shape, changing only the procedure name, the timeout and the log label.
    /// </summary>
    public class HangfireService
    {
        private readonly IApplicationDbContext _dbContext;
        private readonly IStorageProvider _storageProvider;
        private readonly IConfiguration _configuration;
        private readonly ExceptionLogService _exceptionLogService;
        /// <summary>
        /// Dependencies are assigned as given, with no null checks. A null configuration shows up
        /// only when a job runs, as a logged error, while a null log service makes the catch block
        /// itself throw.
        /// </summary>
        public HangfireService(
            IApplicationDbContext dbContext,
            IStorageProvider storageProvider,
            ExceptionLogService exceptionLogService,
            IConfiguration configuration)
        {
            _dbContext = dbContext;
            _storageProvider = storageProvider;
            _exceptionLogService = exceptionLogService;
            _configuration = configuration;
        }

        /// <summary>
        /// Runs the log-clearing procedure with the longest timeout in the class, 1000 seconds
        /// (about 16.7 minutes), where every other job allows 600.
        /// </summary>
        public async Task ClearSystemLog()
        {
            try
            {
                // Returns the ConnectionStrings entry of that name, or null when it is absent. A
                // null string then makes OpenAsync throw, and that exception lands in the catch
                // below rather than escaping the method.
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                // The using declaration is scoped to the try block, so the connection is disposed,
                // and returned to the pool, before the catch block runs.
                using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync();
                // CommandType.StoredProcedure makes the string a procedure name rather than SQL
                // text. The commandTimeout is in seconds, and the affected-row count that
                // ExecuteAsync returns is discarded.
                await connection.ExecuteAsync("WelroNia_ClearSystemLogs", commandTimeout: 1000, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                // Newtonsoft.Json serializes the exception with its message, stack trace and inner
                // exceptions. If this logging call throws, that exception leaves the method,
                // because nothing wraps the catch block.
                await _exceptionLogService.LogExceptionError("HangfireService", "ClearSystemLog", JsonConvert.SerializeObject(ex));
            }
        }

        /// <summary>
        /// Runs the stock-list sync procedure with a 600-second (10-minute) limit. A longer run is
        /// cancelled by the client with a SqlException and is logged like any other error.
        /// </summary>
        public async Task SyncAllStockList()
        {
            try
            {
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync();
                await connection.ExecuteAsync("DYM_SyncAllStockList", commandTimeout: 600, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                await _exceptionLogService.LogExceptionError("HangfireService", "SyncAllStockList", JsonConvert.SerializeObject(ex));
            }
        }

        /// <summary>
        /// The procedure name says SysSettings while the method name and log label say Settings, so
        /// trace this job in the database by the procedure name.
        /// </summary>
        public async Task SyncAllSettingsList()
        {
            try
            {
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync();
                await connection.ExecuteAsync("DYM_SyncAllSysSettingsList", commandTimeout: 600, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                await _exceptionLogService.LogExceptionError("HangfireService", "SyncAllSettingsList", JsonConvert.SerializeObject(ex));
            }
        }

        /// <summary>
        /// Logged under SyncDataToGalsaRo, without the List part of the method name, so a log
        /// filter on the full method name will not find its entries.
        /// </summary>
        public async Task SyncDataToGalsaRoList()
        {
            try
            {
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync();
                await connection.ExecuteAsync("DYM_SyncDataToGalsaRo", commandTimeout: 600, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                await _exceptionLogService.LogExceptionError("HangfireService", "SyncDataToGalsaRo", JsonConvert.SerializeObject(ex));
            }
        }

        /// <summary>
        /// The stock adjustment, stock take, stock take cycle, transfer and transit jobs each call
        /// their own WelroNia_ procedure and log under a shortened label, such as SyncStockAdj
        /// here.
        /// </summary>
        public async Task SyncStockAdjustmentListToGalsaRo()
        {
            try
            {
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync();
                await connection.ExecuteAsync("WelroNia_SyncStockAdjustmentList", commandTimeout: 600, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                await _exceptionLogService.LogExceptionError("HangfireService", "SyncStockAdj", JsonConvert.SerializeObject(ex));
            }
        }

        /// <summary>
        /// Runs WelroNia_SyncStockTakeList. ProcessStockTakeList further down also works on stock
        /// take lists, but nothing in this class orders the two calls.
        /// </summary>
        public async Task SyncStockTakeListToGalsaRo()
        {
            try
            {
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync();
                await connection.ExecuteAsync("WelroNia_SyncStockTakeList", commandTimeout: 600, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                await _exceptionLogService.LogExceptionError("HangfireService", "SyncStockTake", JsonConvert.SerializeObject(ex));
            }
        }

        /// <summary>
        /// The log label SyncStockTakeC is the only thing that separates this job's errors from
        /// those of SyncStockTakeListToGalsaRo in the log.
        /// </summary>
        public async Task SyncStockTakeCycleListToGalsaRo()
        {
            try
            {
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync();
                await connection.ExecuteAsync("WelroNia_SyncStockTakeCycleList", commandTimeout: 600, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                await _exceptionLogService.LogExceptionError("HangfireService", "SyncStockTakeC", JsonConvert.SerializeObject(ex));
            }
        }
        public async Task SyncStockTransferListToGalsaRo()
        {
            try
            {
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync();
                await connection.ExecuteAsync("WelroNia_SyncStockTransferList", commandTimeout: 600, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                await _exceptionLogService.LogExceptionError("HangfireService", "SyncStockTransfer", JsonConvert.SerializeObject(ex));
            }
        }

        /// <summary>
        /// The transfer and transit jobs differ only in the procedure they call and in their log
        /// labels, SyncStockTransfer and SyncStockTransit.
        /// </summary>
        public async Task SyncStockTransitListToGalsaRo()
        {
            try
            {
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync();
                await connection.ExecuteAsync("WelroNia_SyncStockTransitList", commandTimeout: 600, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                await _exceptionLogService.LogExceptionError("HangfireService", "SyncStockTransit", JsonConvert.SerializeObject(ex));
            }
        }

        /// <summary>
        /// Calls the goods-receive-note procedure, whose name carries a Sup prefix that the method
        /// name lacks. The log label shortens it to SyncSupGReceiveN.
        /// </summary>
        public async Task SyncGoodsReceiveNoteListToGalsaRo()
        {
            try
            {
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync();
                await connection.ExecuteAsync("WelroNia_SyncSupGoodsReceiveNoteList", commandTimeout: 600, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                await _exceptionLogService.LogExceptionError("HangfireService", "SyncSupGReceiveN", JsonConvert.SerializeObject(ex));
            }
        }
        /// <summary>
        /// Mirrors the receive-note job for return notes and is logged as SyncSupGReturnN.
        /// </summary>
        public async Task SyncGoodsReturnNoteListToGalsaRo()
        {
            try
            {
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync();
                await connection.ExecuteAsync("WelroNia_SyncSupGoodsReturnNoteList", commandTimeout: 600, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                await _exceptionLogService.LogExceptionError("HangfireService", "SyncSupGReturnN", JsonConvert.SerializeObject(ex));
            }
        }

        public async Task SyncPurchaseReqListToGalsaRo()
        {
            try
            {
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync();
                await connection.ExecuteAsync("WelroNia_SyncSupPurchaseReqList", commandTimeout: 600, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                await _exceptionLogService.LogExceptionError("HangfireService", "SyncSupPurchaseReq", JsonConvert.SerializeObject(ex));
            }
        }

        /// <summary>
        /// The purchase request and purchase order jobs both call Sup procedures, and they keep the
        /// Sup prefix in their log labels.
        /// </summary>
        public async Task SyncPurchaseOrderListToGalsaRo()
        {
            try
            {
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync();
                await connection.ExecuteAsync("WelroNia_SyncSupPurchaseOrderList", commandTimeout: 600, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                await _exceptionLogService.LogExceptionError("HangfireService", "SyncSupPurchaseOrder", JsonConvert.SerializeObject(ex));
            }
        }

        /// <summary>
        /// Calls the delivery-order procedure. The Cus prefix appears in the procedure name and the
        /// log label but not in the method name.
        /// </summary>
        public async Task SyncDeliveryOrderListToGalsaRo()
        {
            try
            {
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync();
                await connection.ExecuteAsync("WelroNia_SyncCusDeliveryOrderList", commandTimeout: 600, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                await _exceptionLogService.LogExceptionError("HangfireService", "SyncCusDeliveryOrder", JsonConvert.SerializeObject(ex));
            }
        }

        /// <summary>
        /// Runs the goods-receive-record procedure, which is separate from the goods-receive-note
        /// procedure called by SyncGoodsReceiveNoteListToGalsaRo.
        /// </summary>
        public async Task SyncGoodsReceiveRecordToGalsaRo()
        {
            try
            {
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync();
                await connection.ExecuteAsync("WelroNia_SyncSupGoodsReceiveRecordList", commandTimeout: 600, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                await _exceptionLogService.LogExceptionError("HangfireService", "SyncCusDeliveryOrder", JsonConvert.SerializeObject(ex));
            }
        }

        /// <summary>
        /// Unlike the Sync jobs, this calls a Process procedure. This class does not run the
        /// matching sync first, so any order the data needs must be kept by whoever calls these
        /// methods.
        /// </summary>
        public async Task ProcessStockTakeList()
        {
            try
            {
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync();
                await connection.ExecuteAsync("WelroNia_ProcessStockTakeList", commandTimeout: 600, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                await _exceptionLogService.LogExceptionError("HangfireService", "ProcessStockTakeList", JsonConvert.SerializeObject(ex));
            }
        }

        /// <summary>
        /// Works like ProcessStockTakeList but for the cycle procedure, and logs as
        /// ProcessStockTakeCycle without the List part.
        /// </summary>
        public async Task ProcessStockTakeCycleList()
        {
            try
            {
                var connectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
                using var connection = new SqlConnection(connectionString);
                await connection.OpenAsync();
                await connection.ExecuteAsync("WelroNia_ProcessStockTakeCycleList", commandTimeout: 600, commandType: CommandType.StoredProcedure);
            }
            catch (Exception ex)
            {
                await _exceptionLogService.LogExceptionError("HangfireService", "ProcessStockTakeCycle", JsonConvert.SerializeObject(ex));
            }
        }
    }
}
