/*
 * Asks for a single barcode scan rule; the validator requires BarcodeScanRuleID to be non-empty.
 */
using MediatR;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup;

public class GetSysBarcodeScanRuleQuery : IRequest<Envelope<GetSysBarcodeScanRuleResponse>>
{
    public string BarcodeScanRuleID { get; set; }
}
