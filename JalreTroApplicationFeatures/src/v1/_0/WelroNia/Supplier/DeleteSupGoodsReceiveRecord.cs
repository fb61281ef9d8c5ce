/*
 * Deletes one supplier goods-receive record, meaning its master row and the detail rows that share
 * its MID. The handler checks the setup, then the current connection, then that the master row
 * exists under the given connection, and returns a failure envelope at the first miss. Only then
 * does it load the details, remove master and details in a single save inside a transaction scope,
 * and write an audit entry. Any exception inside Handle becomes a ServerError envelope instead of
 * propagating.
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
using JalreTro.Domain.Entities.WelroNia;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
    /// <summary>
    /// Command class
    /// </summary>
    public class DeleteSupGoodsReceiveRecordCommand : IRequest<Envelope<CommonResponseWelroNia>>
    {
        public string ConnectionID { get; set; }
        public string SupGoodsReceiveRecordMID { get; set; }
    }

    /// <summary>
    /// Handler class
    /// </summary>
    public class DeleteSupGoodsReceiveRecordHandler : IRequestHandler<DeleteSupGoodsReceiveRecordCommand, Envelope<CommonResponseWelroNia>>
    {
        private readonly IHttpContextAccessor _contextAccessor;
        private readonly IApplicationDbContext _context;
        private readonly IWelroNiaService __welroNiaService;
        private readonly IAuditService _auditService;

        public DeleteSupGoodsReceiveRecordHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService, IAuditService auditService, IConfiguration configuration)
        {
            _contextAccessor = httpContextAccessor;
            _context = dbContext;
            __welroNiaService = welroNiaService;
            _auditService = auditService;
        }

        public async Task<Envelope<CommonResponseWelroNia>> Handle(DeleteSupGoodsReceiveRecordCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // Read up front because the audit entry written after the deletion needs it.
                var userId = _contextAccessor.GetUserId();

                //Get WelroNia Setup
                var isWelroNiaSetup = await __welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });
                // A missing setup is reported as an Ok envelope with IsSuccess false and the setup
                // result attached, while a missing connection below is a BadRequest, so callers
                // must check both the envelope status and Response.IsSuccess.
                if (!isWelroNiaSetup.IsWelroNiaSetup)
                {
                    return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                    {
                        CheckWelroNiaSetup = isWelroNiaSetup,
                        Response = new ExecResponseWelroNia
                        {
                            DocumentMID = request.SupGoodsReceiveRecordMID,
                            IsSuccess = false,
                            Message = String.Format(Resource.Item_NotFound, Resource.WelroNia_SysSetup),
                        },
                    });
                }
                if (isWelroNiaSetup.CurrentConnection == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(String.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }

                //Check Supplier Goods Receive Record IsExist
                var existSupGoodsReceiveRecordM = await _context.AcWelroNiaSupGoodsReceiveRecordM.Where(c => c.AcWelroNiaConnectionID == request.ConnectionID && c.AcWelroNiaSupGoodsReceiveRecordMID == request.SupGoodsReceiveRecordMID)
                                                                                      .FirstOrDefaultAsync();
                // The query filters on both ConnectionID and MID, so a record stored under another
                // connection counts as not found and nothing is deleted.
                if (existSupGoodsReceiveRecordM == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(String.Format(Resource.Item_NotFound, Resource.WelroNia_GReceiveN), false);
                }
                //Check Detail MID
                var existSupGoodsReceiveRecordDList = await _context.AcWelroNiaSupGoodsReceiveRecordD.Where(c => c.AcWelroNiaSupGoodsReceiveRecordMID == request.SupGoodsReceiveRecordMID).ToListAsync();

                // Async flow is enabled so the ambient transaction survives the await on
                // SaveChangesAsync. Leaving the block without Complete, for example when the save
                // throws, rolls the deletion back.
                using (TransactionScope transactionScope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    _context.AcWelroNiaSupGoodsReceiveRecordM.Remove(existSupGoodsReceiveRecordM);
                    // The details were loaded by MID alone. An empty list makes RemoveRange do
                    // nothing, so a master with no details is still deleted.
                    _context.AcWelroNiaSupGoodsReceiveRecordD.RemoveRange(existSupGoodsReceiveRecordDList);
                    // Master and detail removals go out in this one save, so they succeed or fail
                    // together.
                    await _context.SaveChangesAsync(cancellationToken);
                    transactionScope.Complete();
                }

                // This runs after the scope is disposed, so it is outside the deletion's
                // transaction. An audit failure is caught below and returned as ServerError even
                // though the rows are already gone.
                await _auditService.LogAudit(_context, "AcSupGoodsReceiveRecordM,D", "Deleted", request.SupGoodsReceiveRecordMID, userId, JsonConvert.SerializeObject(request));

                // For MID GR-7, the text passed to Item_DeleteSuccessfully is the
                // WelroNia_GReceiveN label followed by (GR-7).
                var response = new CommonResponseWelroNia
                {
                    CheckWelroNiaSetup = isWelroNiaSetup,
                    Response = new ExecResponseWelroNia
                    {
                        DocumentMID = request.SupGoodsReceiveRecordMID,
                        IsSuccess = true,
                        Message = String.Format(Resource.Item_DeleteSuccessfully, Resource.WelroNia_GReceiveN + "(" + request.SupGoodsReceiveRecordMID + ")"),
                    },
                };

                return Envelope<CommonResponseWelroNia>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                return Envelope<CommonResponseWelroNia>.Result.ServerError(ex.Message, true);
            }
        }
    }

    /// <summary>
    /// Validator class
    /// </summary>
    public class DeleteSupGoodsReceiveRecordCommandValidator : AbstractValidator<DeleteSupGoodsReceiveRecordCommand>
    {
        public DeleteSupGoodsReceiveRecordCommandValidator()
        {
            // NotEmpty fails on null, empty or whitespace-only strings. The inner String.Format
            // fills any placeholder in the label resource with " ID" before the label goes into
            // Item_IsRequired.
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
                                          .NotEmpty().WithMessage(m => String.Format(Resource.Item_IsRequired, String.Format(Resource.Company_GalsaroConfigurationID, " ID")));

            RuleFor(v => v.SupGoodsReceiveRecordMID).Cascade(CascadeMode.Stop)
                                          .NotEmpty().WithMessage(m => String.Format(Resource.Item_IsRequired, String.Format(Resource.WelroNia_GReceiveN, " MID")));
        }
    }
}
