/*
 * Response carrying the terms as ID and description pairs.
 */
using System.Collections.Generic;
using JalreTro.Application.Common.Helpers;
namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetTerms
{
    public class GetTermsResponse
    {
        public List<ItemInfo> termList { get; set; }
    }
}
