/*
 * Request with no fields that asks for the system's environment settings.
 */
using System.Text.Json.Serialization;
using JalreTro.Application.Common.Models;
using MediatR;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetSystemEnvironmentSettings
{
    public class GetSystemEnvironmentSettingsQuery : IRequest<Envelope<GetSystemEnvironmentSettingsResponse>>
    {
    }
}
