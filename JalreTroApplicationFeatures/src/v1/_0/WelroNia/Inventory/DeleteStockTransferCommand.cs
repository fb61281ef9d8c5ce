/*
 * A MediatR request naming the stock transfer header to delete and its connection, answered with
 * an Envelope.
 */
using FluentValidation;
using MediatR;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

public class DeleteStockTransferCommand : IRequest<Envelope<CommonResponseWelroNia>>
{
    public string ConnectionID { get; set; }
    public string StockTransferMID { get; set; }
}
