using JalreTro.Domain.Entities.WelroNia;
using JalreTro.Domain.Entities;
using Microsoft.Data.SqlClient;
using System.Text.Json.Serialization;
using JalreTro.Application.Common.Models.WelroNia;


namespace JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup
{
    public class CheckWelroNiaSetupResponse
    {
        /// <summary>
        /// Every flag defaults to false, so each stays false unless explicitly set.
        /// CurrentConnection may be null.
        /// </summary>
        public bool IsWelroNiaSetup { get; set; } = false;
        public bool IsWelroNiaDBConnectionActivate { get; set; } = false;

        public bool IsWelroNiaDBConnectionExist { get; set; } = false;

        public bool IsWelroNiaSysDocNoExist { get; set; } = false;

        public bool IsWelroNiaSysSettingsExist { get; set; } = false;

        public AcWelroNiaConnections CurrentConnection { get; set; }

        /// <summary>
        /// Why the check failed; empty when the setup is complete.
        /// </summary>
        public string Message { get; set; } = string.Empty;

        /// <summary>
        /// 200 when the setup is complete, 400 otherwise.
        /// </summary>
        public int StatusCode => IsWelroNiaSetup ? 200 : 400;

        /// <summary>
        /// The terminal the check was made for, as the request named it.
        /// </summary>
        public string? TerminalID { get; set; }

        /// <summary>
        /// The GalsaRo configuration the connection belongs to.
        /// </summary>
        /// <summary>
        /// The connection the check was asked for.
        /// </summary>
        public string? ConnectionID { get; set; }

        public string? CompanyID => CurrentConnection?.AcDYMCompanyID;

        /// <summary>
        /// Where the company's configuration is kept: the connection asked for.
        /// </summary>
        public string? CompanyConfigurationPath => ConnectionID;

        /// <summary>
        /// True when the company's configuration is in place, that is when the setup is complete.
        /// </summary>
        public bool CheckPath() => IsWelroNiaSetup;

        /// <summary>
        /// When the connection last posted a goods return note to the ERP; DateTime.MinValue before
        /// the first.
        /// </summary>
        public DateTime LastSyncOn { get; set; } = DateTime.MinValue;

        public string? GalsaroConfigurationID => CurrentConnection?.AcGalsaroConfigurationID;

        /// <summary>
        /// The connection's stock-adjustment settings; empty when it has no settings row.
        /// </summary>
        public GalsaroStockAdjustmentConfig GalsaroStockAdjustmentConfig { get; set; } = new();

        /// <summary>
        /// The database that keeps the connection's documents and runs the WelroNia procedures,
        /// which reach the connection's ERP database themselves. Null when no connection was found.
        /// </summary>
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string? ConnectionString { get; set; }

        /// <summary>
        /// The connection's ERP database (its GalsaRo configuration's connection string, decoded).
        /// Null when the configuration or its connection string is missing.
        /// </summary>
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public string? GalsaRoConnectionString { get; set; }

        /// <summary>
        /// True when the setup is incomplete or its connection was not found.
        /// </summary>
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public bool hasError => !IsWelroNiaSetup || CurrentConnection == null;

        private SqlConnection? _dynaConnection;

        /// <summary>
        /// A connection (not opened) to ConnectionString, the same one on every read; null when there
        /// is no connection string.
        /// </summary>
        [JsonIgnore]
        [Newtonsoft.Json.JsonIgnore]
        public SqlConnection? dynaConnection => ConnectionString == null ? null : _dynaConnection ??= new SqlConnection(ConnectionString);
    }
}
