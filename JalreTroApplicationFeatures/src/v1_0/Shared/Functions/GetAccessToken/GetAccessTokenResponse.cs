/*
 * Token reply holding the access token and the names of databases that could not be opened, empty
 * by default.
 */
using System.Collections.Generic;

namespace JalreTro.Application.Features.v1_0.Shared.Functions.GetAccessToken
{
    public class GetAccessTokenResponse
    {
        public string AccessToken { get; set; }
        public List<string> FailedDatabases { get; set; } = new List<string>();
    }
}
