/*
 * Shapes the web token reply: the issued access token and a list of database names that starts
 * empty rather than null.
 */
using Microsoft.Extensions.Configuration;
using JalreTro.AppResources;
using System.Collections.Generic;

namespace JalreTro.Application.Features.v1_0.Shared.Functions.GetAccessWebToken
{
    public class GetAccessWebTokenResponse
    {
        public string AccessToken { get; set; }
        public List<string> FailedDatabases { get; set; } = new List<string>();
    }
}
