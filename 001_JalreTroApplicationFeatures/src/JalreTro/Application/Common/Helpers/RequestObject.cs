namespace JalreTro.Application.Common.Helpers
{
    /// <summary>
    /// Identifies the ERP connection and the document an e-invoice command works on.
    /// </summary>
    public class RequestObject
    {
    }
}
