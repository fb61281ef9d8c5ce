using MediatR;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;

#region  SyncSupGoodReturnNoteListCommand

/// <summary>
/// Request for the list sync. It answers with SyncResponseWelroNia, not the common response.
/// </summary>
public class SyncSupGoodsReturnNoteListCommand : IRequest<Envelope<SyncResponseWelroNia>>
{
    public string ConnectionID { get; set; }
    public string SupGoodsReturnNoteMID { get; set; }
}

#endregion  SyncSupGoodReturnNoteListCommand
