/*
 * Result returned from SEP registration. Its internal setters let only code in this assembly fill
 * it, while callers elsewhere can only read it.
 */
namespace JalreTro.Application.Features.v1_0.SEPSetup.Commands.SEPRegistration
{
    public class SEPRegistrationResponse
    {
        public string Id { get; internal set; }
        public string SEPQRPrivateKey { get; internal set; }
        public string SEPUrl { get; internal set; }
        public string CreatedBy { get; internal set; }
        public string SuccessMessage { get; internal set; }
    }
}
