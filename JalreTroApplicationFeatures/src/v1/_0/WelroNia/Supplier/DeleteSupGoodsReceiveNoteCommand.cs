/*
 * Deletes one supplier goods receive note, meaning its header row and the detail rows that share
 * its MID. The handler first checks IWelroNiaService for a setup and a current connection. It then
 * loads the header filtered by connection ID and MID, and the detail rows filtered by MID. Both
 * removals are saved with one SaveChangesAsync inside a TransactionScope, and an audit entry is
 * written after the scope commits. Outcomes come back in an Envelope: Ok with IsSuccess false when
 * setup is missing, BadRequest for a missing connection or note, and ServerError for any thrown
 * exception.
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
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
    /// <summary>
    /// ConnectionID scopes the header lookup and SupGoodsReceiveNoteMID selects the note; the
    /// validator below requires both to be non-empty.
    /// </summary>
    public class DeleteSupGoodsReceiveNoteCommand : IRequest<Envelope<CommonResponseWelroNia>>
    {
        public string ConnectionID { get; set; }
        public string SupGoodsReceiveNoteMID { get; set; }
    }

    public class DeleteSupGoodsReceiveNoteHandler : IRequestHandler<DeleteSupGoodsReceiveNoteCommand, Envelope<CommonResponseWelroNia>>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;
        private readonly IAuditService _auditService;

        public DeleteSupGoodsReceiveNoteHandler(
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

        public async Task<Envelope<CommonResponseWelroNia>> Handle(DeleteSupGoodsReceiveNoteCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // The user ID is read up front so the audit entry written after the delete can
                // name the acting user.
                string userId = _httpContextAccessor.GetUserId();

                var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
                {
                    ConnectionID = request.ConnectionID
                });
                // A missing setup is returned as Ok with IsSuccess false rather than as an error,
                // so callers must check Response.IsSuccess as well as the envelope status.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        Response = new ExecResponseWelroNia
                        {
                            DocumentMID = request.SupGoodsReceiveNoteMID,
                            IsSuccess = false,
                            Message = string.Format(Resource.Item_NotFound, Resource.WelroNia_SysSetup)
                        }
                    });
                }

                // Setup can exist while no current connection is resolved, and that case becomes a
                // BadRequest instead.
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }

                //delete  AcWelroNiaSupGoodsReceiveNoteM
                var existSupGoodsReceiveNoteM = await _dbContext.AcWelroNiaSupGoodsReceiveNoteM
                    .Where(c => c.AcWelroNiaConnectionID == request.ConnectionID && c.AcWelroNiaSupGoodsReceiveNoteMID == request.SupGoodsReceiveNoteMID)
                    .FirstOrDefaultAsync();

                // If no header matches this connection and MID, the handler returns before
                // touching any detail rows.
                if (existSupGoodsReceiveNoteM == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_GReceiveN), false);
                }

                // Detail rows are matched by MID only. An empty list is acceptable, because
                // RemoveRange then removes nothing.
                var existSupGoodsReceiveNoteDList = await _dbContext.AcWelroNiaSupGoodsReceiveNoteD
                   .Where(c => c.AcWelroNiaSupGoodsReceiveNoteMID == request.SupGoodsReceiveNoteMID)
                   .ToListAsync();

                //perform delete    
                using (var tranScope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    // The removals are only tracked at this point; nothing reaches the database
                    // until SaveChangesAsync runs.
                    _dbContext.AcWelroNiaSupGoodsReceiveNoteM.Remove(existSupGoodsReceiveNoteM);
                    _dbContext.AcWelroNiaSupGoodsReceiveNoteD.RemoveRange(existSupGoodsReceiveNoteDList);

                    // One save sends the header and detail deletes together. If it throws,
                    // Complete is skipped, the scope rolls back on dispose, and the outer catch
                    // returns ServerError.
                    await _dbContext.SaveChangesAsync(cancellationToken);

                    // Without Complete the scope would roll the deletes back on dispose.
                    // AsyncFlowOption.Enabled lets the ambient transaction flow across the awaited
                    // save.
                    tranScope.Complete();
                }

                //log Audit for tracing
                await _auditService.LogAudit(_dbContext, "AcSupGoodsReceiveNoteM,D", "Deleted", request.SupGoodsReceiveNoteMID, userId, JsonConvert.SerializeObject(request));

                // The audit call above runs after the commit, so an exception there still returns
                // ServerError with the deletes already saved. The message puts the MID in
                // parentheses: for MID GRN1 it is the note label followed by (GRN1).
                CommonResponseWelroNia response = new CommonResponseWelroNia
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    Response = new ExecResponseWelroNia
                    {
                        DocumentMID = request.SupGoodsReceiveNoteMID,
                        IsSuccess = true,
                        Message = string.Format(Resource.Item_DeleteSuccessfully, Resource.WelroNia_GReceiveN + "(" + request.SupGoodsReceiveNoteMID + ")")
                    }
                };

                return Envelope<CommonResponseWelroNia>.Result.Ok(response);
            }
            catch (Exception exp)
            {
                // Any exception, including database and audit failures, becomes a ServerError that
                // carries only the exception message.
                return Envelope<CommonResponseWelroNia>.Result.ServerError(exp.Message, true);
            }
        }
    }

    public class DeleteSupGoodsReceiveNoteCommandValidator : AbstractValidator<DeleteSupGoodsReceiveNoteCommand>
    {
        public DeleteSupGoodsReceiveNoteCommandValidator()
        {
            // NotEmpty fails on null, empty and whitespace strings, and CascadeMode.Stop ends the
            // checks for a property at its first failure.
            RuleFor(v => v.ConnectionID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

            RuleFor(v => v.SupGoodsReceiveNoteMID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_GReceiveN, " MID")));
        }
    }
}
