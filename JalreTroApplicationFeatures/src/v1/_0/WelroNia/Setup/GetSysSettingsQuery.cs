/*
 * Request that carries a settings ID to GetSysSettingsHandler, which answers with an Envelope
 * wrapping GetSysSettingsResponse.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using Microsoft.AspNetCore.Http;
using JalreTro.Domain.Entities.WelroNia;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup
{
    public class GetSysSettingsQuery : IRequest<Envelope<GetSysSettingsResponse>>
    {
        /// <summary>
        /// The handler matches this case-insensitively.
        /// </summary>
        public string SysSettingID { get; set; }
    }
}
