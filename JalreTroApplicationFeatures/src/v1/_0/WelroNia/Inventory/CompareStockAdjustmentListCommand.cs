/*
 * MediatR request carrying a connection ID and a start and end date, answered with an envelope
 * wrapping CompareStockAdjustmentListResponse.
 */
using MediatR;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

public class CompareStockAdjustmentListCommand: IRequest<Envelope<CompareStockAdjustmentListResponse>>
{
    public string ConnectionID { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }

    public CompareStockAdjustmentListCommand()
    {
    }
}
