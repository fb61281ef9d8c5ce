/*
 * Asks for a page of barcode scan rules; a non-blank ConnectionID keeps only that connection's
 * rules.
 */
using MediatR;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup;

public class GetSysBarcodeScanRuleListQuery : FilterableQuery, IRequest<Envelope<GetSysBarcodeScanRuleListResponse>>
{
    public string ConnectionID { get; set; }
}
