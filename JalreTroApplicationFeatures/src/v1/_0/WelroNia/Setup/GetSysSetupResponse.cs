/*
 * Response model for one connection: its identifying fields, nested settings, doc-number list,
 * barcode-rule list and the connection's ConcurrencyStamp. MapFromEntity is shared by the
 * single-connection handler, which passes loaded rows, and by the list handler, which passes empty
 * lists and a fresh settings entity.
 */
using JalreTro.AppResources;
using JalreTro.Domain.Entities.WelroNia;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup
{
    public class GetSysSetupResponse
    {
        public string ConnectionID { get; set; }
        public string CompanyID { get; set; }
        public string GalsaroName { get; set; }
        public string GalsaroConfigurationID { get; set; }
        public bool Enabled { get; set; }
        public GetSysSettingsResponse SysSettings { get; set; }
        public List<GetSysDocNoResponse> SysDocNoList { get; set; } = new List<GetSysDocNoResponse>();
        public List<GetSysBarcodeScanRuleResponse> SysBarcodeScanRuleList { get; set; } = new List<GetSysBarcodeScanRuleResponse>();
        public string ConcurrencyStamp { get; set; }

        /// <summary>
        /// Every argument must be non-null; a null connection, list or sysSettings throws during
        /// mapping.
        /// </summary>
        public static GetSysSetupResponse MapFromEntity(AcWelroNiaConnections connection, List<AcWelroNiaSysDocNo> sysDocNoList, 
            List<AcWelroNiaSysBarcodeScanRule> sysBarcodeScanRuleList, AcWelroNiaSysSettings sysSettings)
        {
            return new GetSysSetupResponse
            {
                ConnectionID = connection.AcWelroNiaConnectionID,
                CompanyID = connection.AcDYMCompanyID,
                GalsaroName = connection.GalsaroName,
                GalsaroConfigurationID = connection.AcGalsaroConfigurationID,
                Enabled = connection.Enabled,
                SysSettings = GetSysSettingsResponse.MapFromEntity(sysSettings, new()),
                SysDocNoList = sysDocNoList.Select(sd => GetSysDocNoResponse.MapFromEntity(sd)).ToList(),
                SysBarcodeScanRuleList = sysBarcodeScanRuleList.Select(sd => GetSysBarcodeScanRuleResponse.MapFromEntity(sd)).ToList(),
                ConcurrencyStamp = connection.ConcurrencyStamp
            };
        }
    }
}
