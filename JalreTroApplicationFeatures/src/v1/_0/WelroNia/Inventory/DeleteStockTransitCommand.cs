/*
 * Deletes one stock transit master record and its detail rows, then writes an audit entry. The
 * handler first checks the WelroNia setup for the request's connection. It loads the master by
 * connection and master ID, and it loads the details by master ID. It removes both sets of rows in
 * one save inside a transaction scope, logs the audit and returns a success message. A missing
 * setup yields an Ok envelope marked unsuccessful, a missing connection or record yields
 * BadRequest, and any exception yields ServerError.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    /// <summary>
    /// The validator below requires both identifiers to be non-empty before the handler sees the
    /// request.
    /// </summary>
    public class DeleteStockTransitCommand : IRequest<Envelope<CommonResponseWelroNia>>
    {
        public string? ConnectionID { set; get; }

        public string? StockTransitMID { get; set; }
    }

    /// <summary>
    /// Each step is a guard that returns early, so the delete runs only when setup, connection and
    /// master record all exist.
    /// </summary>
    public class DeleteStockTransitHandler : IRequestHandler<DeleteStockTransitCommand, Envelope<CommonResponseWelroNia>>
    {
        #region FIELDS
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;
        private readonly IAuditService _auditService;
        #endregion

        #region CONSTRUCTOR
        public DeleteStockTransitHandler(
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
        #endregion

        #region HANDLER METHOD
        public async Task<Envelope<CommonResponseWelroNia>> Handle(DeleteStockTransitCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // The user ID is used only for the audit entry written after the delete.
                string userId = _httpContextAccessor.GetUserId();

                // CHECK STOCK 2 GO SETUP
                CheckWelroNiaSetupResponse checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand() { ConnectionID = request.ConnectionID });

                // A missing setup is reported as an Ok envelope whose inner Response has IsSuccess
                // false. Callers must therefore check the inner response as well as the envelope
                // status.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia()
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        Response = new ExecResponseWelroNia
                        {
                            DocumentMID = request.StockTransitMID,
                            IsSuccess = false,
                            Message = string.Format(Resource.Item_NotFound, Resource.WelroNia_SysSetup)
                        }
                    });
                }

                // Setup exists but has no current connection, so the request is rejected as a bad
                // request rather than an inner failure.
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }
                // END CHECK STOCK 2 GO SETUP

                var existStockTransitM = await _dbContext.AcWelroNiaStockTransitM.Where(c => c.AcWelroNiaConnectionID == request.ConnectionID && c.AcWelroNiaStockTransitMID == request.StockTransitMID).FirstOrDefaultAsync();
                // The master must match both the connection and the master ID, so a master ID that
                // belongs to another connection is treated as not found.
                if (existStockTransitM == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_StockTransit), false);
                }

                // Detail rows are matched by master ID alone and are loaded before the transaction
                // scope opens.
                var existStockTransitDList = await _dbContext.AcWelroNiaStockTransitD.Where(w => w.AcWelroNiaStockTransitMID == request.StockTransitMID).ToListAsync();

                // Async flow is enabled so the ambient transaction follows the awaited
                // SaveChangesAsync continuation. Without it the scope would not cover the save.
                using (TransactionScope tranScope = new(TransactionScopeAsyncFlowOption.Enabled))
                {
                    _dbContext.AcWelroNiaStockTransitM.Remove(existStockTransitM);

                    _dbContext.AcWelroNiaStockTransitD.RemoveRange(existStockTransitDList);

                    // One SaveChangesAsync call issues both the master and detail deletes. If it
                    // throws, the scope is disposed without Complete, the work rolls back, and the
                    // outer catch returns ServerError.
                    await _dbContext.SaveChangesAsync(cancellationToken);
                    // The audit entry is written after the scope closes and outside it. If the
                    // audit throws, the delete stays committed but the caller still receives
                    // ServerError.
                    tranScope.Complete();
                }

                /* AUDIT TRAIL */
                await _auditService.LogAudit(_dbContext, "AcStockTransitM, AcStockTransitD", "Deleted", request.StockTransitMID!, userId, JsonConvert.SerializeObject(request));

                // For master ID "ST01" the message argument is the WelroNia_StockTransit text
                // followed by "(ST01)", placed into the Item_DeleteSuccessfully format.
                CommonResponseWelroNia response = new()
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    Response = new ExecResponseWelroNia()
                    {
                        DocumentMID = request.StockTransitMID,
                        IsSuccess = true,
                        Message = string.Format(Resource.Item_DeleteSuccessfully, Resource.WelroNia_StockTransit + "(" + request.StockTransitMID + ")")
                    }
                };
                return Envelope<CommonResponseWelroNia>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // This also catches failures from the setup check, and the raw exception message
                // is passed back to the caller.
                return Envelope<CommonResponseWelroNia>.Result.ServerError(ex.Message, true);
            }
        }
        #endregion
    }

    public class DeleteStockTransitCommandValidator : AbstractValidator<DeleteStockTransitCommand>
    {
        public DeleteStockTransitCommandValidator()
        {
            // The message nests two formats: Company_GalsaroConfigurationID formatted with " ID",
            // then that text placed into Item_IsRequired.
            RuleFor(x => x.ConnectionID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));
            RuleFor(x => x.StockTransitMID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_StockTransit, " MID")));
        }
    }
}
