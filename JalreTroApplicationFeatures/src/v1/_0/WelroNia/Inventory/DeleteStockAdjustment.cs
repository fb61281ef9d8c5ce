/*
 * Deletes one stock adjustment, meaning its master row and detail rows under a given connection,
 * through a MediatR handler and a FluentValidation validator. The validator requires both IDs
 * before the request reaches the handler. The handler checks that the connection is set up, then
 * loads the master by connection and MID and the details by MID. It removes them in one
 * transaction, writes an audit entry and returns an envelope that carries the setup check. Any
 * exception along the way becomes a server-error envelope holding the exception message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dapper;
using MediatR;
using FluentValidation;
using Newtonsoft.Json;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using AppResources = JalreTro.AppResources;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

/// <summary>
/// Holds no state of its own beyond injected services; the configuration passed to the constructor
/// is not kept.
/// </summary>
public class DeleteStockAdjustmentHandler : IRequestHandler<DeleteStockAdjustmentCommand, Envelope<CommonResponseWelroNia>>
{
    private readonly IHttpContextAccessor _httpContextAccessor;
    private readonly IApplicationDbContext _dbContext;
    private readonly IWelroNiaService _welroNiaService;
    private readonly IAuditService _auditService;

    public DeleteStockAdjustmentHandler(
        IHttpContextAccessor httpContextAccessor,
        IApplicationDbContext dbContext,
        IWelroNiaService welroNiaService,
        IAuditService auditService,
        IConfiguration configuration)
    {
        _httpContextAccessor = httpContextAccessor;
        _dbContext = dbContext;
        _welroNiaService = welroNiaService;
        _auditService = auditService;
    }

    public async Task<Envelope<CommonResponseWelroNia>> Handle(DeleteStockAdjustmentCommand request, CancellationToken cancellationToken)
    {
        try
        {
            string userId = _httpContextAccessor.GetUserId();

            var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new()
            {
                ConnectionID = request.ConnectionID
            });
            // An unconfigured connection still yields an Ok envelope, with failure signalled only
            // by Response.IsSuccess being false, so callers must read that flag rather than just
            // the envelope status.
            if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
            {
                return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    Response = new ExecResponseWelroNia
                    {
                        DocumentMID = request.StockAdjustmentMID,
                        IsSuccess = false,
                        Message = string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_SysSetup)
                    }
                });
            }

            // A configured setup without a current connection is treated differently from the case
            // above and returns a BadRequest envelope.
            if (checkWelroNiaSetupResponse.CurrentConnection == null)
            {
                return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_DBConnection));
            }

            // Filters on both connection and MID, so a MID that exists only under another
            // connection counts as not found.
            var existStockAdjustmentM = await _dbContext.AcWelroNiaStockAdjustmentM
                .Where(c => c.AcWelroNiaConnectionID == request.ConnectionID && c.AcWelroNiaStockAdjustmentMID == request.StockAdjustmentMID)
                .FirstOrDefaultAsync();

            if (existStockAdjustmentM == null)
            {
                return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_StockAdjustment));
            }

            // Details are matched by MID alone, and an empty list is valid; RemoveRange then
            // removes nothing.
            var existStockAdjustmentDList = await _dbContext.AcWelroNiaStockAdjustmentD
                .Where(c => c.AcWelroNiaStockAdjustmentMID == request.StockAdjustmentMID)
                .ToListAsync();

            // Async flow is enabled because SaveChangesAsync is awaited inside the scope, and the
            // ambient transaction has to follow the continuation.
            using (TransactionScope txns = new(TransactionScopeAsyncFlowOption.Enabled))
            {
                _dbContext.AcWelroNiaStockAdjustmentM.Remove(existStockAdjustmentM);
                _dbContext.AcWelroNiaStockAdjustmentD.RemoveRange(existStockAdjustmentDList);

                // Master and detail removals go out in one save, so either both are deleted or
                // neither is.
                await _dbContext.SaveChangesAsync(cancellationToken);
                // Complete is reached only if the save succeeded; if the save throws, disposing
                // the scope without Complete rolls the transaction back.
                txns.Complete();
            }

            // Runs after the scope has committed and outside it, storing the whole request as
            // JSON; if it throws, the outer catch returns a server error even though the rows are
            // already gone.
            await _auditService.LogAudit(_dbContext, "AcStockAdjustmentM, AcStockAdjustmentD", "Deleted", request.StockAdjustmentMID, userId, JsonConvert.SerializeObject(request));

            // The message wraps the stock-adjustment label with the MID in parentheses, for
            // example a MID of SA-7 gives "...(SA-7)" inside the delete-success text.
            var response = new CommonResponseWelroNia
            {
                CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                Response = new ExecResponseWelroNia
                {
                    DocumentMID = request.StockAdjustmentMID,
                    IsSuccess = true,
                    Message = string.Format(AppResources.Resource.Item_DeleteSuccessfully, AppResources.Resource.WelroNia_StockAdjustment + "(" + request.StockAdjustmentMID + ")")
                }
            };
            return Envelope<CommonResponseWelroNia>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            return Envelope<CommonResponseWelroNia>.Result.ServerError(ex.Message, true);
        }
    }
}

public class DeleteStockAdjustmentCommandValidator : AbstractValidator<DeleteStockAdjustmentCommand>
{
    public DeleteStockAdjustmentCommandValidator()
    {
        // Cascade Stop halts a property's chain at its first failure, so each ID reports at most
        // one message.
        RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.Company_GalsaroConfigurationID, " ID")));

        RuleFor(v => v.StockAdjustmentMID).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_StockAdjustment, " MID")));
    }
}
