namespace JalreTro.Application.Common.Helpers
{
    /// <summary>
    /// One document of a customer as the customer detail lists it.
    /// </summary>
    public class CustomerDocInfo
    {
    }
}
