/*
 * Returns the caller's master and detail objects, typed as object, after tax fields have been set
 * on the detail.
 */
namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Tax.Queries.GetTaxInfoToSet
{
    public class GetTaxInfoToSetResponse
    {
        public object masterResult { get; set; }
        public object detailResult { get; set; }
    }
}
