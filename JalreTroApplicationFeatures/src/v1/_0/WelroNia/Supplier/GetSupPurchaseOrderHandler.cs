/*
 * Loads one supplier purchase order, its master row plus its detail rows, and returns it mapped to
 * SupPurchaseOrderERP inside an Envelope. Handle first asks IWelroNiaService.CheckWelroNiaSetup
 * about the requested connection and stops early if setup or the current connection is missing. It
 * then reads that connection's settings row, all users, the master row scoped to the connection
 * and DocumentMID, and the detail rows, and passes them together to
 * SupPurchaseOrderERP.MapFromEntity. Any exception thrown along the way becomes a ServerError
 * carrying the exception message.
 */
using MediatR;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Domain.Entities.Identity;
using JalreTro.Domain.Entities.WelroNia;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using JalreTro.AppResources;
using Newtonsoft.Json;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;
public class GetSupPurchaseOrderHandler : IRequestHandler<GetSupPurchaseOrderQuery, Envelope<GetSupPurchaseOrderResponse>>
{
    IApplicationDbContext _dbContext;
    IWelroNiaService _welroNiaService;

    public GetSupPurchaseOrderHandler(
        IApplicationDbContext dbContext, 
        IWelroNiaService welroNiaService, 
        ExceptionLogService exceptionLogService, 
        IConfiguration configuration)
    {
        _dbContext = dbContext;
        _welroNiaService = welroNiaService;
    }

    public async Task<Envelope<GetSupPurchaseOrderResponse>> Handle(GetSupPurchaseOrderQuery request, CancellationToken cancellationToken)
    {
        ObjectHelper objectHelper = new ObjectHelper();

        try
        {
            // Setup
            var checkWelroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(new() { ConnectionID = request.ConnectionID });
            // Missing setup is not treated as an error: the handler returns Ok with an empty
            // order, so the caller still receives the setup status and can act on it.
            if (!checkWelroNiaSetup.IsWelroNiaSetup)
            {
                return Envelope<GetSupPurchaseOrderResponse>.Result.Ok(
                    new GetSupPurchaseOrderResponse { CheckWelroNiaSetup = checkWelroNiaSetup, SupPurchaseOrder = new() }
                );
            }

            // Setup exists but no connection was resolved, for example when ConnectionID matches
            // nothing, so the request is rejected as BadRequest.
            if (checkWelroNiaSetup.CurrentConnection == null)
            {
                return Envelope<GetSupPurchaseOrderResponse>.Result.BadRequest(String.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
            }
          
            var connectionSettings = await _dbContext.AcWelroNiaSysSettings
                .Where(x => x.AcWelroNiaConnectionID == checkWelroNiaSetup.CurrentConnection.AcWelroNiaConnectionID)
                .FirstOrDefaultAsync();

            // Stays false when the connection has no settings row, so a missing row turns off
            // stock-department control in the mapping.
            var isEnableStockDepartmentControl = false;
            if (connectionSettings != null)
            {
                isEnableStockDepartmentControl = connectionSettings.IsEnableStockControlByStockDepartment;
            }

            // GET: Common
            var dbUserList = await _dbContext.Users.ToListAsync();

            // GET
            var dbSupPurchaseOrderM = await _dbContext.AcWelroNiaSupPurchaseOrderM!.Where(c => c.AcWelroNiaConnectionID == checkWelroNiaSetup.CurrentConnection.AcWelroNiaConnectionID && c.AcWelroNiaSupPurchaseOrderMID == request.DocumentMID).FirstOrDefaultAsync();
            // The master lookup filters by both connection and DocumentMID, so an order that
            // belongs to another connection is reported as not found.
            if (dbSupPurchaseOrderM == null)
            {
                return Envelope<GetSupPurchaseOrderResponse>.Result.BadRequest(String.Format(Resource.Item_NotFound, Resource.WelroNia_GReceiveN), false);
            }

            // The details are filtered only by the master ID; the master check above has already
            // tied that ID to the current connection.
            var dbSupPurchaseOrderDList = await _dbContext.AcWelroNiaSupPurchaseOrderD!.Where(c => c.AcWelroNiaSupPurchaseOrderMID == request.DocumentMID).ToListAsync();

            // Process Data
            var processSupPurchaseOrder = SupPurchaseOrderERP.MapFromEntity(dbSupPurchaseOrderM, dbSupPurchaseOrderDList, dbUserList!, isEnableStockDepartmentControl);

            // Response
            var response = new GetSupPurchaseOrderResponse
            {
                CheckWelroNiaSetup = checkWelroNiaSetup,
                SupPurchaseOrder = processSupPurchaseOrder
            };

            return Envelope<GetSupPurchaseOrderResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        { 
            // Failures in the setup call, the queries or the mapping all end here and are not
            // logged by this handler.
            return Envelope<GetSupPurchaseOrderResponse>.Result.ServerError(ex.Message, false);
        }
    }
}
