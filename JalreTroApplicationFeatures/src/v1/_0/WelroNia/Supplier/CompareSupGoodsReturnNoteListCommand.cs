/*
 * Carries a connection ID and a start and end date as a MediatR request whose handler answers with
 * an enveloped CompareSupGoodsReturnNoteListResponse.
 */
using MediatR;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;

public class CompareSupGoodsReturnNoteListCommand : IRequest<Envelope<CompareSupGoodsReturnNoteListResponse>>
{
    public string ConnectionID { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
}
