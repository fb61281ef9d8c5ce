namespace JalreTro.Application.Common.Helpers
{
    /// <summary>
    /// The request sent to the e-invoice platform: when, by whom and its body.
    /// </summary>
    public class RequestObject
    {
        public DateTime? RequestDate { get; set; }
        public string RequestBy { get; set; }
        public string RequestBody { get; set; }
    }
}
