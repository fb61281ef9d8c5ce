/*
 * Deletes one supplier purchase order, its master row and its detail rows, as a MediatR command.
 * The handler checks that the connection has a completed setup and a current connection. It then
 * loads the master by connection and master ID, removes the master and its details in one
 * SaveChanges inside a TransactionScope, and writes an audit entry only after the scope completes.
 * Failures come back inside the envelope rather than being thrown: a missing setup is an Ok result
 * with IsSuccess false, a missing connection or order is a BadRequest, and any exception becomes a
 * ServerError. The validator requires both IDs to be non-empty.
 */
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Logging;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using System.Transactions;
using FluentValidation;
using Azure.Core;
using JalreTro.Application.Common.Services;
using Dapper;
using Microsoft.Data.SqlClient;
using JalreTro.AppResources;
using System.Data;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;

public class DeleteSupPurchaseOrderCommand : IRequest<Envelope<CommonResponseWelroNia>>
{
    public string ConnectionID { get; set; } = null!; // Active Connection ID
    /// <summary>
    /// Master ID of the order to delete. The master lookup also requires ConnectionID to match, but
    /// detail rows are matched on this value alone.
    /// </summary>
    public string SupPurchaseOrderMID { get; set; } = null!;
}

public class DeleteSupPurchaseOrderHandler : IRequestHandler<DeleteSupPurchaseOrderCommand, Envelope<CommonResponseWelroNia>>
{
    private readonly IHttpContextAccessor httpContextAccessor;
    private readonly IApplicationDbContext dbContext;
    private readonly IWelroNiaService welroNiaService;
    private readonly IAuditService auditService;

    public DeleteSupPurchaseOrderHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService, IAuditService auditService, IConfiguration configuration)
    {
        this.httpContextAccessor = httpContextAccessor;
        this.dbContext = dbContext;
        this.welroNiaService = welroNiaService;
        this.auditService = auditService;
    }

    public async Task<Envelope<CommonResponseWelroNia>> Handle(DeleteSupPurchaseOrderCommand request, CancellationToken cancellationToken)
    {
        try
        {
            string userId = httpContextAccessor.GetUserId();
            var welroNiaSetupResponse = await welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });
            // A missing setup is still returned as a successful envelope so the caller can read
            // CheckWelroNiaSetup; the failure shows only as IsSuccess false in the inner response.
            if (!welroNiaSetupResponse.IsWelroNiaSetup)
            {
                return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                {
                    CheckWelroNiaSetup = welroNiaSetupResponse,
                    Response = new ExecResponseWelroNia
                    {
                        DocumentMID = request.SupPurchaseOrderMID,
                        IsSuccess = false,
                        Message = string.Format(Resource.Item_NotFound, Resource.WelroNia_SysSetup)
                    },
                });
            }
            else if (welroNiaSetupResponse.CurrentConnection == null)
            {
                // Setup exists but no current connection was resolved, so the result is a
                // BadRequest without the contact-support hint.
                return Envelope<CommonResponseWelroNia>.Result.BadRequest(
                    string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection)
                    , IsShowContactSupport: false);
            }
            // Check supplier purchase order
            var existSupPurchaseOrderM = await dbContext.AcWelroNiaSupPurchaseOrderM
                .Where(c => c.AcWelroNiaConnectionID == request.ConnectionID && c.AcWelroNiaSupPurchaseOrderMID == request.SupPurchaseOrderMID)
                .FirstOrDefaultAsync();
            // An unknown master ID, or one that belongs to another connection, ends here before
            // anything is removed.
            if (existSupPurchaseOrderM == null)
            {
                return Envelope<CommonResponseWelroNia>.Result.BadRequest(
                    string.Format(Resource.Item_NotFound, Resource.WelroNia_GReceiveN)
                    , IsShowContactSupport: false);
            }
            // Details are loaded before the scope opens, so the master and detail removals can be
            // staged and saved together.
            var existSupPurchaseOrderDList = await dbContext.AcWelroNiaSupPurchaseOrderD
                .Where(c => c.AcWelroNiaSupPurchaseOrderMID == request.SupPurchaseOrderMID)
                .ToListAsync();

            // Perform transactional operations
            using (var tranScope = new TransactionScope(
                TransactionScopeAsyncFlowOption.Enabled))
            {
                // Remove from dbcontext
                dbContext.AcWelroNiaSupPurchaseOrderM.Remove(existSupPurchaseOrderM);
                dbContext.AcWelroNiaSupPurchaseOrderD.RemoveRange(existSupPurchaseOrderDList);
                // One SaveChangesAsync sends both the master and detail deletes. If it throws,
                // Complete is skipped and disposing the scope rolls back, and the outer catch
                // turns the error into a ServerError.
                await dbContext.SaveChangesAsync(cancellationToken);

                tranScope.Complete();
            }

            // Log the worked/read history
            await auditService.LogAudit(dbContext, "AcSupPurchaseOrderM,D", "Deleted"
                , request.SupPurchaseOrderMID, userId, JsonConvert.SerializeObject(request)
            );

            // Reached only after the transaction has committed and the audit entry has been
            // written. A failing audit call would instead end in the ServerError branch even
            // though the rows are already gone.
            var response = new CommonResponseWelroNia
            {
                CheckWelroNiaSetup = welroNiaSetupResponse,
                Response = new ExecResponseWelroNia
                {
                    DocumentMID = request.SupPurchaseOrderMID,
                    IsSuccess = true,
                    Message = string.Format(Resource.Item_DeleteSuccessfully, Resource.WelroNia_GReceiveN + "(" + request.SupPurchaseOrderMID + ")"),
                },
            };
            return Envelope<CommonResponseWelroNia>.Result.Ok(response);

        }
        catch (Exception exception)
        {
            // Any exception, including one from the audit call after commit, becomes a ServerError
            // that carries only the exception message.
            return Envelope<CommonResponseWelroNia>.Result.ServerError(exception.Message);
        }
    }
}

public class DeleteSupPurchaseOrderCommandValidator : AbstractValidator<DeleteSupPurchaseOrderCommand>
{
    public DeleteSupPurchaseOrderCommandValidator()
    {
        // Cascade Stop ends the property's rule chain at its first failure. NotEmpty fails for
        // null, empty or whitespace strings, and the message is formatted only when it fails.
        RuleFor(v => v.ConnectionID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

        RuleFor(v => v.SupPurchaseOrderMID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_PurchaseOrder, " MID")));
    }
}
