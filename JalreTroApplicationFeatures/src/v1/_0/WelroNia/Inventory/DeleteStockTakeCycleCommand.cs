/*
 * Deletes a stock-take cycle, its M rows and the D rows under those M rows for one connection, as
 * a MediatR request and handler pair. The handler checks the connection's setup, loads the cycle
 * and then its M and D rows, and removes all three sets in one SaveChanges inside an ambient
 * transaction. It then writes an audit entry and returns an envelope. Setup and lookup failures
 * return early without changing data, and any exception becomes a server-error envelope.
 */
using MediatR;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using System.Transactions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using AppResources = JalreTro.AppResources;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

/// <summary>
/// Request carrying the connection and cycle identifiers; both are nullable here and are required
/// by DeleteStockTakeCycleCommandValidator.
/// </summary>
public class DeleteStockTakeCycleCommand : IRequest<Envelope<CommonResponseWelroNia>>
{
    public string? ConnectionID { get; set; }
    public string? StockTakeCycleID { get; set; }
}

public class DeleteStockTakeCycleHandler : IRequestHandler<DeleteStockTakeCycleCommand, Envelope<CommonResponseWelroNia>>
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IApplicationDbContext _dbContext;
    private readonly IWelroNiaService _welroNiaService;
    private readonly IAuditService _auditService;

    public DeleteStockTakeCycleHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService
        , IAuditService auditService, IConfiguration configuration)
    {
        _httpContextAccessor = httpContextAccessor;
        _dbContext = dbContext;
        _welroNiaService = welroNiaService;
        _auditService = auditService;
    }

    public async Task<Envelope<CommonResponseWelroNia>> Handle(DeleteStockTakeCycleCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // Read before any check so the same user ID is available for the audit entry at the
            // end.
            string userId = _httpContextAccessor.GetUserId();
            var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });

            //check SystemSetup
            if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
            {
                // A missing setup is returned as Ok with IsSuccess false rather than as
                // BadRequest, so callers must read Response.IsSuccess and not only the envelope
                // status.
                return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    Response = new ExecResponseWelroNia
                    {
                        DocumentMID = request.StockTakeCycleID,
                        IsSuccess = false,
                        Message = string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_SysSetup),
                    }
                });
            }
            if (checkWelroNiaSetupResponse.CurrentConnection is null)
            {
                return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_DBConnection), false);
            }

            // Matches on both connection and cycle ID, so a cycle that exists under another
            // connection is reported as not found.
            var existStockTakeCycleClosed = await _dbContext.AcWelroNiaStockTakeCycle.Where(c => c.AcWelroNiaConnectionID == request.ConnectionID && c.AcWelroNiaStockTakeCycleID == request.StockTakeCycleID).FirstOrDefaultAsync();
            if (existStockTakeCycleClosed is null)
            {
                return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_StockTakeCycleClosed), false);
            }

            // M rows are loaded by cycle ID alone, after the cycle itself has been confirmed under
            // this connection.
            var existStockTakeCycleMList = await _dbContext.AcWelroNiaStockTakeCycleM.Where(c => c.AcWelroNiaStockTakeCycleID == request.StockTakeCycleID).ToListAsync();
            var existStockTakeCycleMIDs = existStockTakeCycleMList.Select(m => m.AcWelroNiaStockTakeCycleMID).ToList();

            // Contains on the ID list becomes an IN filter: with M IDs A and B, only D rows whose
            // M ID is A or B are loaded, and an empty M list loads no D rows.
            var existStockTakeCycleDList = await _dbContext.AcWelroNiaStockTakeCycleD.Where(d => existStockTakeCycleMIDs.Contains(d.AcWelroNiaStockTakeCycleMID)).ToListAsync();

            // Async flow lets the ambient transaction follow the await below; if SaveChangesAsync
            // throws, Complete is skipped and disposing the scope rolls the removals back.
            using (TransactionScope scope = new(TransactionScopeAsyncFlowOption.Enabled))
            {
                _dbContext.AcWelroNiaStockTakeCycle.Remove(existStockTakeCycleClosed);
                _dbContext.AcWelroNiaStockTakeCycleM.RemoveRange(existStockTakeCycleMList);
                _dbContext.AcWelroNiaStockTakeCycleD.RemoveRange(existStockTakeCycleDList);

                await _dbContext.SaveChangesAsync(cancellationToken);
                scope.Complete();
            }
            // Runs after the scope is disposed, so the audit write is not part of the deletion's
            // transaction; the whole request is serialized as the audit detail.
            await _auditService.LogAudit(_dbContext, "AcStockTakeCycleCycle,M,D", "Deleted", request.StockTakeCycleID, userId, JsonConvert.SerializeObject(request));

            // For cycle ID C1 the message inserts the cycle resource name followed by (C1).
            CommonResponseWelroNia response = new()
            {
                CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                Response = new ExecResponseWelroNia
                {
                    DocumentMID = request.StockTakeCycleID,
                    IsSuccess = true,
                    Message = string.Format(AppResources.Resource.Item_DeleteSuccessfully, AppResources.Resource.WelroNia_StockTakeCycle + "(" + request.StockTakeCycleID + ")"),
                }
            };
            return Envelope<CommonResponseWelroNia>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // Any exception, including one from the audit call, is returned as a server error
            // carrying only its message.
            return Envelope<CommonResponseWelroNia>.Result.ServerError(ex.Message, true);
        }
    }
}
