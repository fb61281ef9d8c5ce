namespace JalreTro.Application.Common.Helpers
{
    /// <summary>
    /// An ERP user linked to a user of this program (AcGalsaroUsers row without the user).
    /// </summary>
    public class GalsaroUserForPost
    {
        public string GalsaroUserLinkID { get; set; }
        public string GalsaroAcUserID { get; set; }
        public string GalsaroConfigurationID { get; set; }
    }
}
