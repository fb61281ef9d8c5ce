/*
 * Deletes one customer delivery order, meaning its header row and every detail row under its MID,
 * through the application's EF Core context. The validator rejects requests with an empty
 * ConnectionID or CusDeliveryOrderMID. After that, the handler checks the setup for the
 * connection, loads the header and details, and removes them in one save inside a transaction
 * scope. It then writes an audit entry. Failures come back as different envelope results: some are
 * an Ok result carrying IsSuccess false, some are BadRequest, and some are ServerError.
 */
using FluentValidation;
using FluentValidation.Results;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.WelroNia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;
using Microsoft.Extensions.Configuration;
using Dapper;
using Microsoft.Data.SqlClient;
using Newtonsoft.Json;
using JalreTro.Application.Common.Services;

namespace JalreTro.Application.Features.v1._0.WelroNia.Customer
{
    /// <summary>
    /// Both values are compared as strings against stored IDs: ConnectionID against the header's
    /// connection and CusDeliveryOrderMID against the header and detail MIDs.
    /// </summary>
    public class DeleteCusDeliveryOrderCommand : IRequest<Envelope<CommonResponseWelroNia>>
    {
        public string ConnectionID { get; set; }
        public string CusDeliveryOrderMID { get; set; }
    }

    public class DeleteSupDeliveryOrderCommandValidator : AbstractValidator<DeleteCusDeliveryOrderCommand>
    {
        /// <summary>
        /// Each rule's message is built lazily from resource strings, so the text follows the
        /// current resource culture when validation runs.
        /// </summary>
        public DeleteSupDeliveryOrderCommandValidator()
        {
            RuleFor(v => v.ConnectionID)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));
            RuleFor(v => v.CusDeliveryOrderMID)
                .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_DeliveryOrder, " MID")));
        }
    }

    public class DeleteCusDeliveryOrderHandler : IRequestHandler<DeleteCusDeliveryOrderCommand, Envelope<CommonResponseWelroNia>>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;
        private readonly IAuditService _auditService;

        public DeleteCusDeliveryOrderHandler(
            IHttpContextAccessor httpContextAccessor,
            IApplicationDbContext dbContext,
            IWelroNiaService welroNiaService,
            IAuditService auditService,
            IConfiguration configuration
        )
        {
            _httpContextAccessor = httpContextAccessor;
            _dbContext = dbContext;
            _welroNiaService = welroNiaService;
            _auditService = auditService;
        }

        public async Task<Envelope<CommonResponseWelroNia>> Handle(DeleteCusDeliveryOrderCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // The user id is read first because it is only needed later, for the audit entry
                // written after the delete commits.
                var userId = _httpContextAccessor.GetUserId();
                var checkWelroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand
                {
                    ConnectionID = request.ConnectionID
                });

                // A missing setup is not an error status: the caller gets Ok with IsSuccess false
                // inside the body, so callers must read Response.IsSuccess.
                if (!checkWelroNiaSetup.IsWelroNiaSetup)
                {
                    return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetup,
                        Response = new ExecResponseWelroNia
                        {
                            DocumentMID = request.CusDeliveryOrderMID,
                            IsSuccess = false,
                            Message = string.Format(Resource.Item_NotFound, Resource.WelroNia_SysSetup)
                        }
                    });
                }

                // Unlike the missing-setup case, a setup without a current connection yields
                // BadRequest.
                if (checkWelroNiaSetup.CurrentConnection == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));
                }

                // Get exist header
                var existCusDeliveryOrderM = await _dbContext.AcWelroNiaCusDeliveryOrderM
                    .Where(c => c.AcWelroNiaConnectionID == request.ConnectionID
                        && c.AcWelroNiaCusDeliveryOrderMID == request.CusDeliveryOrderMID)
                    .FirstOrDefaultAsync();

                // The header must match both the connection and the MID, so an MID that belongs to
                // another connection is reported as not found.
                if (existCusDeliveryOrderM == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DeliveryOrder));
                }

                // Details are matched by MID alone; the header lookup above already tied that MID
                // to this connection.
                var existCusDeliveryOrderDList = await _dbContext.AcWelroNiaCusDeliveryOrderD
                   .Where(c => c.AcWelroNiaCusDeliveryOrderMID == request.CusDeliveryOrderMID)
                   .ToListAsync();

                // Async flow is enabled so the ambient transaction follows the awaited
                // SaveChangesAsync across thread switches.
                using (var transactionScope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    //Transaction start

                    _dbContext.AcWelroNiaCusDeliveryOrderM.Remove(existCusDeliveryOrderM);
                    // An empty detail list is a no-op, so a header with no details is still
                    // deleted on its own.
                    _dbContext.AcWelroNiaCusDeliveryOrderD.RemoveRange(existCusDeliveryOrderDList);
                    // Both removals are sent in this single save, so header and details are
                    // deleted together or not at all.
                    await _dbContext.SaveChangesAsync(cancellationToken);

                    // If anything above throws first, disposing the scope without Complete rolls
                    // the delete back.
                    transactionScope.Complete();
                    //Transaction End
                }

                // This runs after the scope has been disposed, so the audit write is not part of
                // the delete's transaction; the serialized request is stored as its detail.
                await _auditService.LogAudit(_dbContext, "AcCusDeliveryOrderM,D", "Deleted", request.CusDeliveryOrderMID, userId, JsonConvert.SerializeObject(request));

                var response = new CommonResponseWelroNia
                {
                    CheckWelroNiaSetup = checkWelroNiaSetup,
                    Response = new ExecResponseWelroNia
                    {
                        DocumentMID = request.CusDeliveryOrderMID,
                        IsSuccess = true,
                        Message = string.Format(Resource.Item_DeleteSuccessfully, Resource.WelroNia_DeliveryOrder + "(" + request.CusDeliveryOrderMID + ")")
                    }
                };
                return Envelope<CommonResponseWelroNia>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Nothing is logged here; only the exception message reaches the caller.
                return Envelope<CommonResponseWelroNia>.Result.ServerError(ex.Message, true);
            }
        }
    }
}
