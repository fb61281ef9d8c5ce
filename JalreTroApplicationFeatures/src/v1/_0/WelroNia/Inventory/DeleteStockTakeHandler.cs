/*
 * Deletes a whole stock take document: its master row together with all of its detail rows. The
 * handler first checks the setup, the connection and that the master belongs to the connection. It
 * then removes master and details in one save inside a transaction. A general audit entry is
 * written after commit, and any exception becomes a server-error envelope carrying the exception
 * message. The validator requires both IDs to be non-empty.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using Microsoft.AspNetCore.Http;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using FluentValidation;
using Newtonsoft.Json;
using JalreTro.Domain.Entities.WelroNia;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using System.Transactions;
using Microsoft.Extensions.Configuration;
using Microsoft.EntityFrameworkCore;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    /// <summary>
    /// Both properties are required by the validator at the end of this file. StockTakeMID is
    /// echoed back as DocumentMID in the Ok responses built by the handler.
    /// </summary>
    public class DeleteStockTakeCommand : IRequest<Envelope<CommonResponseWelroNia>>
    {
        public string ConnectionID { get; set; }
        public string StockTakeMID { get; set; }
    }

    public class DeleteStockTakeHandler : IRequestHandler<DeleteStockTakeCommand, Envelope<CommonResponseWelroNia>>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IApplicationDbContext _context;
        private readonly IWelroNiaService _welroNiaService;
        private readonly IAuditService _auditService;

        public DeleteStockTakeHandler(
            IHttpContextAccessor httpContextAccessor,
            IApplicationDbContext dbContext,
            IWelroNiaService welroNiaService,
            IAuditService auditService,
            IConfiguration configuration)
        {
            _httpContextAccessor = httpContextAccessor;
            _context = dbContext;
            _welroNiaService = welroNiaService;
            _auditService = auditService;
        }

        public async Task<Envelope<CommonResponseWelroNia>> Handle(DeleteStockTakeCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var userId = _httpContextAccessor.GetUserId();
                var checkWelroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
                {
                    ConnectionID = request.ConnectionID,
                });

                // A missing setup yields Ok with IsSuccess false, not a bad request, so callers
                // must inspect Response.IsSuccess.
                if (!checkWelroNiaSetup.IsWelroNiaSetup)
                {
                    return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetup,
                        Response = new ExecResponseWelroNia
                        {
                            DocumentMID = request.StockTakeMID,
                            IsSuccess = false,
                            Message = string.Format(Resource.Item_NotFound, Resource.WelroNia_SysSetup),
                        }
                    });
                }

                if (checkWelroNiaSetup.CurrentConnection == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }

                // Matching on the connection as well as the ID keeps a document of another
                // connection from being deleted; such a document is reported as not found.
                var existStockTakeM = await _context.AcWelroNiaStockTakeM.Where(c => c.AcWelroNiaConnectionID == request.ConnectionID && c.AcWelroNiaStockTakeMID == request.StockTakeMID).FirstOrDefaultAsync();
                if (existStockTakeM == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_StockTake), false);
                }

                // Details are loaded before the transaction starts. A document with no details is
                // still deleted, since RemoveRange on an empty list removes nothing.
                var existStockTakeDList = await _context.AcWelroNiaStockTakeD.Where(c => c.AcWelroNiaStockTakeMID == request.StockTakeMID).ToListAsync();

                using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    // Master and details are only marked here. The single SaveChanges below sends
                    // both deletes together, so they are written as one unit or not at all.
                    _context.AcWelroNiaStockTakeM.Remove(existStockTakeM);
                    _context.AcWelroNiaStockTakeD.RemoveRange(existStockTakeDList);

                    await _context.SaveChangesAsync(cancellationToken);
                    // Commits the ambient transaction; if SaveChanges threw, this line is skipped
                    // and disposal rolls the transaction back.
                    scope.Complete();
                }

                // Runs after commit, so an audit failure returns a server error although the
                // document is already gone.
                await _auditService.LogAudit(_context, "AcStockTakeM, AcStockTakeD", "Deleted", request.StockTakeMID, userId, JsonConvert.SerializeObject(request));

                var response = new CommonResponseWelroNia
                {
                    CheckWelroNiaSetup = checkWelroNiaSetup,
                    Response = new ExecResponseWelroNia
                    {
                        DocumentMID = request.StockTakeMID,
                        IsSuccess = true,
                        Message = string.Format(Resource.Item_DeleteSuccessfully, Resource.WelroNia_StockTake + "(" + request.StockTakeMID + ")"),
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

    public class DeleteStockTakeCommandValidator : AbstractValidator<DeleteStockTakeCommand>
    {
        public DeleteStockTakeCommandValidator()
        {
            RuleFor(v => v.ConnectionID)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

            RuleFor(v => v.StockTakeMID)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_StockTake, " MID")));
        }
    }
}
