namespace JalreTro.Application.Features.v1_0.SEPSetup.Commands.SEPRegistration
{
    /// <summary>
    /// The SEP portal user created by the registration.
    /// </summary>
    public class SEPSetupUser
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
