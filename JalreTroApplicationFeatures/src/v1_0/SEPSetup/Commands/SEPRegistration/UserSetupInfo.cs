namespace JalreTro.Application.Features.v1_0.SEPSetup.Commands.SEPRegistration
{
    /// <summary>
    /// The admin user's details that are part of the company sign-up.
    /// </summary>
    public class UserSetupInfo
    {
        public string Username { get; set; }
        public string UserEmail { get; set; }
    }
}
