using JalreTro.Domain.Entities.WelroNia;
using JalreTro.Domain.Entities;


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
    }
}
