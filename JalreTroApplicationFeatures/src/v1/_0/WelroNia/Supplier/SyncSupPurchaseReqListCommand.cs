using MediatR;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
    /// <summary>
    /// Carries the same identifiers as the single-document commands and answers with
    /// SyncResponseWelroNia.
    /// </summary>
    public class SyncSupPurchaseReqListCommand : IRequest<Envelope<SyncResponseWelroNia>>
    {
        public string? ConnectionID { get; set; }
        public string? SupPurchaseReqMID { get; set; }
    }
}
