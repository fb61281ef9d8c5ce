/*
 * Carries a connection ID, one document ID, a list of detail IDs and a flag; it is answered with
 * the common envelope response.
 */
using System.Collections.Generic;
using MediatR;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class ModifyStockTakeDetailsListStatusCommand : IRequest<Envelope<CommonResponseWelroNia>>
    {
        public string ConnectionID { get; set; }
        public string DocumentMID { get; set; }
        public List<string> DocumentDIDList { get; set; }
        /// <summary>
        /// Defaults to false when the request leaves it unset.
        /// </summary>
        public bool isPendingRestock { get; set; } = false;
    }
}
