/*
 * Deletes one supplier purchase requisition master row and its detail rows for a given connection,
 * then records an audit entry. The handler first asks the setup service whether the connection is
 * configured. It rejects the request when setup is missing or there is no current connection, then
 * looks up the master by connection and MID. Both removals are saved together in one transaction
 * scope. Every outcome of Handle, including exceptions, is returned wrapped in an envelope rather
 * than thrown.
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

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
    /// <summary>
    /// Both identifiers are nullable strings; the validator below rejects null, empty or whitespace
    /// values for each.
    /// </summary>
    public class DeleteSupPurchaseReqCommand : IRequest<Envelope<CommonResponseWelroNia>>
    {
        public DeleteSupPurchaseReqCommand() { }
        public string? ConnectionID { get; set; }
        public string? SupPurchaseReqMID { get; set; }
    }
    public class DeleteSupPurchaseReqHandler : IRequestHandler<DeleteSupPurchaseReqCommand, Envelope<CommonResponseWelroNia>>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;
        private readonly IAuditService _auditService;

        public DeleteSupPurchaseReqHandler(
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
        /// <summary>
        /// Returns early in three cases. Missing setup gives an Ok envelope whose inner response
        /// has IsSuccess false. A missing current connection, or no master row for this connection
        /// and MID, gives a BadRequest.
        /// </summary>
        public async Task<Envelope<CommonResponseWelroNia>> Handle(DeleteSupPurchaseReqCommand request, CancellationToken cancellationToken)
        {
            try
            {
                var userId = _httpContextAccessor.GetUserId();

                var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
                {
                    ConnectionID = request.ConnectionID
                });

                // Check WelroNia Setup Condition
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    // A missing setup is reported as a successful call carrying a failed inner
                    // response, so callers must check Response.IsSuccess and not only the envelope
                    // status.
                    return Envelope<CommonResponseWelroNia>.Result.Ok(
                        new CommonResponseWelroNia
                        {
                            CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                            Response = new ExecResponseWelroNia
                            {
                                DocumentMID = request.SupPurchaseReqMID,
                                IsSuccess = false,
                                Message = string.Format(Resource.Item_NotFound, Resource.WelroNia_SysSetup),
                            }
                        }
                    );
                }

                // Get Current Connection
                if (checkWelroNiaSetupResponse.CurrentConnection is null)
                    return Envelope<CommonResponseWelroNia>.Result
                        .BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);

                // Check if the entity already exists
                var existSupPurchaseReqM = await _dbContext.AcWelroNiaSupPurchaseReqM
                    .Where(c => c.AcWelroNiaConnectionID == request.ConnectionID && c.AcWelroNiaSupPurchaseReqMID == request.SupPurchaseReqMID)
                    .FirstOrDefaultAsync();

                if (existSupPurchaseReqM is null)
                    return Envelope<CommonResponseWelroNia>.Result
                        .BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_SupPOReq), false);

                // Detail rows are matched on the MID alone. An empty list is fine: RemoveRange
                // then removes nothing and only the master is deleted.
                var existSupPurchaseReqDList = await _dbContext.AcWelroNiaSupPurchaseReqD
                    .Where(c => c.AcWelroNiaSupPurchaseReqMID == request.SupPurchaseReqMID).ToListAsync();

                // Async flow is enabled so the ambient transaction follows the await inside.
                // Without it, awaiting within the scope can resume on another thread and make
                // disposal throw.
                using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    // Remove the entity
                    _dbContext.AcWelroNiaSupPurchaseReqM.Remove(existSupPurchaseReqM);

                    // Remove the entity
                    _dbContext.AcWelroNiaSupPurchaseReqD.RemoveRange(existSupPurchaseReqDList);

                    // One SaveChangesAsync call writes both removals. If it throws, Complete is
                    // skipped and disposing the scope rolls the transaction back.
                    await _dbContext.SaveChangesAsync(cancellationToken);

                    // Commit the transaction
                    scope.Complete();
                }

                // Log the audit
                await _auditService.LogAudit(_dbContext, $"AcSupPurchaseReqM,D", "Deleted", request.SupPurchaseReqMID!, userId, JsonConvert.SerializeObject(request));

                // The audit entry above is written after the scope has closed, outside the delete
                // transaction. For MID "R1", the message formats Item_DeleteSuccessfully with the
                // requisition resource text followed by "(R1)".
                var response = new CommonResponseWelroNia
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    Response = new ExecResponseWelroNia
                    {
                        DocumentMID = request.SupPurchaseReqMID,
                        IsSuccess = true,
                        Message = string.Format(Resource.Item_DeleteSuccessfully, Resource.WelroNia_SupPOReq + "(" + request.SupPurchaseReqMID + ")"),
                    },
                };

                return Envelope<CommonResponseWelroNia>.Result.Ok(response);
            }

            catch (Exception ex)
            {
                // Any exception from the user lookup, setup check, queries, save or audit lands
                // here and becomes a ServerError envelope carrying the exception message.
                return Envelope<CommonResponseWelroNia>.Result.ServerError(ex.Message, true);
            }
        }
    }

    public class DeleteSupPurchaseReqCommandValidator : AbstractValidator<DeleteSupPurchaseReqCommand>
    {
        public DeleteSupPurchaseReqCommandValidator()
        {
            // NotEmpty fails for null, empty and whitespace-only strings. The message lambda
            // builds its resource text only when the rule fails.
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

            RuleFor(v => v.SupPurchaseReqMID).Cascade(CascadeMode.Stop)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_SupPOReq, " MID")));
        }
    }

}
