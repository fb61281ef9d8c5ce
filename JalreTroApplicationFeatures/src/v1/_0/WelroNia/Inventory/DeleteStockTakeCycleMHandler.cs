/*
 * Handles DeleteStockTakeCycleMCommand by deleting one stock-take cycle M row and its D rows. It
 * checks the connection's setup, loads the M row scoped to the connection and the D rows by M ID,
 * and removes both in one SaveChanges inside an ambient transaction. It then writes an audit entry
 * and returns an envelope. Early checks return without changing data, and any exception is turned
 * into a server-error envelope.
 */
using MediatR;
using AppResources = JalreTro.AppResources;
using System;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Transactions;
using JalreTro.Domain.Entities.WelroNia;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

public class DeleteStockTakeCycleMHandler : IRequestHandler<DeleteStockTakeCycleMCommand, Envelope<CommonResponseWelroNia>>
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IApplicationDbContext _dbContext;
    private readonly IWelroNiaService _welroNiaService;
    private readonly IAuditService _auditService;

    public DeleteStockTakeCycleMHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService
        , IAuditService auditService, IConfiguration configuration)
    {
        _httpContextAccessor = httpContextAccessor;
        _dbContext = dbContext;
        _welroNiaService = welroNiaService;
        _auditService = auditService;
    }

    public async Task<Envelope<CommonResponseWelroNia>> Handle(DeleteStockTakeCycleMCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // Captured up front for the audit entry written after the deletion.
            string userId = _httpContextAccessor.GetUserId();
            var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });

            //check SystemSetup
            if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
            {
                // An incomplete setup yields Ok with IsSuccess false, whereas a missing connection
                // below yields BadRequest.
                return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    Response = new ExecResponseWelroNia
                    {
                        DocumentMID = request.StockTakeCycleMID,
                        IsSuccess = false,
                        Message = string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_SysSetup),
                    }
                });
            }
            if (checkWelroNiaSetupResponse.CurrentConnection is null)
            {
                return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_DBConnection), false);
            }

            // Filtering by connection as well as MID means an M row under another connection is
            // treated as not found.
            AcWelroNiaStockTakeCycleM? existStockTakeCycleM = await _dbContext.AcWelroNiaStockTakeCycleM.Where(
                c => c.AcWelroNiaConnectionID == request.ConnectionID && c.AcWelroNiaStockTakeCycleMID == request.StockTakeCycleMID
                ).FirstOrDefaultAsync();
            if (existStockTakeCycleM is null)
            {
                // The not-found message names the stock-take cycle resource, the same one used by
                // the cycle-level delete.
                return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_StockTakeCycle), false);
            }

            // D rows are selected by MID alone; an M row with no details gives an empty list, and
            // RemoveRange then removes nothing.
            List<AcWelroNiaStockTakeCycleD> existStockTakeCycleDList = await _dbContext.AcWelroNiaStockTakeCycleD.Where(
                c => c.AcWelroNiaStockTakeCycleMID == request.StockTakeCycleMID
                ).ToListAsync();

            // With async flow enabled the transaction follows the await; a throw from
            // SaveChangesAsync skips Complete, and disposal rolls both removals back.
            using (TransactionScope scope = new(TransactionScopeAsyncFlowOption.Enabled))
            {
                _dbContext.AcWelroNiaStockTakeCycleM.Remove(existStockTakeCycleM);
                _dbContext.AcWelroNiaStockTakeCycleD.RemoveRange(existStockTakeCycleDList);

                await _dbContext.SaveChangesAsync(cancellationToken);
                scope.Complete();
            }
            // Written after the transaction scope has been disposed, with the serialized request
            // as detail.
            await _auditService.LogAudit(_dbContext, "AcStockTakeCycleM,D", "Deleted", request.StockTakeCycleMID, userId, JsonConvert.SerializeObject(request));

            // For MID M7 the message appends " M(M7)" to the cycle resource name.
            CommonResponseWelroNia response = new()
            {
                CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                Response = new ExecResponseWelroNia
                {
                    DocumentMID = request.StockTakeCycleMID,
                    IsSuccess = true,
                    Message = string.Format(AppResources.Resource.Item_DeleteSuccessfully, AppResources.Resource.WelroNia_StockTakeCycle + " M(" + request.StockTakeCycleMID + ")"),
                }
            };
            return Envelope<CommonResponseWelroNia>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // Exceptions from any step, the audit included, become a server error with only the
            // exception message.
            return Envelope<CommonResponseWelroNia>.Result.ServerError(ex.Message, true);
        }
    }
}
