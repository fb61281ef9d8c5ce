using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
    /// <summary>
    /// Carries a connection ID and one note MID. The reply is a SyncResponseWelroNia envelope
    /// rather than a CommonResponseWelroNia one.
    /// </summary>
    public class SyncSupGoodsReceiveNoteListCommand : IRequest<Envelope<SyncResponseWelroNia>>
    {
        public string ConnectionID { get; set; }
        public string SupGoodsReceiveNoteMID { get; set; }
    }
}
