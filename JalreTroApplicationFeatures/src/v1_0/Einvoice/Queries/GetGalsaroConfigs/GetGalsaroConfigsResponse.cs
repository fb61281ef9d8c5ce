/*
 * Wraps the list of configuration items returned for one tenant's configuration query.
 */
using JalreTro.Application.Common.Helpers;
using System.Collections.Generic;

namespace JalreTro.Application.Features.v1_0.Einvoice.Queries.GetGalsaroConfigs
{
    public class GetGalsaroConfigsResponse
    {
        public List<GalsaroConfigItem> galsaroConfigsList { get; set; }
    }
}
