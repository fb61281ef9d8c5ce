/*
 * Records an outgoing HTTP call together with the response it received.
 */
namespace JalreTro.Application.Common.Contracts.Infrastructure.Logging;

public interface IApiLogger
{
    Task LogOutgoingRequest(HttpRequestMessage request, HttpResponseMessage response);
}
