/*
 * Holds result, which is true only when the handler found a matching user and password row.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetAuthorization
{
    public class GetAuthorizationResponse
    {
        public bool result { get; set; }
    }
}
