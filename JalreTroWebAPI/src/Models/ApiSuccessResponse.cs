/*
 * Wraps the payload of an application-layer Envelope in a success body that also carries status,
 * type and instance. The constructor takes only the payload from the envelope and sets the other
 * three fields itself.
 */
using Microsoft.AspNetCore.Http;
using JalreTro.Application.Common.Models;

namespace JalreTro.WebAPI.Models
{
    public class ApiSuccessResponse<T>
    {
        public ApiSuccessResponse(JalreTro.Application.Common.Models.Envelope<T> response, PathString path)
        {
            // Status and Type are fixed to 200 whatever the envelope holds, and Instance is the
            // request path passed in.
            this.Status = 200;
            this.Type = "https://httpstatuses.com/200";
            this.Instance = (string)path;
            this.Payload = response.Payload;
        }

        public int Status { get; set; }

        public string Type { get; set; }

        public string Instance { get; set; }

        public T Payload { get; set; }
    }
}
