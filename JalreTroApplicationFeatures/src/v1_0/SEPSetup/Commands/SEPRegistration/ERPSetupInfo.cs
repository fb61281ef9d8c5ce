namespace JalreTro.Application.Features.v1_0.SEPSetup.Commands.SEPRegistration
{
    /// <summary>
    /// The company of this program that registers with SEP.
    /// </summary>
    public class ERPSetupInfo
    {
        public string ERPTenantID { get; set; }
    }
}
