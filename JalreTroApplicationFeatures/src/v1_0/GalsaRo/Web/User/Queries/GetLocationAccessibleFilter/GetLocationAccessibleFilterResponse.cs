/*
 * Holds the filter text returned by the stored procedure, or null if there is none.
 */
namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.User.Queries.GetLocationAccessibleFilter
{
    public class GetLocationAccessibleFilterResponse
    {
        public string filter { get; set; }
    }
}
