/*
 * MediatR request carrying a connection ID, one master document ID and the detail document IDs to
 * delete, answered with an envelope.
 */
using System.Collections.Generic;
using FluentValidation;
using MediatR;
using JalreTro.Application.Common.Models;
namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

public class DeleteStockTakeDetailsListCommand : IRequest<Envelope<CommonResponseWelroNia>>
{
    public string ConnectionID { get; set; }
    public string DocumentMID { get; set; }
    public List<string> DocumentDIDList { get; set; }
}
