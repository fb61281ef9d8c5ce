/*
 * Deletes one supplier goods return note, header and detail rows, after confirming that setup
 * exists for the given connection, then writes an audit entry. The validator requires both IDs to
 * be non-empty. The handler reads the current user and checks setup through the service. It then
 * loads the header, scoped to the connection, and its detail rows, removes both in one transaction
 * and audits the deletion. Any exception is caught and returned as a server-error envelope
 * carrying the exception message, so Handle does not throw to its caller.
 */
using Dapper;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Enums;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Domain.Entities.WelroNia;
using System.Transactions;
using static Dapper.SqlMapper;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;

#region Validator

/// <summary>
/// NotEmpty rejects null, empty and whitespace-only strings. The messages are built in lambdas, so
/// the resource formatting only runs when a rule fails.
/// </summary>
public class DeleteSupGoodsReturnNoteCommandValidator : AbstractValidator<DeleteSupGoodsReturnNoteCommand>
{
    public DeleteSupGoodsReturnNoteCommandValidator()
    {
        RuleFor(v => v.ConnectionID)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.Company_GalsaroConfigurationID, " ID")));

        RuleFor(v => v.SupGoodsReturnNoteMID)
            .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_SupPOReq, " MID")));
    }
}

#endregion Validator

#region Handler

public class DeleteSupGoodsReturnNoteHandler : IRequestHandler<DeleteSupGoodsReturnNoteCommand, Envelope<CommonResponseWelroNia>>
{
    readonly IHttpContextAccessor httpContextAccessor;
    readonly IApplicationDbContext dbContext;
    readonly IWelroNiaService welroNiaService;
    readonly IAuditService auditService;

    public DeleteSupGoodsReturnNoteHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService, IAuditService auditService, IConfiguration configuration)
    {
        this.httpContextAccessor = httpContextAccessor;
        this.dbContext = dbContext;
        this.welroNiaService = welroNiaService;
        this.auditService = auditService;
    }

    /// <summary>
    /// Results map as follows: missing setup gives Ok with IsSuccess false, a missing connection or
    /// note gives BadRequest, and a completed delete gives Ok with IsSuccess true.
    /// </summary>
    public async Task<Envelope<CommonResponseWelroNia>> Handle(DeleteSupGoodsReturnNoteCommand request, CancellationToken cancellationToken)
    {
        try
        {
            var userId = httpContextAccessor.GetUserId();

            #region CheckWelroNiaSetup

            var checkWelroNiaSetupResponse = await welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
            {
                ConnectionID = request.ConnectionID
            });

            // This returns Ok rather than an error so the setup check result still reaches the
            // caller, next to a response marked unsuccessful.
            if (checkWelroNiaSetupResponse.IsWelroNiaSetup == false)
            {
                return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    Response = new ExecResponseWelroNia
                    {
                        DocumentMID = request.SupGoodsReturnNoteMID,
                        IsSuccess = false,
                        Message = string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_SysSetup)
                    },
                });
            }

            if (checkWelroNiaSetupResponse.CurrentConnection == null)
            {
                return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_DBConnection), false);
            }

            // Both the connection and the MID must match, so a MID that belongs to another
            // connection is reported as not found.
            var existSupGoodsReturnNoteM = await dbContext.AcWelroNiaSupGoodsReturnNoteM
                .Where(c => c.AcWelroNiaConnectionID == request.ConnectionID
                    && c.AcWelroNiaSupGoodsReturnNoteMID == request.SupGoodsReturnNoteMID)
                .FirstOrDefaultAsync();

            if (existSupGoodsReturnNoteM == null)
            {
                return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_GReturnN), false);
            }

            // Detail rows are matched by MID alone. An empty list is acceptable, because
            // RemoveRange then removes nothing.
            var existSupGoodsReturnNoteDList = await dbContext.AcWelroNiaSupGoodsReturnNoteD
                .Where(c => c.AcWelroNiaSupGoodsReturnNoteMID == request.SupGoodsReturnNoteMID)
                .ToListAsync();

            #endregion CheckWelroNiaSetup

            #region DeleteDocument

            // Async flow must be enabled for the ambient transaction to follow the await on
            // SaveChangesAsync. Without it, the scope does not carry across the await.
            using (var txScope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
            {
                dbContext.AcWelroNiaSupGoodsReturnNoteM.Remove(existSupGoodsReturnNoteM);
                dbContext.AcWelroNiaSupGoodsReturnNoteD.RemoveRange(existSupGoodsReturnNoteDList);

                // One save sends the header and detail deletes together. If it throws, Complete is
                // skipped and disposing the scope rolls everything back.
                await dbContext.SaveChangesAsync(cancellationToken);
                txScope.Complete();
            }

            #endregion DeleteDocument

            #region AuditLog

            // This runs after the scope is disposed, so the deletion is already committed. An
            // exception here still reaches the catch and returns a server error. The snapshot is
            // the request with its two IDs, not the deleted rows.
            await auditService.LogAudit(
                dbContext,
                tableName: "AcSupGoodsReturnNoteM,D",
                eventType: "Deleted",
                recordId: request.SupGoodsReturnNoteMID,
                userId: userId,
                recordSnapshot: JsonConvert.SerializeObject(request));

            #endregion AuditLog

            // Example: for MID "GRN1", the formatted item text is the return-note resource
            // followed by "(GRN1)".
            var response = new CommonResponseWelroNia
            {
                CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                Response = new ExecResponseWelroNia
                {
                    DocumentMID = request.SupGoodsReturnNoteMID,
                    IsSuccess = true,
                    Message = string.Format(AppResources.Resource.Item_DeleteSuccessfully, AppResources.Resource.WelroNia_GReturnN + "(" + request.SupGoodsReturnNoteMID + ")")
                }
            };

            return Envelope<CommonResponseWelroNia>.Result.Ok(response);
        }
        catch (Exception e)
        {
            return Envelope<CommonResponseWelroNia>.Result.ServerError(e.Message, true);
        }
    }
}

#endregion Handler

#region  Command Class

public class DeleteSupGoodsReturnNoteCommand : IRequest<Envelope<CommonResponseWelroNia>>
{
    public string ConnectionID { get; set; }
    public string SupGoodsReturnNoteMID { get; set; }
}

#endregion  Command Class
