/*
 * MediatR request that identifies a stock take cycle master to delete on a given connection,
 * answered with an enveloped response.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using Microsoft.AspNetCore.Http;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class DeleteStockTakeCycleMCommand : IRequest<Envelope<CommonResponseWelroNia>>
    {
        public string ConnectionID { get; set; }

        public string StockTakeCycleMID { get; set; }
    }
}
