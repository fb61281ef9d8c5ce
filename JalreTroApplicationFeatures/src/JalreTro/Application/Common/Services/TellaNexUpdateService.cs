/*
 * Brings the main shared database and each configured galsaro database up to the script level of
 * this build. For each target, InitSystemTablesAndData creates the updater and system tables with
 * seed rows. RegisterScript then inserts one AcSmartUpdaterTellaNex row per known version, plus
 * tracking rows keyed by configuration ID in the main database for a galsaro target.
 * RunUpdateScript runs the pending script files in version order and marks each row as run or
 * failed. Versions are compared as 'version Build build' text such as '2025.3 Build 0001', and
 * most errors are logged and returned as false, null or a "Failed" entry.
 */
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Domain.Entities;
using System;
using System.Text;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Data.Common;
using Newtonsoft.Json;
using System.Transactions;
using System.IO;

namespace JalreTro.Application.Common.Services
{
    /// <summary>
    /// Brings the main shared database and each galsaro database up to date. It creates the version
    /// tables, registers the upgrade scripts per version, runs the pending scripts and records each
    /// outcome. Galsaro outcomes are also tracked in the main database's AcSmartUpdaterGalsaro.
    /// </summary>
    public class TellaNexUpdateService
    {
        /// <summary>
        /// ProductVersion must parse as a decimal and ProductBuild as a number. VersionChecking and
        /// CheckGalsaroERPVersionSuitableUpdate convert both, for example "2025.4" to 2025.4 and
        /// "0001" to 1.
        /// </summary>
        public const string ProductName = "TellaNex";
        /// <summary>
        /// This is the newest version in all three registration lists. VersionChecking and
        /// CheckGalsaroERPVersionSuitableUpdate convert it to a decimal and compare it with a
        /// database's SystemVersion.
        /// </summary>
        public const string ProductVersion = "2025.4";
        /// <summary>
        /// Besides naming this build, this value is the build of the 2024.4, 2025.1, 2025.2 and
        /// 2025.3 entries in all three registration lists. Changing it therefore also changes which
        /// builds those older rows register, while their file names stay fixed at Build0001.
        /// </summary>
        public const string ProductBuild = "0001";
        public const string GalsaRoCompatibleVersion = "2025.1 Build 0000 Hotfix 0000";
        public const string UpdateScriptName = "TellaNex_Upgrade_2025_4_Build0001.sql";
        public const string UpgradeScriptName = "TellaNex_Upgrade_2025_4_Build0001.sql";
        public const string GalsaroUpdateScriptName = "TellaNex_Galsaro_Upgrade_2025_4_Build0001.sql";
        public const string GalsaroUpgradeScriptName = "TellaNex_Galsaro_Upgrade_2025_4_Build0001.sql";

        private readonly IConfiguration _configuration;
        /// <summary>
        /// Used only by RunScript, to reload each AcGalsaroConfigurations row and save its
        /// IsUpdatedLatestVersion flag.
        /// </summary>
        private readonly IApplicationDbContext _dbContext;
        /// <summary>
        /// Most catch blocks report through this service with the class name and a method label,
        /// and none of them rethrows. The catch in CheckGalsaroERPVersionSuitableUpdate logs
        /// nothing.
        /// </summary>
        private readonly ExceptionLogService _exceptionLogService;
        /// <summary>
        /// Written into the ProductName, SystemDesc and AcSystemID columns and used to filter them,
        /// so the rows this class reads and writes are tagged with or selected by this value.
        /// </summary>
        private string ProgramName
        {
            get { return "TellaNex"; }
        }
        /// <summary>
        /// Assigned only in the constructor. CreateGalsaroSmartUpdaterTableToDB, both
        /// LocalDatabaseLogGalsaroScriptUpdate overloads and RegisterGalsaroScript's batch always
        /// use it, since AcSmartUpdaterGalsaro is only ever created in the main database.
        /// </summary>
        private string ConnectionString;

        public TellaNexUpdateService(
            IConfiguration configuration,
            IApplicationDbContext dbContext,
            ExceptionLogService exceptionLogService)
        {
            _configuration = configuration;
            _dbContext = dbContext;
            _exceptionLogService = exceptionLogService;
            // The main shared database. Any path without a galsaro connection string falls back to
            // it.
            ConnectionString = _configuration.GetConnectionString("MultiTenantSharedDbConnection");
        }

        /// <summary>
        /// Runs every listed galsaro database first, then the main database unless the option is
        /// GalsaroOnly. Each failure is reported as [description, message, time]. The result is
        /// null if anything throws.
        /// </summary>
        public async Task<List<string[]>> RunScript(RunScriptOption method, List<AcGalsaroConfigurations> galsaroConfigs)
        {
            // Successes add nothing to either list. The galsaro list is the normal return value,
            // while the main-database list gets at most one entry and is returned only when the
            // main run fails.
            List<string[]> runGalsaroUpdateScriptFailedResults = new();
            List<string[]> runERPUpdateScriptFailedResults = new();

            try
            {
                // Run Galsaro Script
                {
                    // Configurations are processed one at a time in list order. A throw here, for
                    // example from SaveChangesAsync, ends the loop and makes the method return
                    // null, while flags already saved for earlier configurations stay saved.
                    foreach (var config in galsaroConfigs)
                    {
                        // The row is looked up again by ID so the flag is set on the instance the
                        // context returns and stored by SaveChangesAsync. A configuration whose ID
                        // is not found is skipped and produces no result entry.
                        var record = await _dbContext.AcGalsaroConfigurations
                            .Where(x => x.ID == config.ID).FirstOrDefaultAsync();
                        if (record != null)
                        {
                            // Runs table setup, registration, the version suitability check and
                            // the pending scripts for this one galsaro database, returning
                            // [status, message, time] or null.
                            string[] runGalsaroUpdateScriptResult = await RunGalsaroUpdateScript(config);
                            if (runGalsaroUpdateScriptResult != null)
                            {
                                // Only the literal "Failed" counts as a failure. Any other
                                // non-null array counts as success, including one whose entries
                                // are all null because no script ran.
                                if (runGalsaroUpdateScriptResult[0] == "Failed")
                                {
                                    string[] result = new string[3];
                                    result[0] = config.GalsaroDesc;
                                    result[1] = runGalsaroUpdateScriptResult[1];
                                    result[2] = runGalsaroUpdateScriptResult[2];
                                    runGalsaroUpdateScriptFailedResults.Add(result);

                                    // Each configuration's flag is saved at once rather than at
                                    // the end, so the stored flags cover every configuration
                                    // finished before any later exception.
                                    record.IsUpdatedLatestVersion = false;
                                    await _dbContext.SaveChangesAsync();
                                }
                                else
                                {
                                    record.IsUpdatedLatestVersion = true;
                                    await _dbContext.SaveChangesAsync();
                                }
                            }
                            else
                            {
                                // A null result covers any of these cases: an exception, a failed
                                // table setup or registration, or a galsaro database whose version
                                // is above this build. All of them are recorded as a failure here.
                                string[] result = new string[3];
                                result[0] = config.GalsaroDesc;
                                result[1] = "Exception Error";
                                result[2] = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss tt");
                                runGalsaroUpdateScriptFailedResults.Add(result);

                                record.IsUpdatedLatestVersion = false;
                                await _dbContext.SaveChangesAsync();
                            }
                        }
                    }
                }

                // Run ERP Script
                if (method != RunScriptOption.GalsaroOnly)
                {
                    // With a null configuration nothing is decoded, so RunUpdateScript takes its
                    // main-database branch and uses the shared connection string.
                    string[] runERPUpdateScriptResult = await RunUpdateScript(null);
                    // A main-database failure returns only that failure, and galsaro failures
                    // gathered above are not included.
                    if (runERPUpdateScriptResult[0] == "Failed")
                    {
                        // The single entry uses ProductName as its description, where galsaro
                        // entries use the configuration's GalsaroDesc.
                        string[] result = new string[3];
                        result[0] = ProductName;
                        result[1] = runERPUpdateScriptResult[1];
                        result[2] = runERPUpdateScriptResult[2];
                        runERPUpdateScriptFailedResults.Add(result);
                        return runERPUpdateScriptFailedResults;
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is serialized to JSON for the log. Returning null, unlike an empty
                // list, tells the caller that the run did not finish.
                await _exceptionLogService.LogExceptionError("TellaNexUpdateService", "RunScript", JsonConvert.SerializeObject(ex), null);
                return null;
            }

            // An empty list means every galsaro database reported success.
            return runGalsaroUpdateScriptFailedResults;
        }

        /// <summary>
        /// Registers the upgrade rows in AcSmartUpdaterTellaNex of either the main database (no
        /// config) or the galsaro database. For a galsaro database, it then also registers its
        /// tracking rows in the main database.
        /// </summary>
        public async Task<bool> RegisterScript(AcGalsaroConfigurations config = null)
        {
            try
            {
                // GalsaroConStr holds Base64 text that EncryptionService.DecodeFromBase64 turns
                // into the connection string. A null value makes every helper called below use the
                // main database's ConnectionString.
                string connectionString = config != null ? EncryptionService.DecodeFromBase64(config.GalsaroConStr) : null;

                // SELECT JALRETRO SYSTEMVERSION AND CURRENT SYSTEM BUILDNUMBER
                var SystemVersionWithBuildNumber = await GetSystemCurrentVersionWithBuildNumber(connectionString);

                // DELETE
                StringBuilder sqlScript = new StringBuilder();
                // Clears rows that never ran, never failed and whose 'version Build build' text is
                // above the target database's current one, so the list below can insert them again
                // with the current file names. Rows already run or marked with an error are kept.
                // The comparison is textual: '2025.3 Build 0001' is above '2025.1 Build 0003'
                // because the version parts differ first.
                sqlScript.AppendLine($"DELETE AcSmartUpdaterTellaNex WHERE ProductName = N'{ProgramName}' AND IsScriptRun = 'N' AND IsScriptRunHasError = 'N' AND (ProductVersion + ' Build ' + ProductBuild) > @SystemVersionWithBuildNumber");

                (string version, string build, string script, string IsScriptRun, string ScriptRunCount)[] versions = new (string, string, string, string, string)[] { (string.Empty, string.Empty, string.Empty, string.Empty, string.Empty) };

                // The main database and galsaro databases use different script files for the same
                // versions.
                if (string.IsNullOrEmpty(connectionString))
                {
                    // The first entry is inserted as already run with count 1, matching the seed
                    // row from InsertDefaultRecord_AcSmartUpdaterTellaNex, and every later entry
                    // starts pending with count 0. Entries are listed oldest first, but the run
                    // order comes from the ORDER BY in RunUpdateScript, not from this array.
                    versions = new (string, string, string, string, string)[]
                   {
                       ("2024.3", "0000", "TellaNex_Upgrade_2024_3_Build0000.sql", "Y", "1"),
                       ("2024.4", "0000", "TellaNex_Upgrade_2024_4_Build0000.sql", "N", "0"),
                       ("2024.4", ProductBuild, "TellaNex_Upgrade_2024_4_Build0001.sql", "N", "0"),
                       ("2024.4", "0002", "TellaNex_Upgrade_2024_4_Build0002.sql", "N", "0"),
                       ("2024.4", "0003", "TellaNex_Upgrade_2024_4_Build0003.sql", "N", "0"),
                       ("2024.4", "0004", "TellaNex_Upgrade_2024_4_Build0004.sql", "N", "0"),
                       ("2024.4", "0005", "TellaNex_Upgrade_2024_4_Build0005.sql", "N", "0"),
                       ("2024.4", "0006", "TellaNex_Upgrade_2024_4_Build0006.sql", "N", "0"),
                       ("2024.4", "0007", "TellaNex_Upgrade_2024_4_Build0007.sql", "N", "0"),
                       ("2025.1", "0000", "TellaNex_Upgrade_2025_1_Build0000.sql", "N", "0"),
                       ("2025.1", ProductBuild, "TellaNex_Upgrade_2025_1_Build0001.sql", "N", "0"),
                       ("2025.1", "0002", "TellaNex_Upgrade_2025_1_Build0002.sql", "N", "0"),
                       ("2025.1", "0003", "TellaNex_Upgrade_2025_1_Build0003.sql", "N", "0"),
                       ("2025.2", "0000", "TellaNex_Upgrade_2025_2_Build0000.sql", "N", "0"),
                       ("2025.2", ProductBuild, "TellaNex_Upgrade_2025_2_Build0001.sql", "N", "0"),
                       ("2025.3", "0000", "TellaNex_Upgrade_2025_3_Build0000.sql", "N", "0"),
                       ("2025.3", ProductBuild, "TellaNex_Upgrade_2025_3_Build0001.sql", "N", "0"),
                       (ProductVersion, "0000", "TellaNex_Upgrade_2025_4_Build0000.sql", "N", "0"),
                       (ProductVersion, ProductBuild, "TellaNex_Upgrade_2025_4_Build0001.sql", "N", "0"),
                   };
                }
                else
                {
                    // This list has the same versions and builds as RegisterGalsaroScript's list.
                    // The main database's AcSmartUpdaterGalsaro rows are updated by matching
                    // version, build and ScriptSeq, so a version present here but absent there
                    // would have its outcome written to no tracking row.
                    versions = new (string, string, string, string, string)[]
                   {
                       ("2024.3", "0000", "TellaNex_Galsaro_Upgrade_2024_3_Build0000.sql", "Y", "1"),
                       ("2024.4", "0000", "TellaNex_Galsaro_Upgrade_2024_4_Build0000.sql", "N", "0"),
                       ("2024.4", ProductBuild, "TellaNex_Galsaro_Upgrade_2024_4_Build0001.sql", "N", "0"),
                       ("2024.4", "0002", "TellaNex_Galsaro_Upgrade_2024_4_Build0002.sql", "N", "0"),
                       ("2024.4", "0003", "TellaNex_Galsaro_Upgrade_2024_4_Build0003.sql", "N", "0"),
                       ("2024.4", "0004", "TellaNex_Galsaro_Upgrade_2024_4_Build0004.sql", "N", "0"),
                       ("2024.4", "0005", "TellaNex_Galsaro_Upgrade_2024_4_Build0005.sql", "N", "0"),
                       ("2024.4", "0006", "TellaNex_Galsaro_Upgrade_2024_4_Build0006.sql", "N", "0"),
                       ("2024.4", "0007", "TellaNex_Galsaro_Upgrade_2024_4_Build0007.sql", "N", "0"),
                       ("2025.1", "0000", "TellaNex_Galsaro_Upgrade_2025_1_Build0000.sql", "N", "0"),
                       ("2025.1", ProductBuild, "TellaNex_Galsaro_Upgrade_2025_1_Build0001.sql", "N", "0"),
                       ("2025.1", "0002", "TellaNex_Galsaro_Upgrade_2025_1_Build0002.sql", "N", "0"),
                       ("2025.1", "0003", "TellaNex_Galsaro_Upgrade_2025_1_Build0003.sql", "N", "0"),
                       ("2025.2", "0000", "TellaNex_Galsaro_Upgrade_2025_2_Build0000.sql", "N", "0"),
                       ("2025.2", ProductBuild, "TellaNex_Galsaro_Upgrade_2025_2_Build0001.sql", "N", "0"),
                       ("2025.3", "0000", "TellaNex_Galsaro_Upgrade_2025_3_Build0000.sql", "N", "0"),
                       ("2025.3", ProductBuild, "TellaNex_Galsaro_Upgrade_2025_3_Build0001.sql", "N", "0"),
                       (ProductVersion, "0000", "TellaNex_Galsaro_Upgrade_2025_4_Build0000.sql", "N", "0"),
                       (ProductVersion, ProductBuild, "TellaNex_Galsaro_Upgrade_2025_4_Build0001.sql", "N", "0"),
                   };
                }

                // UPDATE SCRIPT
                foreach (var (version, build, script, IsScriptRun, ScriptRunCount) in versions)
                {
                    // IF NOT EXISTS makes registration repeatable. A version and build already
                    // present, whether run, failed or kept by the DELETE, is not inserted twice,
                    // and its stored state is left as it is.
                    sqlScript.AppendLine($"IF NOT EXISTS (SELECT 1 FROM AcSmartUpdaterTellaNex WHERE ProductName = N'{ProgramName}' AND ProductVersion = N'{version}' AND ProductBuild = N'{build}') BEGIN");
                    sqlScript.AppendLine($"INSERT INTO AcSmartUpdaterTellaNex (ProductName, ProductVersion, ProductBuild, ScriptSeq, ScriptFileName, IsScriptRun, ScriptRunCount, IsScriptRunHasError, ScriptRunDate, ErrorLog)");
                    // Values are spliced in as N'' literals and ScriptSeq is always 1. For the
                    // first main entry the line becomes VALUES (N'TellaNex', N'2024.3', N'0000',
                    // 1, N'TellaNex_Upgrade_2024_3_Build0000.sql', N'Y', 1, N'N', GETDATE(),
                    // NULL), and pending entries get NULL for ScriptRunDate.
                    sqlScript.AppendLine($"VALUES (N'{ProgramName}', N'{version}', N'{build}', 1, N'{script}', N'{IsScriptRun}', {ScriptRunCount}, N'N', {((IsScriptRun == "Y") ? "GETDATE()" : "NULL")}, NULL)");
                    sqlScript.AppendLine("END");
                }

                // EXECUTE QUERY
                bool executeResult = await ExecuteNonQueryWithParameters(sqlScript.ToString(), _configuration,
                    new Dictionary<string, object> { { "SystemVersionWithBuildNumber", SystemVersionWithBuildNumber } }, connectionString);
                // The DELETE and every IF NOT EXISTS block go to the server as one command
                // carrying the single SystemVersionWithBuildNumber parameter. For a galsaro
                // database that command runs in its own one-minute RequiresNew scope, and for the
                // main database without one.
                if (!executeResult)
                {
                    return false;
                }
                else
                {

                    // REGISTER GALSARO SCRIPT
                    if (config != null)
                    {
                        // Tracking rows in the main database are written only after the galsaro
                        // database's own list succeeded.
                        bool registerGalsaroScriptResult = await RegisterGalsaroScript(config);
                        // A false result here comes after the galsaro database's own rows were
                        // already committed. The next call repeats both steps, and the IF NOT
                        // EXISTS checks keep that from duplicating rows.
                        if (!registerGalsaroScriptResult)
                        {
                            return false;
                        }
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                await _exceptionLogService.LogExceptionError("TellaNexUpdateService", "RegisterScript", JsonConvert.SerializeObject(ex), null);
                return false;
            }
        }

        /// <summary>
        /// Compares the main database's recorded version and build with this build and returns
        /// [status, database version, application version], where the status is a VersionStatus
        /// name. Unlike the SQL queries, it compares numbers. A database at 2025.4 build 0000 is
        /// equal in version and 0 is below 1, giving DatabaseNotUpdate; 2025.4 build 0001 gives
        /// DatabaseAndApplicationMatch; 2025.5 gives ApplicationNotUpdate.
        /// </summary>
        public async Task<string[]> VersionChecking()
        {
            // If anything below throws, the exception is logged and the array is still returned,
            // with the entries not yet set left null.
            string[] returnValue = new string[3];
            using SqlConnection connection = new SqlConnection(ConnectionString);
            try
            {
                connection.Open();
                // AcSystemTellaNex is read only when AcSmartUpdaterTellaNex exists as a user
                // table. A database without the updater table reports VersionNotFound with
                // "Unknown".
                SqlCommand command = new SqlCommand("select 1 as rCount from sys.objects where name = 'AcSmartUpdaterTellaNex' and type_desc = 'USER_TABLE'", connection);
                command.CommandTimeout = 600;
                DataTable dtSystem = new DataTable();
                SqlDataAdapter adapter = new SqlDataAdapter(command);
                adapter.Fill(dtSystem);

                if (dtSystem.Rows.Count > 0)
                {
                    // GET SYSTEM
                    SqlCommand cmdAcSystem = new SqlCommand("Select * From AcSystemTellaNex Where SystemDesc=@SystemDesc", connection);
                    // The main layout is keyed by SystemDesc, and the galsaro layout uses
                    // AcSystemID instead, so this query fits only the main database.
                    cmdAcSystem.Parameters.AddWithValue("SystemDesc", ProgramName);
                    DataTable dtAcSystem = new DataTable();
                    SqlDataAdapter daAcSystem = new SqlDataAdapter(cmdAcSystem);
                    daAcSystem.Fill(dtAcSystem);
                    if (dtAcSystem.Rows.Count > 0)
                    {
                        // Only the first matching row is used. Both columns are stored as text and
                        // converted here, so a stored build of '0001' compares as 1.
                        decimal dbVersion = Convert.ToDecimal(dtAcSystem.Rows[0]["SystemVersion"]);
                        decimal dbBuild = Convert.ToDecimal(dtAcSystem.Rows[0]["SystemBuildNumber"]);
                        // The connection is closed before RegisterScript(null), which opens its
                        // own connection to the main database to refresh the registered script
                        // rows. It is reopened afterwards for the final Close below.
                        connection.Close();
                        RegisterScript(null);
                        connection.Open();
                        // The version decides first. A database at 2025.3 build 0009 is below
                        // 2025.4 build 0001 and gets DatabaseNotUpdate, whatever its build number.
                        if (dbVersion < Convert.ToDecimal(ProductVersion) ||
                            (dbVersion == Convert.ToDecimal(ProductVersion) && dbBuild < Convert.ToDecimal(ProductBuild)))
                            returnValue[0] = VersionStatus.DatabaseNotUpdate.ToString();
                        else if (dbVersion == Convert.ToDecimal(ProductVersion)
                            && dbBuild == Convert.ToDecimal(ProductBuild))
                            returnValue[0] = VersionStatus.DatabaseAndApplicationMatch.ToString();
                        else
                            returnValue[0] = VersionStatus.ApplicationNotUpdate.ToString();

                        // The database side is shown from the raw stored strings, for example
                        // '2025.3 Build 0001', not from the converted numbers.
                        returnValue[1] = $"{dtAcSystem.Rows[0]["SystemVersion"]} Build {dtAcSystem.Rows[0]["SystemBuildNumber"]}";
                        returnValue[2] = $"{ProductVersion} Build {ProductBuild}";
                    }
                    else
                    {
                        // A system table with no row for this program name also reports
                        // VersionNotFound.
                        returnValue[0] = VersionStatus.VersionNotFound.ToString();
                        returnValue[1] = "Unknown";
                        returnValue[2] = $"{ProductVersion} Build {ProductBuild}";
                    }
                }
                else
                {
                    returnValue[0] = VersionStatus.VersionNotFound.ToString();
                    returnValue[1] = "Unknown";
                    returnValue[2] = $"{ProductVersion} Build {ProductBuild}";
                }

                connection.Close();
            }
            catch (Exception sqlEx)
            {
                await _exceptionLogService.LogExceptionError("TellaNexUpdateService", "RegisterScript", JsonConvert.SerializeObject(sqlEx), null);

            }

            return returnValue;
        }

        /// <summary>
        /// ImplicitDistributedTransactions is a process-wide static. On Windows with .NET 7 and
        /// later, it lets a TransactionScope that spans more than one connection promote to a
        /// distributed transaction instead of throwing. Creates the updater and system tables, each
        /// with its seed row, in the main database or the given galsaro database.
        /// </summary>
        public async Task<bool> InitSystemTablesAndData(AcGalsaroConfigurations config = null)
        {
            // ENABLE DISTRIBUTED TRANSACTIONS
            if (OperatingSystem.IsWindows())
            System.Transactions.TransactionManager.ImplicitDistributedTransactions = true;

            // Steps run in order: the main-only galsaro tracking table, then the updater table and
            // its seed row, then the system table and its seed row. Only a failed creation of the
            // updater or system table returns false. The results of the tracking-table creation
            // and of both seed inserts are not checked.
            try
            {
                // A configuration decodes to its galsaro connection string. With no configuration
                // the string stays null, and every helper below treats that as the main database.
                string connectionString = config != null ? EncryptionService.DecodeFromBase64(config.GalsaroConStr) : null;
                // The galsaro tracking table lives only in the main database, so it is created
                // only on that path.
                if (connectionString == null)
                {
                    await CreateGalsaroSmartUpdaterTableToDB();
                }

                // CREATE AcSmartUpdaterTable TO DB
                bool createSmartUpdaterTableToDBResult = await CreateSmartUpdaterTableToDB(connectionString);
                // Each seed row is inserted only after its table is known to exist, since the
                // INSERT reads that table.
                if (createSmartUpdaterTableToDBResult)
                {
                    //INSERT INTO AcSmartUpdaterTable
                    await InsertDefaultRecord_AcSmartUpdaterTellaNex(connectionString);

                    // CREATE AcSystemTable TO DB
                    bool createSystemTableToDBResult = await CreateSystemTableToDB(connectionString);
                    if (createSystemTableToDBResult)
                    {
                        // INSERT INTO AcSystemTable
                        await InsertDefaultRecord_AcSystemTellaNex(connectionString);
                    }
                    else
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                await _exceptionLogService.LogExceptionError("TellaNexUpdateService", "InitSystemTablesAndData", JsonConvert.SerializeObject(ex), null);
                // Any exception is logged and reported as false, which RunGalsaroUpdateScript
                // turns into a null result.
                return false;
            }
        }

        /// <summary>
        /// A non-empty decoded connection string runs the galsaro path inside one transaction
        /// scope. Otherwise the main database runs without one. Either path returns [status,
        /// message, time], or null when it throws.
        /// </summary>
        private async Task<string[]> RunUpdateScript(AcGalsaroConfigurations config = null)
        {
            // Stays [null, null, null] when no pending script passes the checks below, and callers
            // treat that as success. Otherwise each finished script overwrites it, so it holds the
            // outcome of the last script processed.
            string[] result = new string[3];
            string connectionString = config != null ? EncryptionService.DecodeFromBase64(config.GalsaroConStr) : null;
            // Read once before any script runs, through a separate connection, so the pending set
            // is fixed by the version recorded at the start of this call.
            string dbVersionBuild = await GetSystemCurrentVersionWithBuildNumber(connectionString);

            // A non-empty decoded string means a galsaro database. RunScript calls this with null
            // and reaches the else branch, while RunGalsaroUpdateScript passes a configuration.
            if (!string.IsNullOrEmpty(connectionString))
            {
                // Writes to the main database's AcSmartUpdaterGalsaro are collected here as SQL
                // text and run only after the scope and connection are disposed. That way the
                // transaction covers only the galsaro database.
                string localUpdateScript = string.Empty;
                // Set to true only after the scope is completed without an exception, since the
                // catch returns before it is read.
                bool isSuccess = false;
                // This scope is RequiresNew with a one-minute timeout, and it covers reading the
                // list and running every pending script on the galsaro database. The whole run has
                // to finish inside that minute, even though each command allows 600 seconds.
                using (var tranScope = new TransactionScope(TransactionScopeOption.RequiresNew, new TransactionOptions
                {
                    IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                    Timeout = System.TimeSpan.FromMinutes(1),
                }, TransactionScopeAsyncFlowOption.Enabled))
                using (SqlConnection connection = new(connectionString))
                {
                    try
                    {
                        // Opened inside the scope, the connection enlists in its transaction by
                        // default. The reads, script batches and row updates below therefore
                        // commit or roll back together.
                        connection.Open();

                        // READ DATA FROM AcSmartUpdaterTellaNex
                        StringBuilder sbQueryList = new StringBuilder();
                        sbQueryList.AppendLine("SELECT ProductName, ProductVersion, ProductBuild, ScriptSeq, ScriptFileName ");
                        sbQueryList.AppendLine("FROM AcSmartUpdaterTellaNex ");
                        // Pending rows are those not yet run whose ScriptRunCount is at most 3. A
                        // row that failed all three attempts keeps IsScriptRun 'N' with count 3,
                        // so it is selected again on the next call.
                        sbQueryList.AppendLine("WHERE IsScriptRun='N' AND ScriptRunCount<=3 AND ProductName=@ProductName ");
                        sbQueryList.AppendLine("AND (ProductVersion + ' Build ' + ProductBuild) > @SystemCurrentVersionWithBuildNumber ");
                        // The ORDER BY is textual as well. Builds are zero-padded to four digits,
                        // so '0002' sorts before '0003', and '2024.4' sorts before '2025.1'.
                        sbQueryList.AppendLine("ORDER BY ProductVersion, ProductBuild, ScriptSeq");

                        SqlCommand myCommand = new SqlCommand(sbQueryList.ToString(), connection);
                        myCommand.CommandTimeout = 600;
                        myCommand.Parameters.AddWithValue("ProductName", ProgramName);
                        myCommand.Parameters.AddWithValue("SystemCurrentVersionWithBuildNumber", dbVersionBuild);

                        DataTable dtSmartUpdater = new DataTable();
                        SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand);
                        myDataAdapter.Fill(dtSmartUpdater);

                        StringBuilder sbQueryCheck = new StringBuilder();
                        // Finds the newest successfully run row by the same text order, exposed as
                        // rRecord. With 2024.3 build 0000 and 2025.1 build 0003 both run, it
                        // returns '2025.1 Build 0003'. On a freshly initialised database the seed
                        // row is such a row.
                        sbQueryCheck.AppendLine("SELECT TOP 1 ProductVersion+' Build '+ ProductBuild As rRecord, ProductName, ProductVersion, ProductBuild, ScriptSeq, ScriptFileName ");
                        sbQueryCheck.AppendLine("FROM AcSmartUpdaterTellaNex ");
                        sbQueryCheck.AppendLine("WHERE IsScriptRun='Y' AND IsScriptRunHasError='N' AND ProductName=@ProductName ");
                        sbQueryCheck.AppendLine("ORDER BY ProductVersion DESC, ProductBuild DESC");

                        SqlCommand cmdQueryCheck = new SqlCommand(sbQueryCheck.ToString(), connection);
                        cmdQueryCheck.CommandTimeout = 600;
                        cmdQueryCheck.Parameters.AddWithValue("ProductName", ProgramName);

                        DataTable dtLastScript = new DataTable();
                        SqlDataAdapter daQueryCheck = new SqlDataAdapter(cmdQueryCheck);
                        daQueryCheck.Fill(dtLastScript);

                        // With nothing pending, the main database's tracking row for the newest
                        // successful script is stamped as updated before. If no successful row
                        // exists either, Rows[0] throws and the catch below returns null.
                        if (dtSmartUpdater.Rows.Count == 0)
                        {
                            DataRow dRow = dtLastScript.Rows[0];
                            // RIGHT keeps only the last 1000 characters of Remarks, matching that
                            // column's size, and ISNULL keeps ScriptRunDate at its first value.
                            localUpdateScript += "\n\nUPDATE AcSmartUpdaterGalsaro SET IsScriptRun='Y',ScriptRunCount=1,IsScriptRunHasError='N', " +
                                $"ScriptRunDate=ISNULL(ScriptRunDate, GETDATE()),ErrorLog='',Remarks=RIGHT(ISNULL(Remarks, '')+'{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}: GalsaRo ERP Version Updated before;', 1000) " +
                                $"WHERE ProductName='{dRow["ProductName"]}' AND ProductVersion='{dRow["ProductVersion"]}' AND ProductBuild='{dRow["ProductBuild"]}' AND ScriptSeq='{dRow["ScriptSeq"]}' AND AcGalsaroConfigurationID='{config.ID.ToString().ToUpper()}'";
                        }

                        foreach (DataRow dRow in dtSmartUpdater.Rows)
                        {
                            #region VersionCompare
                            // A pending row that is not above the newest successful one is skipped
                            // without running and stays pending. For example, pending '2025.1
                            // Build 0002' against last '2025.1 Build 0003' compares at or below
                            // zero and is skipped.
                            if (dtLastScript.Rows.Count > 0)
                            {
                                string strUpdate = $"{dRow["ProductVersion"]} Build {dRow["ProductBuild"]}";
                                if (string.Compare(strUpdate, dtLastScript.Rows[0]["rRecord"].ToString(), StringComparison.OrdinalIgnoreCase) <= 0)
                                {
                                    continue;
                                }
                            }
                            #endregion
                            // Script files are resolved against the application's base directory,
                            // so every file named in the registration lists has to be deployed
                            // beside the application.
                            var fileName = System.IO.Path.Combine(System.AppContext.BaseDirectory, dRow["ScriptFileName"].ToString());
                            if (!File.Exists(fileName))
                            {
                                await _exceptionLogService.LogExceptionError("TellaNexUpdateService",
                                    "RunUpdateScript-FileNotFound", "Script file missing: " + fileName, null);
                                // Returning here disposes the scope without Complete. Everything
                                // this call already did on the galsaro database is rolled back,
                                // and the collected AcSmartUpdaterGalsaro updates are never sent.
                                result[0] = "Failed";
                                result[1] = "Script file not found: " + fileName;
                                result[2] = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss tt");
                                return result;
                            }
                            // Splits at each line that starts with GO in any case and drops the GO
                            // text itself, because GO is a batch separator for client tools rather
                            // than T-SQL. A file 'A\nGO\nB' splits into 'A\n' and '\nB'.
                            Regex myRegex = new Regex("^GO", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                            string[] queryLines = myRegex.Split(File.ReadAllText(fileName));

                            string strErrorMessage = string.Empty;
                            int iCurrentLine = 1;
                            int iTotalLine = queryLines.Length;
                            int retryCount = 0;
                            // Allows up to three attempts. Each attempt restarts from the first
                            // batch, so batches that succeeded in an earlier attempt run again and
                            // have to tolerate that.
                            while (retryCount < 3)
                            {
                                strErrorMessage = string.Empty;
                                foreach (string matchQuery in queryLines)
                                {
                                    // Only empty pieces are skipped here, whereas the
                                    // main-database branch also skips pieces that are all
                                    // whitespace.
                                    if (!string.IsNullOrEmpty(matchQuery))
                                    {
                                        try
                                        {
                                            SqlCommand cmdUpdate = new SqlCommand(matchQuery, connection);
                                            cmdUpdate.CommandType = System.Data.CommandType.Text;
                                            cmdUpdate.CommandTimeout = 600;
                                            cmdUpdate.ExecuteNonQuery();
                                        }
                                        catch (Exception ex)
                                        {
                                            strErrorMessage = ex.Message;
                                            await _exceptionLogService.LogExceptionError("TellaNexUpdateService",
                                                "RunUpdateScript-Galsaro-ScriptRunning", JsonConvert.SerializeObject(ex), null);
                                            // The first failing batch ends this attempt, and its
                                            // message is kept for the retry decision below.
                                            break;
                                        }
                                    }
                                    iCurrentLine++;
                                }

                                if (string.IsNullOrEmpty(strErrorMessage))
                                {
                                    // On success the row is marked as run without error and
                                    // ScriptRunCount goes up by one. A script that succeeds on its
                                    // first attempt therefore ends with count 1.
                                    SqlCommand cmdUpdateSuccess = new SqlCommand(
                                        "UPDATE AcSmartUpdaterTellaNex SET IsScriptRun=@IsScriptRun,ScriptRunCount=ScriptRunCount+1,IsScriptRunHasError=@IsScriptRunHasError,ScriptRunDate=GetDate(),ErrorLog='' " +
                                        "WHERE ProductName=@ProductName AND ProductVersion = @ProductVersion AND ProductBuild=@ProductBuild AND ScriptSeq=@ScriptSeq", connection);
                                    cmdUpdateSuccess.Parameters.AddWithValue("IsScriptRun", "Y");
                                    cmdUpdateSuccess.Parameters.AddWithValue("IsScriptRunHasError", "N");
                                    cmdUpdateSuccess.Parameters.AddWithValue("ProductName", dRow["ProductName"]);
                                    cmdUpdateSuccess.Parameters.AddWithValue("ProductVersion", dRow["ProductVersion"]);
                                    cmdUpdateSuccess.Parameters.AddWithValue("ProductBuild", dRow["ProductBuild"]);
                                    cmdUpdateSuccess.Parameters.AddWithValue("ScriptSeq", dRow["ScriptSeq"]);
                                    cmdUpdateSuccess.ExecuteNonQuery();

                                    if (config != null)
                                    {
                                        // The tracking update for the main database is only
                                        // appended as text here. It runs after the galsaro
                                        // transaction has been disposed.
                                        localUpdateScript += "\n\nUPDATE AcSmartUpdaterGalsaro SET IsScriptRun='Y',ScriptRunCount=1,IsScriptRunHasError='N', " +
                                            "ScriptRunDate=ISNULL(ScriptRunDate, GETDATE()),ErrorLog='' " +
                                            $"WHERE ProductName='{dRow["ProductName"]}' AND ProductVersion='{dRow["ProductVersion"]}' AND ProductBuild='{dRow["ProductBuild"]}' AND ScriptSeq='{dRow["ScriptSeq"]}' AND AcGalsaroConfigurationID='{config.ID.ToString().ToUpper()}'";
                                    }

                                    result[0] = "Success";
                                    result[1] = string.Empty;
                                    result[2] = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss tt");
                                    // This break ends the retry loop, and the foreach continues
                                    // with the next pending row.
                                    break;
                                }
                                else
                                {
                                    retryCount++;
                                    // After the third failure the row is marked with an error and
                                    // ScriptRunCount is set to 3 rather than increased. The loop
                                    // then goes on to the next pending row, which may overwrite
                                    // result.
                                    if (retryCount >= 3)
                                    {
                                        SqlCommand cmdUpdateFailed = new SqlCommand(
                                            "UPDATE AcSmartUpdaterTellaNex SET ScriptRunCount=@ScriptRunCount,IsScriptRunHasError=@IsScriptRunHasError,ErrorLog=@ErrorLog,ScriptRunDate=GetDate() " +
                                            "WHERE ProductName=@ProductName AND ProductVersion = @ProductVersion AND ProductBuild=@ProductBuild AND ScriptSeq=@ScriptSeq", connection);
                                        cmdUpdateFailed.Parameters.AddWithValue("IsScriptRunHasError", "Y");

                                        // ErrorLog is nvarchar(4000), so longer messages are cut
                                        // to fit.
                                        if (strErrorMessage.Length > 4000)
                                            strErrorMessage = strErrorMessage.Substring(0, 4000);

                                        cmdUpdateFailed.Parameters.AddWithValue("ScriptRunCount", retryCount);
                                        cmdUpdateFailed.Parameters.AddWithValue("ErrorLog", strErrorMessage);
                                        cmdUpdateFailed.Parameters.AddWithValue("ProductName", dRow["ProductName"]);
                                        cmdUpdateFailed.Parameters.AddWithValue("ProductVersion", dRow["ProductVersion"]);
                                        cmdUpdateFailed.Parameters.AddWithValue("ProductBuild", dRow["ProductBuild"]);
                                        cmdUpdateFailed.Parameters.AddWithValue("ScriptSeq", dRow["ScriptSeq"]);
                                        cmdUpdateFailed.ExecuteNonQuery();

                                        if (config != null)
                                        {
                                            // The tracking row gets the attempt count and the
                                            // error flag, with ErrorLog left empty. The message
                                            // itself is kept only in the galsaro database's
                                            // AcSmartUpdaterTellaNex.
                                            localUpdateScript += "\n\nUPDATE AcSmartUpdaterGalsaro SET " +
                                                $"IsScriptRun='N',ScriptRunCount={retryCount},IsScriptRunHasError='Y', " +
                                                $"ScriptRunDate=ISNULL(ScriptRunDate, GETDATE()),ErrorLog='' " +
                                                $"WHERE ProductName='{dRow["ProductName"]}' AND ProductVersion='{dRow["ProductVersion"]}' AND ProductBuild='{dRow["ProductBuild"]}' AND ScriptSeq='{dRow["ScriptSeq"]}' AND AcGalsaroConfigurationID='{config.ID.ToString().ToUpper()}'";
                                        }

                                        result[0] = "Failed";
                                        result[1] = strErrorMessage;
                                        result[2] = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss tt");
                                        break;
                                    }
                                }
                            }
                        }

                        // Database Transaction Complete;
                        tranScope.Complete();
                        // Complete only marks the scope as done. The commit happens when the using
                        // block disposes it, before localUpdateScript is sent.
                        connection.Close();
                        isSuccess = true;
                    }
                    catch (Exception ex)
                    {
                        // Complete is called even after an exception. Batches and row updates done
                        // before the exception are therefore committed when the scope is disposed,
                        // yet the method still returns null.
                        tranScope.Complete();
                        isSuccess = false;
                        await _exceptionLogService.LogExceptionError("TellaNexUpdateService", "RunUpdateScript-Galsaro", JsonConvert.SerializeObject(ex), null);
                        return null;
                    }
                }

                // The tracking text runs against the main database only after the galsaro scope is
                // disposed, so those writes are not part of its transaction. A failure here turns
                // a finished galsaro run into a null result.
                if (!string.IsNullOrEmpty(localUpdateScript))
                {
                    bool updateResult = await LocalDatabaseLogGalsaroScriptUpdate(localUpdateScript);
                    if (isSuccess && updateResult)
                        return result;
                    else
                        return null;
                }
                else
                {
                    if (isSuccess)
                        return result;
                    else
                        return null;
                }
            }
            else
            {
                // This branch is reached when the decoded string is empty, so rawConnStr is
                // normally the main ConnectionString. It is kept in a variable because DBCC and
                // ALTER DATABASE batches open a second connection to the same database.
                string rawConnStr = (!string.IsNullOrEmpty(config?.GalsaroConStr))
                    ? EncryptionService.DecodeFromBase64(config.GalsaroConStr)
                    : ConnectionString;
                using SqlConnection connection = new SqlConnection(rawConnStr);
                try
                {
                    // No transaction scope is used in this branch. Each batch and each row update
                    // commits on its own, so a failed attempt leaves its earlier batches applied.
                    connection.Open();

                    // READ DATA FROM AcSmartUpdaterTellaNex
                    StringBuilder sbQueryList = new StringBuilder();
                    sbQueryList.AppendLine("SELECT ProductName, ProductVersion, ProductBuild, ScriptSeq, ScriptFileName ");
                    sbQueryList.AppendLine("FROM AcSmartUpdaterTellaNex ");
                    sbQueryList.AppendLine("WHERE IsScriptRun='N' AND ScriptRunCount<=3 AND ProductName=@ProductName ");
                    // The same text comparison as the galsaro branch. Pending rows must be newer
                    // than the main database's 'version Build build' string.
                    sbQueryList.AppendLine("AND (ProductVersion + ' Build ' + ProductBuild) > @SystemCurrentVersionWithBuildNumber ");
                    sbQueryList.AppendLine("ORDER BY ProductVersion, ProductBuild, ScriptSeq");

                    SqlCommand myCommand = new SqlCommand(sbQueryList.ToString(), connection);
                    myCommand.CommandTimeout = 600;
                    myCommand.Parameters.AddWithValue("ProductName", ProgramName);
                    myCommand.Parameters.AddWithValue("SystemCurrentVersionWithBuildNumber", dbVersionBuild);

                    DataTable dtSmartUpdater = new DataTable();
                    SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand);
                    myDataAdapter.Fill(dtSmartUpdater);

                    StringBuilder sbQueryCheck = new StringBuilder();
                    sbQueryCheck.AppendLine("SELECT TOP 1 ProductVersion+' Build '+ ProductBuild As rRecord, ProductName, ProductVersion, ProductBuild, ScriptSeq, ScriptFileName ");
                    sbQueryCheck.AppendLine("FROM AcSmartUpdaterTellaNex ");
                    sbQueryCheck.AppendLine("WHERE IsScriptRun='Y' AND IsScriptRunHasError='N' AND ProductName=@ProductName ");
                    sbQueryCheck.AppendLine("ORDER BY ProductVersion DESC, ProductBuild DESC");

                    SqlCommand cmdQueryCheck = new SqlCommand(sbQueryCheck.ToString(), connection);
                    cmdQueryCheck.CommandTimeout = 600;
                    cmdQueryCheck.Parameters.AddWithValue("ProductName", ProgramName);

                    DataTable dtLastScript = new DataTable();
                    SqlDataAdapter daQueryCheck = new SqlDataAdapter(cmdQueryCheck);
                    daQueryCheck.Fill(dtLastScript);

                    // No pending rows: for a configuration, the newest successful row is logged in
                    // the main database as updated before.
                    if (dtSmartUpdater.Rows.Count == 0)
                    {
                        // If the table has no successful row, indexing Rows[0] throws and the
                        // outer catch returns null.
                        DataRow dRow = dtLastScript.Rows[0];
                        // The connection is closed and reopened around the logging call, which
                        // opens its own connection to the main database.
                        connection.Close();
                        if (config != null)
                            LocalDatabaseLogGalsaroScriptUpdate(true, config, dRow, null, 1, $"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}: GalsaRo ERP Version Updated before;");
                        connection.Open();
                    }

                    foreach (DataRow dRow in dtSmartUpdater.Rows)
                    {
                        #region VersionCompare
                        if (dtLastScript.Rows.Count > 0)
                        {
                            string strUpdate = $"{dRow["ProductVersion"]} Build {dRow["ProductBuild"]}";
                            if (string.Compare(strUpdate, dtLastScript.Rows[0]["rRecord"].ToString(), StringComparison.OrdinalIgnoreCase) <= 0)
                            {
                                continue;
                            }
                        }
                        #endregion
                        // Unlike the galsaro branch, returning early here keeps the scripts and
                        // row updates this call already committed.
                        var fileName = System.IO.Path.Combine(System.AppContext.BaseDirectory, dRow["ScriptFileName"].ToString());
                        if (!File.Exists(fileName))
                        {
                            await _exceptionLogService.LogExceptionError("TellaNexUpdateService",
                                "RunUpdateScript-FileNotFound", "Script file missing: " + fileName, null);
                            result[0] = "Failed";
                            result[1] = "Script file not found: " + fileName;
                            result[2] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss tt");
                            return result;
                        }
                        Regex myRegex = new Regex("^GO", RegexOptions.Multiline | RegexOptions.IgnoreCase);
                        string[] queryLines = myRegex.Split(File.ReadAllText(fileName));

                        string strErrorMessage = string.Empty;
                        int iCurrentLine = 1;
                        int iTotalLine = queryLines.Length;
                        int retryCount = 0;

                        while (retryCount < 3)
                        {
                            strErrorMessage = string.Empty;
                            foreach (string matchQuery in queryLines)
                            {
                                // Pieces that are empty or only whitespace, such as the text after
                                // a trailing GO, are skipped and do not count as a failure.
                                if (string.IsNullOrWhiteSpace(matchQuery))
                                {
                                    continue;
                                }

                                // The uppercased copy is used only to detect statement kinds, and
                                // the original text is what runs.
                                string trimmedQuery = matchQuery.TrimStart().ToUpperInvariant();

                                try
                                {
                                    // Any batch that contains DBCC or ALTER DATABASE anywhere in
                                    // its text, even inside a comment, is sent on a fresh
                                    // connection under a Suppress scope. It then runs outside any
                                    // ambient transaction, since SQL Server rejects ALTER DATABASE
                                    // inside a user transaction.
                                    bool isDbccOrAlterDb = trimmedQuery.Contains("DBCC") || trimmedQuery.Contains("ALTER DATABASE");
                                    if (isDbccOrAlterDb)
                                    {
                                        using (var suppress = new TransactionScope(
                                            TransactionScopeOption.Suppress,
                                            TransactionScopeAsyncFlowOption.Enabled))
                                        using (SqlConnection dbccConn = new SqlConnection(rawConnStr))
                                        {
                                            dbccConn.Open();
                                            using (SqlCommand cmdUpdate = new SqlCommand(matchQuery, dbccConn))
                                            {
                                                cmdUpdate.CommandType = System.Data.CommandType.Text;
                                                cmdUpdate.CommandTimeout = 600;
                                                cmdUpdate.ExecuteNonQuery();
                                                // Completing a Suppress scope only marks it
                                                // finished, because it has no transaction to commit.
                                                suppress.Complete();
                                            }
                                        }
                                    }
                                    else
                                    {
                                        // Every other batch runs on the connection opened above.
                                        using (SqlCommand cmdUpdate = new SqlCommand(matchQuery, connection))
                                        {
                                            cmdUpdate.CommandType = System.Data.CommandType.Text;
                                            cmdUpdate.CommandTimeout = 600;
                                            cmdUpdate.ExecuteNonQuery();
                                        }
                                    }
                                }
                                catch (Exception ex)
                                {
                                    strErrorMessage = ex.Message;
                                    await _exceptionLogService.LogExceptionError("TellaNexUpdateService",
                                        "RunUpdateScript-ERP-ScriptRunning", JsonConvert.SerializeObject(ex), null);
                                    break;
                                }
                                iCurrentLine++;
                            }

                            if (string.IsNullOrEmpty(strErrorMessage))
                            {
                                SqlCommand cmdUpdateSuccess = new SqlCommand(
                                    "UPDATE AcSmartUpdaterTellaNex SET IsScriptRun=@IsScriptRun,ScriptRunCount=ScriptRunCount+1,IsScriptRunHasError=@IsScriptRunHasError,ScriptRunDate=GetDate(),ErrorLog='' " +
                                    "WHERE ProductName=@ProductName AND ProductVersion = @ProductVersion AND ProductBuild=@ProductBuild AND ScriptSeq=@ScriptSeq", connection);

                                cmdUpdateSuccess.Parameters.AddWithValue("IsScriptRun", "Y");
                                cmdUpdateSuccess.Parameters.AddWithValue("IsScriptRunHasError", "N");
                                cmdUpdateSuccess.Parameters.AddWithValue("ProductName", dRow["ProductName"]);
                                cmdUpdateSuccess.Parameters.AddWithValue("ProductVersion", dRow["ProductVersion"]);
                                cmdUpdateSuccess.Parameters.AddWithValue("ProductBuild", dRow["ProductBuild"]);
                                cmdUpdateSuccess.Parameters.AddWithValue("ScriptSeq", dRow["ScriptSeq"]);
                                cmdUpdateSuccess.ExecuteNonQuery();

                                // For a configuration, the outcome is also written to the main
                                // database's AcSmartUpdaterGalsaro row.
                                if (config != null)
                                {
                                    // The row update above is already committed, since no
                                    // transaction is open. The main database's tracking row is
                                    // then written through a separate connection.
                                    connection.Close();
                                    LocalDatabaseLogGalsaroScriptUpdate(true, config, dRow, null, 1);
                                    connection.Open();
                                }

                                result[0] = "Success";
                                result[1] = string.Empty;
                                result[2] = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss tt");
                                break;
                            }
                            else
                            {
                                retryCount++;
                                // The failure is recorded both here and, for a configuration, in
                                // the tracking row. Unlike the galsaro branch's text update, that
                                // tracking write also stores the error message.
                                if (retryCount >= 3)
                                {
                                    SqlCommand cmdUpdateFailed = new SqlCommand(
                                        "UPDATE AcSmartUpdaterTellaNex SET ScriptRunCount=@ScriptRunCount,IsScriptRunHasError=@IsScriptRunHasError,ErrorLog=@ErrorLog,ScriptRunDate=GetDate() " +
                                        "WHERE ProductName=@ProductName AND ProductVersion = @ProductVersion AND ProductBuild=@ProductBuild AND ScriptSeq=@ScriptSeq", connection);

                                    cmdUpdateFailed.Parameters.AddWithValue("IsScriptRunHasError", "Y");
                                    if (strErrorMessage.Length > 4000)
                                        strErrorMessage = strErrorMessage.Substring(0, 4000);

                                    cmdUpdateFailed.Parameters.AddWithValue("ScriptRunCount", retryCount);
                                    cmdUpdateFailed.Parameters.AddWithValue("ErrorLog", strErrorMessage);
                                    cmdUpdateFailed.Parameters.AddWithValue("ProductName", dRow["ProductName"]);
                                    cmdUpdateFailed.Parameters.AddWithValue("ProductVersion", dRow["ProductVersion"]);
                                    cmdUpdateFailed.Parameters.AddWithValue("ProductBuild", dRow["ProductBuild"]);
                                    cmdUpdateFailed.Parameters.AddWithValue("ScriptSeq", dRow["ScriptSeq"]);
                                    cmdUpdateFailed.ExecuteNonQuery();

                                    if (config != null)
                                    {
                                        connection.Close();
                                        LocalDatabaseLogGalsaroScriptUpdate(false, config, dRow, strErrorMessage, retryCount);
                                        connection.Open();
                                    }

                                    result[0] = "Failed";
                                    result[1] = strErrorMessage;
                                    result[2] = DateTime.Now.ToString("yyyy-MM-dd hh:mm:ss tt");
                                    break;
                                }
                            }
                        }
                    }

                    // Reached after every pending row. result holds the last processed script's
                    // outcome, or nulls if none ran.
                    connection.Close();
                    return result;
                }
                catch (Exception ex)
                {
                    // Any exception outside the per-batch catch, such as a failed row update, ends
                    // the run with null, and rows already updated stay committed.
                    await _exceptionLogService.LogExceptionError("TellaNexUpdateService", "RunUpdateScript-ERP", JsonConvert.SerializeObject(ex), null);
                    return null;
                }
            }
        }

        /// <summary>
        /// Chains the steps for one galsaro database and stops with null at the first one that
        /// fails: table setup, registration in both databases, the version check, then the pending
        /// scripts. RunScript records every null as an "Exception Error" entry, including the case
        /// where the galsaro database is ahead of this build.
        /// </summary>
        private async Task<string[]> RunGalsaroUpdateScript(AcGalsaroConfigurations config)
        {
            // INIT SMART UPDATER SYSTEM TABLE
            bool initSystemTablesAndDataResult = await InitSystemTablesAndData(config);
            if (initSystemTablesAndDataResult)
            {
                // REGISTER SCRIPT
                bool registerScriptResult = await RegisterScript(config);
                if (registerScriptResult)
                {
                    string[] checkGalsaroERPVersionSuitableUpdateResult = CheckGalsaroERPVersionSuitableUpdate(config);
                    // The first entry is the literal text "true" or "false", which
                    // Convert.ToBoolean accepts.
                    if (Convert.ToBoolean(checkGalsaroERPVersionSuitableUpdateResult[0]))
                    {
                        return await RunUpdateScript(config);
                    }
                    else
                    {
                        // A remark is written on the current version's tracking row, with the
                        // galsaro version when it could be read and "Version Not Found" otherwise.
                        if (!string.IsNullOrEmpty(checkGalsaroERPVersionSuitableUpdateResult[1]) && !string.IsNullOrEmpty(checkGalsaroERPVersionSuitableUpdateResult[2]))
                        {
                            string version = checkGalsaroERPVersionSuitableUpdateResult[1] + " Build " + checkGalsaroERPVersionSuitableUpdateResult[2];
                            // The remark goes to the tracking row for this build's version and
                            // build with ScriptSeq 1. The version text comes from the converted
                            // numbers, so a galsaro database at '2025.5' build '0002' is written
                            // as '2025.5 Build 2'.
                            LocalDatabaseLogGalsaroScriptUpdate(true, config, null, null, 0, $"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}: GalsaRo ERP Version has been updated to {version};");
                        }
                        else
                        {
                            // Reached when the galsaro system row is missing or could not be read
                            // and converted.
                            LocalDatabaseLogGalsaroScriptUpdate(true, config, null, null, 0, $"{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}: Version Not Found;");
                        }

                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Returns ["true" or "false", galsaro version, galsaro build]. Any exception leaves it at
        /// "false".
        /// </summary>
        private string[] CheckGalsaroERPVersionSuitableUpdate(AcGalsaroConfigurations config)
        {
            // Defaults to "false", so a missing row or a failed read or conversion keeps the
            // scripts from running.
            string[] returnValue = new string[3];
            returnValue[0] = "false";

            // The read runs in its own one-minute RequiresNew scope, and the galsaro connection
            // opened below enlists in it.
            using var tranScope = new TransactionScope(TransactionScopeOption.RequiresNew, new TransactionOptions
            {
                IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                Timeout = System.TimeSpan.FromMinutes(1),
            }, TransactionScopeAsyncFlowOption.Enabled);
            using (SqlConnection connection = new(EncryptionService.DecodeFromBase64(config.GalsaroConStr)))
            {
                try
                {
                    connection.Open();

                    // READ DATA FROM AcSystemTellaNex
                    StringBuilder sbQueryList = new StringBuilder();
                    sbQueryList.AppendLine("SELECT SystemVersion, SystemBuildNumber ");
                    sbQueryList.AppendLine("FROM AcSystemTellaNex ");
                    // Galsaro system tables are keyed by AcSystemID, which holds the program name.
                    sbQueryList.AppendLine("WHERE AcSystemID=@ProductName");

                    SqlCommand myCommand = new SqlCommand(sbQueryList.ToString(), connection);
                    myCommand.CommandTimeout = 600;
                    myCommand.Parameters.AddWithValue("ProductName", ProgramName);

                    DataTable dtSystem = new DataTable();
                    SqlDataAdapter myDataAdapter = new SqlDataAdapter(myCommand);
                    myDataAdapter.Fill(dtSystem);
                    // Without a row, the version and build entries stay null, which
                    // RunGalsaroUpdateScript reports as Version Not Found.
                    if (dtSystem.Rows.Count > 0)
                    {
                        // Both values are read as text and converted, so '0001' becomes 1. A
                        // non-numeric value throws into the catch and leaves "false".
                        decimal galsaroVersion = Convert.ToDecimal(dtSystem.Rows[0]["SystemVersion"].ToString());
                        int galsaroBuild = Convert.ToInt32(dtSystem.Rows[0]["SystemBuildNumber"].ToString());

                        returnValue[1] = galsaroVersion.ToString();
                        returnValue[2] = galsaroBuild.ToString();

                        // Suitable means the galsaro database is not ahead of this build. With the
                        // application at 2025.4 build 1, a galsaro at 2025.3 or at 2025.4 build 0
                        // or 1 gets "true", and one at 2025.5 gets "false".
                        if (Convert.ToDecimal(ProductVersion) > galsaroVersion)
                        {
                            returnValue[0] = "true";
                            return returnValue;
                        }
                        else if (Convert.ToDecimal(ProductVersion) == galsaroVersion)
                        {
                            if (Convert.ToInt32(ProductBuild) >= galsaroBuild)
                            {
                                returnValue[0] = "true";
                                return returnValue;
                            }
                        }
                    }

                    // Tranction scope Commit
                    tranScope.Complete();
                    connection.Close();
                    return returnValue;
                }
                catch (Exception)
                {
                    // This catch does not log, so the caller only sees "false" with whatever
                    // version fields were already set.
                    tranScope.Complete();
                    return returnValue;
                }
            }
        }

        /// <summary>
        /// Creates AcSmartUpdaterTellaNex in the given database, or in the main one when none is
        /// given. The existence check lets it run on every start.
        /// </summary>
        private async Task<bool> CreateSmartUpdaterTableToDB(string connectionString = null)
        {
            StringBuilder SQLScript = new StringBuilder();
            // Checking dbo.sysobjects with OBJECTPROPERTY IsUserTable finds an existing user
            // table, so a later call changes nothing and still returns true.
            SQLScript.AppendLine("IF not exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[AcSmartUpdaterTellaNex]') and OBJECTPROPERTY(id, N'IsUserTable') = 1)");
            SQLScript.AppendLine("BEGIN");
            SQLScript.AppendLine("CREATE TABLE [dbo].[AcSmartUpdaterTellaNex](");
            SQLScript.AppendLine("[ID] [int] IDENTITY(1,1) NOT NULL,");
            SQLScript.AppendLine("[ProductName] [nvarchar](50) NULL,");
            SQLScript.AppendLine("[ProductVersion] [nvarchar](20) NULL,");
            SQLScript.AppendLine("[ProductBuild] [nvarchar](10) NULL,");
            // RegisterScript always inserts ScriptSeq 1, and RunUpdateScript's updates match rows
            // on product, version, build and ScriptSeq.
            SQLScript.AppendLine("[ScriptSeq] [int] NOT NULL,");
            // File names must fit in 50 characters.
            // 'TellaNex_Galsaro_Upgrade_2025_4_Build0001.sql' uses 45.
            SQLScript.AppendLine("[ScriptFileName] [nvarchar](50) NULL,");
            SQLScript.AppendLine("[IsScriptRun] [nvarchar](1) NULL,");
            SQLScript.AppendLine("[ScriptRunCount] [int] NULL,");
            SQLScript.AppendLine("[IsScriptRunHasError] [nvarchar](1) NULL,");
            SQLScript.AppendLine("[ScriptRunDate] [datetime2](7) NULL,");
            // RunUpdateScript cuts error messages to 4000 characters to fit this column.
            SQLScript.AppendLine("[ErrorLog] [nvarchar](4000) NULL,");
            SQLScript.AppendLine("[ConcurrencyStamp] [nvarchar](50) NULL,");
            SQLScript.AppendLine("CONSTRAINT [PK_AcSmartUpdaterTellaNex] PRIMARY KEY CLUSTERED");
            SQLScript.AppendLine("(");
            SQLScript.AppendLine("[ID] ASC");
            SQLScript.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]");
            SQLScript.AppendLine(") ON [PRIMARY] ");
            SQLScript.AppendLine("END");

            // The DDL runs in a one-minute RequiresNew scope even for the main database, unlike
            // ExecuteNonQueryWithParameters, which uses no scope there.
            using var tranScope = new TransactionScope(
                TransactionScopeOption.RequiresNew,
                new TransactionOptions
                {
                    IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                    Timeout = System.TimeSpan.FromMinutes(1),
                }, TransactionScopeAsyncFlowOption.Enabled);
            using (SqlConnection connection =
                new(string.IsNullOrEmpty(connectionString) ? ConnectionString : connectionString))
            {
                try
                {
                    connection.Open();
                    using (var command =
                        new SqlCommand(SQLScript.ToString(), connection))
                    {
                        command.CommandTimeout = 600;
                        await command.ExecuteNonQueryAsync();
                    }

                    connection.Close();

                    // The commit happens when the scope is disposed at the end of the method,
                    // after the connection has been closed.
                    tranScope.Complete();
                    return true;
                }
                catch (Exception dbEx)
                {
                    // Database Transaction Complete;
                    tranScope.Complete();
                    await _exceptionLogService.LogExceptionError("TellaNexUpdateService", "CreateSmartUpdaterTableToDB", JsonConvert.SerializeObject(dbEx), null);
                    // A false result stops InitSystemTablesAndData before any seed row is
                    // inserted.
                    return false;
                }
            }
        }

        /// <summary>
        /// The main database and galsaro databases use different layouts for AcSystemTellaNex, and
        /// readers must query the matching key column.
        /// </summary>
        private async Task<bool> CreateSystemTableToDB(string connectionString = null)
        {
            StringBuilder SQLScript = new StringBuilder();
            // The main layout has an identity key plus descriptive and audit columns.
            // VersionChecking and GetSystemCurrentVersionWithBuildNumber read it through
            // SystemDesc.
            if (string.IsNullOrEmpty(connectionString))
            {
                SQLScript.AppendLine("IF not exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[AcSystemTellaNex]') and OBJECTPROPERTY(id, N'IsUserTable') = 1)");
                SQLScript.AppendLine("BEGIN");
                SQLScript.AppendLine("CREATE TABLE [dbo].[AcSystemTellaNex](");
                SQLScript.AppendLine("[ID] [int] IDENTITY(1,1) NOT NULL,");
                SQLScript.AppendLine("[SystemDesc] [nvarchar](40) NULL,");
                // Version and build are kept as text of at most 10 characters. VersionChecking
                // converts them to numbers, while the SQL comparisons use them as text.
                SQLScript.AppendLine("[SystemVersion] [nvarchar](10) NULL,");
                SQLScript.AppendLine("[SystemBuildNumber] [nvarchar](10) NULL,");
                SQLScript.AppendLine("[GalsaroCompatibleVersion] [nvarchar](50) NULL,");
                // IsUpdatedLatestVersion, IsSandbox and CreatedOn are NOT NULL with no default, so
                // every insert has to supply them, as the seed insert does.
                SQLScript.AppendLine("[IsUpdatedLatestVersion] [bit] NOT NULL,");
                SQLScript.AppendLine("[IsSandbox] [bit] NOT NULL,");
                SQLScript.AppendLine("[CreatedBy] [nvarchar](50) NULL,");
                SQLScript.AppendLine("[CreatedOn] [datetime2](7) NOT NULL,");
                SQLScript.AppendLine("[ModifiedOn] [datetime2](7) NULL,");
                SQLScript.AppendLine("[ModifiedBy] [nvarchar](50) NULL,");
                SQLScript.AppendLine("[DeletedBy] [nvarchar](50) NULL,");
                SQLScript.AppendLine("[DeletedOn] [datetime2](7) NULL,");
                SQLScript.AppendLine("[ConcurrencyStamp] [nvarchar](50) NULL,");
                SQLScript.AppendLine("CONSTRAINT [PK_AcSystemTellaNex] PRIMARY KEY CLUSTERED");
                SQLScript.AppendLine("(");
                SQLScript.AppendLine("[ID] ASC");
                SQLScript.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]");
                SQLScript.AppendLine(") ON [PRIMARY]");
                SQLScript.AppendLine("END");
            }
            else
            {
                SQLScript.AppendLine("IF not exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[AcSystemTellaNex]') and OBJECTPROPERTY(id, N'IsUserTable') = 1)");
                SQLScript.AppendLine("BEGIN");
                SQLScript.AppendLine("CREATE TABLE [dbo].[AcSystemTellaNex](");
                // Galsaro layout: keyed by AcSystemID, which holds the program name.
                SQLScript.AppendLine("[AcSystemID] [nvarchar](40) NOT NULL,");
                SQLScript.AppendLine("[SystemVersion] [nvarchar](10) NULL,");
                SQLScript.AppendLine("[SystemBuildNumber] [nvarchar](10) NULL,");
                // EditDate is NOT NULL, so the galsaro seed supplies GETDATE().
                SQLScript.AppendLine("[EditDate] [datetime2](7) NOT NULL,");
                SQLScript.AppendLine("CONSTRAINT [PK_AcSystemTellaNex] PRIMARY KEY CLUSTERED");
                SQLScript.AppendLine("(");
                // Keying on AcSystemID allows at most one row per program name in a galsaro
                // database.
                SQLScript.AppendLine("[AcSystemID] ASC");
                SQLScript.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]");
                SQLScript.AppendLine(") ON [PRIMARY]");
                SQLScript.AppendLine("END");
            }

            using var tranScope = new TransactionScope(
                TransactionScopeOption.RequiresNew,
                new TransactionOptions
                {
                    IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                    Timeout = System.TimeSpan.FromMinutes(1),
                }, TransactionScopeAsyncFlowOption.Enabled);
            // A null or empty connection string selects the main database.
            using (SqlConnection connection =
                new(string.IsNullOrEmpty(connectionString) ? ConnectionString : connectionString))
            {
                try
                {
                    connection.Open();
                    using (var command =
                        new SqlCommand(SQLScript.ToString(), connection))
                    {
                        command.CommandTimeout = 600;
                        await command.ExecuteNonQueryAsync();
                    }

                    connection.Close();

                    tranScope.Complete();
                    return true;
                }
                catch (Exception dbEx)
                {
                    // Database Transaction Complete;
                    tranScope.Complete();
                    await _exceptionLogService.LogExceptionError("TellaNexUpdateService", "CreateSystemTableToDB", JsonConvert.SerializeObject(dbEx), null);
                    return false;
                }
            }
        }

        /// <summary>
        /// Seeds version 2024.3 build 0000, the same version as the entry registered as already
        /// run. On a fresh database the pending query therefore looks for rows above '2024.3 Build
        /// 0000' and starts at 2024.4 build 0000.
        /// </summary>
        private async Task<bool> InsertDefaultRecord_AcSystemTellaNex(string connectionString = null)
        {
            StringBuilder SQLScript = new StringBuilder();
            if (string.IsNullOrEmpty(connectionString))
            {
                // The seed goes in only when the table has no rows at all, whatever their program
                // name, so an existing row is never overwritten.
                SQLScript.AppendLine("IF not exists (SELECT * FROM AcSystemTellaNex)");
                SQLScript.AppendLine("BEGIN");
                SQLScript.AppendLine("INSERT INTO AcSystemTellaNex(SystemDesc,SystemVersion,SystemBuildNumber,GalsaroCompatibleVersion,IsUpdatedLatestVersion,IsSandbox,CreatedBy,CreatedOn)");
                SQLScript.AppendLine("VALUES(@SystemDesc,@SystemVersion,@SystemBuildNumber,@GalsaroCompatibleVersion,@IsUpdatedLatestVersion,@IsSandbox,@CreatedBy,GETDATE())");
                SQLScript.AppendLine("END");
            }
            else
            {
                SQLScript.AppendLine("IF not exists (SELECT * FROM AcSystemTellaNex)");
                SQLScript.AppendLine("BEGIN");
                SQLScript.AppendLine("INSERT INTO AcSystemTellaNex(AcSystemID,SystemVersion,SystemBuildNumber,EditDate)");
                SQLScript.AppendLine("VALUES(@SystemID,@SystemVersion,@SystemBuildNumber,GETDATE())");
                SQLScript.AppendLine("END");
            }

            using var tranScope = new TransactionScope(
                TransactionScopeOption.RequiresNew,
                new TransactionOptions
                {
                    IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                    Timeout = System.TimeSpan.FromMinutes(1),
                }, TransactionScopeAsyncFlowOption.Enabled);
            using (SqlConnection connection =
                new(string.IsNullOrEmpty(connectionString) ? ConnectionString : connectionString))
            {
                try
                {
                    connection.Open();
                    using (var command =
                        new SqlCommand(SQLScript.ToString(), connection))
                    {
                        if (string.IsNullOrEmpty(connectionString))
                        {
                            command.Parameters.AddWithValue("SystemDesc", ProgramName);
                            command.Parameters.AddWithValue("SystemVersion", "2024.3");
                            command.Parameters.AddWithValue("SystemBuildNumber", "0000");
                            command.Parameters.AddWithValue("GalsaroCompatibleVersion", "2024.4 Build 0000 Hotfix 0002");
                            command.Parameters.AddWithValue("IsUpdatedLatestVersion", true);
                            command.Parameters.AddWithValue("IsSandbox", true);
                            command.Parameters.AddWithValue("CreatedBy", "TellaNex");
                        }
                        else
                        {
                            // The galsaro layout stores the program name in its key column
                            // AcSystemID.
                            command.Parameters.AddWithValue("SystemID", ProgramName);
                            command.Parameters.AddWithValue("SystemVersion", "2024.3");
                            command.Parameters.AddWithValue("SystemBuildNumber", "0000");
                        }

                        command.CommandTimeout = 600;
                        await command.ExecuteNonQueryAsync();
                    }

                    connection.Close();

                    tranScope.Complete();
                    return true;
                }
                catch (Exception dbEx)
                {
                    // Database Transaction Complete;
                    tranScope.Complete();
                    await _exceptionLogService.LogExceptionError("TellaNexUpdateService", "InsertDefaultRecord_AcSystemTellaNex", JsonConvert.SerializeObject(dbEx), null);
                    return false;
                }
            }
        }

        /// <summary>
        /// Seeds the 2024.3 build 0000 row as already run with count 1. RegisterScript's IF NOT
        /// EXISTS then skips that version, and RunUpdateScript has a successful row to compare
        /// against.
        /// </summary>
        private async Task<bool> InsertDefaultRecord_AcSmartUpdaterTellaNex(string connectionString = null)
        {
            StringBuilder SQLScript = new StringBuilder();
            SQLScript.AppendLine("IF not exists (SELECT * FROM AcSmartUpdaterTellaNex)");
            SQLScript.AppendLine("BEGIN");
            SQLScript.AppendLine("INSERT INTO AcSmartUpdaterTellaNex(ProductName,ProductVersion,ProductBuild,ScriptSeq,ScriptFileName,IsScriptRun,ScriptRunCount,IsScriptRunHasError,ScriptRunDate,ErrorLog)");
            SQLScript.AppendLine("VALUES(@ProductName,N'2024.3',N'0000',1,@ScriptFileName,N'Y',1,N'N',GETDATE(),N'')");
            SQLScript.AppendLine("END");

            using var tranScope = new TransactionScope(
                TransactionScopeOption.RequiresNew,
                new TransactionOptions
                {
                    IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                    Timeout = System.TimeSpan.FromMinutes(1),
                }, TransactionScopeAsyncFlowOption.Enabled);
            using (SqlConnection connection =
                new(string.IsNullOrEmpty(connectionString) ? ConnectionString : connectionString))
            {
                try
                {
                    connection.Open();
                    using (var command =
                        new SqlCommand(SQLScript.ToString(), connection))
                    {
                        command.Parameters.AddWithValue("ProductName", ProgramName);
                        // The file name follows the target: the main script name when no
                        // connection string is given and the galsaro one otherwise, matching the
                        // first entry of the corresponding registration list.
                        command.Parameters.AddWithValue("ScriptFileName", string.IsNullOrEmpty(connectionString) ? "TellaNex_Upgrade_2024_3_Build0000.sql" : "TellaNex_Galsaro_Upgrade_2024_3_Build0000.sql");
                        command.CommandTimeout = 600;
                        await command.ExecuteNonQueryAsync();
                    }

                    connection.Close();

                    tranScope.Complete();
                    return true;
                }
                catch (Exception dbEx)
                {
                    // Database Transaction Complete;
                    tranScope.Complete();
                    await _exceptionLogService.LogExceptionError("TellaNexUpdateService", "InsertDefaultRecord_AcSmartUpdaterTellaNex", JsonConvert.SerializeObject(dbEx), null);
                    return false;
                }
            }
        }

        /// <summary>
        /// Returns the target database's 'version Build build' text, which RegisterScript's DELETE
        /// and RunUpdateScript's pending query use as their cutoff. An exception leaves an empty
        /// string.
        /// </summary>
        private async Task<string> GetSystemCurrentVersionWithBuildNumber(string connectionString = null)
        {
            string result = string.Empty;

            if (!string.IsNullOrEmpty(connectionString))
            {
                using var tranScope = new TransactionScope(
                   TransactionScopeOption.RequiresNew,
                new TransactionOptions
                {
                    IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                    Timeout = System.TimeSpan.FromMinutes(1),
                }, TransactionScopeAsyncFlowOption.Enabled);
                using (SqlConnection connection = new(connectionString))
                {
                    try
                    {
                        connection.Open();
                        // In this branch connectionString is never empty, so the galsaro key
                        // column AcSystemID is always the one queried.
                        SqlCommand command =
                            new("SELECT * FROM AcSystemTellaNex WHERE " + (string.IsNullOrEmpty(connectionString) ? "SystemDesc=@ProgramName" : "AcSystemID=@ProgramName") + " ", connection);
                        command.Parameters.AddWithValue("ProgramName", ProgramName);
                        DataTable dtSystem = new DataTable();
                        SqlDataAdapter adapter = new SqlDataAdapter(command);
                        adapter.Fill(dtSystem);
                        if (dtSystem.Rows.Count > 0)
                        {
                            // For a row holding '2025.3' and '0001', the result is '2025.3 Build
                            // 0001'.
                            result = string.Format("{0} Build {1}", dtSystem.Rows[0]["SystemVersion"], dtSystem.Rows[0]["SystemBuildNumber"]);
                        }
                        else
                        {
                            // With no system row the database is taken to be at this build,
                            // '2025.4 Build 0001'. No registered row compares above that, so
                            // nothing is deleted or run.
                            result = $"{ProductVersion} Build {ProductBuild}";
                        }

                        // Database Transaction Complete;
                        tranScope.Complete();
                        connection.Close();
                    }
                    catch (Exception ex)
                    {
                        // The scope here only covered a read. The error is logged and the empty
                        // result returned.
                        tranScope.Complete();
                        await _exceptionLogService.LogExceptionError("TellaNexUpdateService", "GetSystemCurrentVersionWithBuildNumber-Galsaro", JsonConvert.SerializeObject(ex), null);
                    }
                }
            }
            else
            {
                using SqlConnection connection = new(ConnectionString);
                try
                {
                    connection.Open();
                    // Here connectionString is null, so the main layout's SystemDesc column is
                    // queried.
                    SqlCommand command =
                        new("SELECT * FROM AcSystemTellaNex WHERE " + (string.IsNullOrEmpty(connectionString) ? "SystemDesc=@ProgramName" : "AcSystemID=@ProgramName") + " ", connection);
                    command.Parameters.AddWithValue("ProgramName", ProgramName);
                    DataTable dtSystem = new DataTable();
                    SqlDataAdapter adapter = new SqlDataAdapter(command);
                    adapter.Fill(dtSystem);
                    if (dtSystem.Rows.Count > 0)
                    {
                        result = string.Format("{0} Build {1}", dtSystem.Rows[0]["SystemVersion"], dtSystem.Rows[0]["SystemBuildNumber"]);
                    }
                    else
                    {
                        result = $"{ProductVersion} Build {ProductBuild}";
                    }

                    connection.Close();
                }
                catch (Exception ex)
                {
                    await _exceptionLogService.LogExceptionError("TellaNexUpdateService", "GetSystemCurrentVersionWithBuildNumber-ERP", JsonConvert.SerializeObject(ex), null);
                }
            }

            return result;
        }

        /// <summary>
        /// The galsaro path runs inside its own RequiresNew scope, and the main path runs without
        /// one. Failures log the query text along with the exception.
        /// </summary>
        private async Task<bool> ExecuteNonQuery(string query, string connectionString = null)
        {
            // ENABLE DISTRIBUTED TRANSACTIONS
            if (OperatingSystem.IsWindows())
            System.Transactions.TransactionManager.ImplicitDistributedTransactions = true;

            if (!string.IsNullOrEmpty(connectionString))
            {
                using var tranScope = new TransactionScope(TransactionScopeOption.RequiresNew, new TransactionOptions
                {
                    IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                    Timeout = System.TimeSpan.FromMinutes(1),
                }, TransactionScopeAsyncFlowOption.Enabled);
                using (SqlConnection connection = new(connectionString))
                {
                    try
                    {
                        connection.Open();
                        using (var command = new SqlCommand(query, connection) { CommandTimeout = 600 })
                        {
                            command.ExecuteNonQuery();
                            tranScope.Complete();
                            connection.Close();
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Database Transaction Complete;
                        tranScope.Complete();
                        await _exceptionLogService.LogExceptionError("TellaNexUpdateService", "ExecuteNonQuery-Galsaro", $"{query};{JsonConvert.SerializeObject(ex)}", null);
                        return false;
                    }
                }
            }
            else
            {
                using SqlConnection connection = new(ConnectionString);
                try
                {
                    connection.Open();
                    using (var command = new SqlCommand(query, connection) { CommandTimeout = 600 })
                    {
                        command.ExecuteNonQuery();
                        connection.Close();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    await _exceptionLogService.LogExceptionError("TellaNexUpdateService", "ExecuteNonQuery-ERP", $"{query};{JsonConvert.SerializeObject(ex)}", null);
                    return false;
                }
            }
        }

        /// <summary>
        /// Runs one text command with named parameters, either against the given database inside a
        /// one-minute RequiresNew scope or against the main database without a scope. On failure it
        /// logs the query text with the exception and returns false.
        /// </summary>
        private async Task<bool> ExecuteNonQueryWithParameters(string query, IConfiguration configuration, Dictionary<string, object> parameters, string connectionString = null)
        {
            // ENABLE DISTRIBUTED TRANSACTIONS
            if (OperatingSystem.IsWindows())
            System.Transactions.TransactionManager.ImplicitDistributedTransactions = true;

            if (!string.IsNullOrEmpty(connectionString))
            {
                using var tranScope = new TransactionScope(TransactionScopeOption.RequiresNew, new TransactionOptions
                {
                    IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                    Timeout = System.TimeSpan.FromMinutes(1),
                }, TransactionScopeAsyncFlowOption.Enabled);
                using (SqlConnection connection = new(connectionString))
                {
                    try
                    {
                        connection.Open();
                        using (var command = new SqlCommand(query, connection) { CommandTimeout = 600 })
                        {
                            // Each dictionary entry becomes one parameter through AddWithValue.
                            // RegisterScript and RegisterGalsaroScript pass only
                            // SystemVersionWithBuildNumber.
                            foreach (var param in parameters)
                            {
                                command.Parameters.AddWithValue(param.Key, param.Value);
                            }

                            command.ExecuteNonQuery();
                            // Complete comes before the connection closes, and the commit itself
                            // happens when the scope is disposed on leaving the method.
                            tranScope.Complete();
                            connection.Close();
                            return true;
                        }
                    }
                    catch (Exception ex)
                    {
                        // Database Transaction Complete;
                        tranScope.Complete();
                        await _exceptionLogService.LogExceptionError("TellaNexUpdateService", "ExecuteNonQueryWithParameters-Galsaro", $"{query};{JsonConvert.SerializeObject(ex)}", null);
                        return false;
                    }
                }
            }
            else
            {
                using SqlConnection connection = new(ConnectionString);
                try
                {
                    connection.Open();
                    using (var command = new SqlCommand(query, connection) { CommandTimeout = 600 })
                    {
                        foreach (var param in parameters)
                        {
                            command.Parameters.AddWithValue(param.Key, param.Value);
                        }

                        command.ExecuteNonQuery();
                        connection.Close();
                        return true;
                    }
                }
                catch (Exception ex)
                {
                    await _exceptionLogService.LogExceptionError("TellaNexUpdateService", "ExecuteNonQueryWithParameters-ERP", $"{query};{JsonConvert.SerializeObject(ex)}", null);
                    return false;
                }
            }
        }

        /// <summary>
        /// Creates AcSmartUpdaterGalsaro in the main database only, where each galsaro database's
        /// script outcomes are mirrored by configuration ID. Like the other create methods, it
        /// leaves an existing table alone and returns true.
        /// </summary>
        private async Task<bool> CreateGalsaroSmartUpdaterTableToDB()
        {
            StringBuilder SQLScript = new StringBuilder();
            SQLScript.AppendLine("IF not exists (select * from dbo.sysobjects where id = object_id(N'[dbo].[AcSmartUpdaterGalsaro]') and OBJECTPROPERTY(id, N'IsUserTable') = 1)");
            SQLScript.AppendLine("BEGIN");
            SQLScript.AppendLine("CREATE TABLE [dbo].[AcSmartUpdaterGalsaro](");
            SQLScript.AppendLine("[ID] [int] IDENTITY(1,1) NOT NULL,");
            // Holds the configuration ID as uppercase text, which is how every writer in this
            // class formats it.
            SQLScript.AppendLine("[AcGalsaroConfigurationID] [nvarchar](50) NULL,");
            SQLScript.AppendLine("[ProductName] [nvarchar](50) NULL,");
            SQLScript.AppendLine("[ProductVersion] [nvarchar](20) NULL,");
            SQLScript.AppendLine("[ProductBuild] [nvarchar](10) NULL,");
            SQLScript.AppendLine("[ScriptSeq] [int] NOT NULL,");
            SQLScript.AppendLine("[ScriptFileName] [nvarchar](50) NULL,");
            SQLScript.AppendLine("[IsScriptRun] [nvarchar](1) NULL,");
            SQLScript.AppendLine("[ScriptRunCount] [int] NULL,");
            SQLScript.AppendLine("[IsScriptRunHasError] [nvarchar](1) NULL,");
            SQLScript.AppendLine("[ScriptRunDate] [datetime2](7) NULL,");
            SQLScript.AppendLine("[ErrorLog] [nvarchar](4000) NULL,");
            // Remarks is limited to 1000 characters, and the success updates keep only its last
            // 1000 through RIGHT.
            SQLScript.AppendLine("[Remarks] [nvarchar](1000) NULL,");
            SQLScript.AppendLine("[ConcurrencyStamp] [nvarchar](50) NULL,");
            SQLScript.AppendLine("CONSTRAINT [PK_AcSmartUpdaterGalsaro] PRIMARY KEY CLUSTERED");
            SQLScript.AppendLine("(");
            SQLScript.AppendLine("[ID] ASC");
            SQLScript.AppendLine(")WITH (PAD_INDEX = OFF, STATISTICS_NORECOMPUTE = OFF, IGNORE_DUP_KEY = OFF, ALLOW_ROW_LOCKS = ON, ALLOW_PAGE_LOCKS = ON) ON [PRIMARY]");
            SQLScript.AppendLine(") ON [PRIMARY] ");
            SQLScript.AppendLine("END");

            using var tranScope = new TransactionScope(
                TransactionScopeOption.RequiresNew,
                new TransactionOptions
                {
                    IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                    Timeout = System.TimeSpan.FromMinutes(1),
                }, TransactionScopeAsyncFlowOption.Enabled);
            using (SqlConnection connection =
                new(ConnectionString))
            {
                try
                {
                    connection.Open();
                    using (var command =
                        new SqlCommand(SQLScript.ToString(), connection))
                    {
                        command.CommandTimeout = 600;
                        await command.ExecuteNonQueryAsync();
                    }

                    connection.Close();

                    tranScope.Complete();
                    return true;
                }
                catch (Exception dbEx)
                {
                    // Database Transaction Complete;
                    tranScope.Complete();
                    await _exceptionLogService.LogExceptionError("TellaNexUpdateService", "CreateGalsaroSmartUpdaterTableToDB", JsonConvert.SerializeObject(dbEx), null);
                    return false;
                }
            }
        }

        /// <summary>
        /// Runs the UPDATE statements collected by RunUpdateScript's galsaro branch as one batch on
        /// the main database, with no transaction scope. No command timeout is set, so the
        /// SqlCommand default applies.
        /// </summary>
        private async Task<bool> LocalDatabaseLogGalsaroScriptUpdate(string updateScript)
        {
            using SqlConnection connection = new(ConnectionString);
            try
            {
                connection.Open();
                using (var command = new SqlCommand(updateScript, connection))
                {
                    command.ExecuteNonQuery();
                    connection.Close();
                    return true;
                }
            }
            catch (Exception ex)
            {
                await _exceptionLogService.LogExceptionError("TellaNexUpdateService", "LocalDatabaseLogGalsaroScriptUpdate-UpdateScript", JsonConvert.SerializeObject(ex), null);
                return false;
            }
        }

        /// <summary>
        /// Writes one galsaro outcome to the main database's AcSmartUpdaterGalsaro. Without a data
        /// row, the row for this build's ProductVersion and ProductBuild with ScriptSeq 1 is
        /// targeted.
        /// </summary>
        private async Task<bool> LocalDatabaseLogGalsaroScriptUpdate(bool isSuccess, AcGalsaroConfigurations config, DataRow dataRow = null, string strErrorMessage = null, int retryCount = 0, string remarks = null)
        {
            using SqlConnection connection = new(ConnectionString);
            try
            {
                connection.Open();
                // A success keeps ScriptRunDate at its first value through ISNULL, clears
                // ErrorLog, and appends remarks to Remarks, keeping only the last 1000 characters.
                if (isSuccess)
                {
                    SqlCommand cmdUpdateSuccess = new SqlCommand(
                        "UPDATE AcSmartUpdaterGalsaro SET IsScriptRun=@IsScriptRun,ScriptRunCount=@ScriptRunCount,IsScriptRunHasError=@IsScriptRunHasError,ScriptRunDate=ISNULL(ScriptRunDate, GETDATE()),ErrorLog='',Remarks=RIGHT(ISNULL(Remarks, '')+@Remarks, 1000) " +
                        "WHERE ProductName=@ProductName AND ProductVersion = @ProductVersion AND ProductBuild=@ProductBuild AND ScriptSeq=@ScriptSeq AND AcGalsaroConfigurationID=@AcGalsaroConfigurationID", connection);
                    // With a data row, ScriptRunCount comes from retryCount, and RunUpdateScript
                    // passes 1.
                    if (dataRow != null)
                    {
                        cmdUpdateSuccess.Parameters.AddWithValue("IsScriptRun", "Y");
                        cmdUpdateSuccess.Parameters.AddWithValue("IsScriptRunHasError", "N");
                        cmdUpdateSuccess.Parameters.AddWithValue("ScriptRunCount", retryCount);
                        cmdUpdateSuccess.Parameters.AddWithValue("ProductName", dataRow["ProductName"]);
                        cmdUpdateSuccess.Parameters.AddWithValue("ProductVersion", dataRow["ProductVersion"]);
                        cmdUpdateSuccess.Parameters.AddWithValue("ProductBuild", dataRow["ProductBuild"]);
                        cmdUpdateSuccess.Parameters.AddWithValue("ScriptSeq", dataRow["ScriptSeq"]);
                        // The ID is uppercased to match the text RegisterGalsaroScript inserted.
                        cmdUpdateSuccess.Parameters.AddWithValue("AcGalsaroConfigurationID", config.ID.ToString().ToUpper());
                        cmdUpdateSuccess.Parameters.AddWithValue("Remarks", remarks ?? string.Empty);
                    }
                    else
                    {
                        // Without a data row, the update targets this build's version and build
                        // with ScriptSeq 1 and always writes count 1, whatever retryCount was
                        // passed.
                        cmdUpdateSuccess.Parameters.AddWithValue("IsScriptRun", "Y");
                        cmdUpdateSuccess.Parameters.AddWithValue("IsScriptRunHasError", "N");
                        cmdUpdateSuccess.Parameters.AddWithValue("ScriptRunCount", 1);
                        cmdUpdateSuccess.Parameters.AddWithValue("ProductName", ProgramName);
                        cmdUpdateSuccess.Parameters.AddWithValue("ProductVersion", ProductVersion);
                        cmdUpdateSuccess.Parameters.AddWithValue("ProductBuild", ProductBuild);
                        cmdUpdateSuccess.Parameters.AddWithValue("ScriptSeq", 1);
                        cmdUpdateSuccess.Parameters.AddWithValue("AcGalsaroConfigurationID", config.ID.ToString().ToUpper());
                        cmdUpdateSuccess.Parameters.AddWithValue("Remarks", remarks ?? string.Empty);
                    }

                    cmdUpdateSuccess.ExecuteNonQuery();
                    cmdUpdateSuccess = null;
                }
                else
                {
                    // The failure path reads both the data row and the error message. With either
                    // one null the method throws into its catch and returns false.
                    SqlCommand cmdUpdateFailed = new SqlCommand(
                        "UPDATE AcSmartUpdaterGalsaro SET ScriptRunCount=@ScriptRunCount,IsScriptRunHasError=@IsScriptRunHasError,ErrorLog=@ErrorLog,ScriptRunDate=GetDate(),Remarks=ISNULL(Remarks, '')+@Remarks " +
                        "WHERE ProductName=@ProductName AND ProductVersion = @ProductVersion AND ProductBuild=@ProductBuild AND ScriptSeq=@ScriptSeq AND AcGalsaroConfigurationID=@AcGalsaroConfigurationID", connection);

                    cmdUpdateFailed.Parameters.AddWithValue("IsScriptRunHasError", "Y");
                    if (strErrorMessage.Length > 4000)
                        strErrorMessage = strErrorMessage.Substring(0, 4000);

                    cmdUpdateFailed.Parameters.AddWithValue("ScriptRunCount", retryCount);
                    cmdUpdateFailed.Parameters.AddWithValue("ErrorLog", strErrorMessage);
                    cmdUpdateFailed.Parameters.AddWithValue("ProductName", dataRow["ProductName"]);
                    cmdUpdateFailed.Parameters.AddWithValue("ProductVersion", dataRow["ProductVersion"]);
                    cmdUpdateFailed.Parameters.AddWithValue("ProductBuild", dataRow["ProductBuild"]);
                    cmdUpdateFailed.Parameters.AddWithValue("ScriptSeq", dataRow["ScriptSeq"]);
                    cmdUpdateFailed.Parameters.AddWithValue("AcGalsaroConfigurationID", config.ID.ToString().ToUpper());
                    cmdUpdateFailed.Parameters.AddWithValue("Remarks", remarks ?? string.Empty);
                    cmdUpdateFailed.ExecuteNonQuery();
                    cmdUpdateFailed = null;
                }

                connection.Close();
                return true;
            }
            catch (Exception ex)
            {
                await _exceptionLogService.LogExceptionError("TellaNexUpdateService", "LocalDatabaseLogGalsaroScriptUpdate", JsonConvert.SerializeObject(ex), null);
                return false;
            }
        }

        /// <summary>
        /// Registers the galsaro script rows for one configuration in the main database's
        /// AcSmartUpdaterGalsaro.
        /// </summary>
        private async Task<bool> RegisterGalsaroScript(AcGalsaroConfigurations config)
        {
            try
            {
                // SELECT JALRETRO SYSTEMVERSION 
                var SystemVersionWithBuildNumber = await GetSystemCurrentVersionWithBuildNumber();

                // DELETE
                StringBuilder sqlScript = new StringBuilder();
                // The cutoff is the main database's version string, since the call above passes no
                // connection string. The DELETE touches only this configuration's rows.
                sqlScript.AppendLine($"DELETE AcSmartUpdaterGalsaro WHERE ProductName = N'{ProgramName}' AND IsScriptRun = 'N' AND IsScriptRunHasError = 'N' AND (ProductVersion + ' Build ' + ProductBuild) > @SystemVersionWithBuildNumber AND AcGalsaroConfigurationID = N'{config.ID.ToString().ToUpper()}'");

                (string version, string build, string script, string IsScriptRun, string ScriptRunCount)[] versions = new (string, string, string, string, string)[]
                {
                       ("2024.3", "0000", "TellaNex_Galsaro_Upgrade_2024_3_Build0000.sql", "Y", "1"),
                       ("2024.4", "0000", "TellaNex_Galsaro_Upgrade_2024_4_Build0000.sql", "N", "0"),
                       ("2024.4", ProductBuild, "TellaNex_Galsaro_Upgrade_2024_4_Build0001.sql", "N", "0"),
                       ("2024.4", "0002", "TellaNex_Galsaro_Upgrade_2024_4_Build0002.sql", "N", "0"),
                       ("2024.4", "0003", "TellaNex_Galsaro_Upgrade_2024_4_Build0003.sql", "N", "0"),
                       ("2024.4", "0004", "TellaNex_Galsaro_Upgrade_2024_4_Build0004.sql", "N", "0"),
                       ("2024.4", "0005", "TellaNex_Galsaro_Upgrade_2024_4_Build0005.sql", "N", "0"),
                       ("2024.4", "0006", "TellaNex_Galsaro_Upgrade_2024_4_Build0006.sql", "N", "0"),
                       ("2024.4", "0007", "TellaNex_Galsaro_Upgrade_2024_4_Build0007.sql", "N", "0"),
                       ("2025.1", "0000", "TellaNex_Galsaro_Upgrade_2025_1_Build0000.sql", "N", "0"),
                       ("2025.1", ProductBuild, "TellaNex_Galsaro_Upgrade_2025_1_Build0001.sql", "N", "0"),
                       ("2025.1", "0002", "TellaNex_Galsaro_Upgrade_2025_1_Build0002.sql", "N", "0"),
                       ("2025.1", "0003", "TellaNex_Galsaro_Upgrade_2025_1_Build0003.sql", "N", "0"),
                       ("2025.2", "0000", "TellaNex_Galsaro_Upgrade_2025_2_Build0000.sql", "N", "0"),
                       ("2025.2", ProductBuild, "TellaNex_Galsaro_Upgrade_2025_2_Build0001.sql", "N", "0"),
                       ("2025.3", "0000", "TellaNex_Galsaro_Upgrade_2025_3_Build0000.sql", "N", "0"),
                       ("2025.3", ProductBuild, "TellaNex_Galsaro_Upgrade_2025_3_Build0001.sql", "N", "0"),
                       (ProductVersion, "0000", "TellaNex_Galsaro_Upgrade_2025_4_Build0000.sql", "N", "0"),
                       (ProductVersion, ProductBuild, "TellaNex_Galsaro_Upgrade_2025_4_Build0001.sql", "N", "0"),
                };

                // UPDATE SCRIPT
                foreach (var (version, build, script, IsScriptRun, ScriptRunCount) in versions)
                {
                    // The key also includes the configuration ID, so each galsaro database has its
                    // own set of tracking rows in the main database.
                    sqlScript.AppendLine($"IF NOT EXISTS (SELECT 1 FROM AcSmartUpdaterGalsaro WHERE ProductName = N'{ProgramName}' AND ProductVersion = N'{version}' AND ProductBuild = N'{build}' AND AcGalsaroConfigurationID = N'{config.ID.ToString().ToUpper()}') BEGIN");
                    sqlScript.AppendLine($"INSERT INTO AcSmartUpdaterGalsaro (AcGalsaroConfigurationID, ProductName, ProductVersion, ProductBuild, ScriptSeq, ScriptFileName, IsScriptRun, ScriptRunCount, IsScriptRunHasError, ScriptRunDate, ErrorLog, Remarks)");
                    // Each row carries this configuration's uppercase ID first, and ErrorLog and
                    // Remarks start as empty strings rather than NULL.
                    sqlScript.AppendLine($"VALUES (N'{config.ID.ToString().ToUpper()}' ,N'{ProgramName}', N'{version}', N'{build}', 1, N'{script}', N'{IsScriptRun}', {ScriptRunCount}, N'N', {((IsScriptRun == "Y") ? "GETDATE()" : "NULL")}, N'', N'')");
                    sqlScript.AppendLine("END");
                }

                // EXECUTE QUERY
                bool executeResult = await ExecuteNonQueryWithParameters(sqlScript.ToString(), _configuration,
                    new Dictionary<string, object> { { "SystemVersionWithBuildNumber", SystemVersionWithBuildNumber } });
                // No connection string is passed, so the batch runs against the main database
                // without a transaction scope.
                if (!executeResult)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }
            catch (Exception ex)
            {
                await _exceptionLogService.LogExceptionError("TellaNexUpdateService", "RegisterGalsaroScript", JsonConvert.SerializeObject(ex), null);
                return false;
            }
        }
    }
}
