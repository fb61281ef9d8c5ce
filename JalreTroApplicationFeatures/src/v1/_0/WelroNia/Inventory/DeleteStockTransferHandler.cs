/*
 * Deletes one stock transfer, meaning its header row and every detail row keyed to it, after
 * checking the setup for the given connection. Handle checks the setup, then the resolved
 * connection, then that the header exists for that connection. It then loads the details, removes
 * header and details in one transaction, and writes an audit entry before reporting success. Any
 * exception becomes a server-error envelope carrying the exception message. The validator below
 * requires both identifiers to be non-empty.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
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

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class DeleteStockTransferHandler : IRequestHandler<DeleteStockTransferCommand, Envelope<CommonResponseWelroNia>>
    {
        private IHttpContextAccessor _httpContextAccessor;
        private IApplicationDbContext _applicationDbContext;
        private IWelroNiaService _welroNiaService;
        private IAuditService _auditService;
        public DeleteStockTransferHandler(IHttpContextAccessor httpContextAccessor, IApplicationDbContext dbContext, IWelroNiaService welroNiaService, IAuditService auditService, Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            _httpContextAccessor = httpContextAccessor;
            _applicationDbContext = dbContext;
            _welroNiaService = welroNiaService;
            _auditService = auditService;
        }

        /// <summary>
        /// Each early return happens before any row is touched.
        /// </summary>
        public async Task<Envelope<CommonResponseWelroNia>> Handle(DeleteStockTransferCommand request, CancellationToken cancellationToken)
        {
            try
            {
                string userId = _httpContextAccessor.GetUserId();

                CheckWelroNiaSetupResponse checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });
                // A missing setup is not treated as a request error: the envelope is Ok and the
                // failure is carried in Response.IsSuccess = false, unlike the missing connection
                // below, which returns BadRequest.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    return Envelope<CommonResponseWelroNia>.Result.Ok(new CommonResponseWelroNia { CheckWelroNiaSetup = checkWelroNiaSetupResponse, Response = new ExecResponseWelroNia { DocumentMID = request.StockTransferMID, IsSuccess = false, Message = string.Format(Resource.Item_NotFound, Resource.WelroNia_SysSetup) } });
                }
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }
                // Matching on both ConnectionID and StockTransferMID means a header that belongs
                // to another connection reads as not found and ends the request as BadRequest.
                AcWelroNiaStockTransferM existStockTransferM = await _applicationDbContext.AcWelroNiaStockTransferM.Where(c => c.AcWelroNiaConnectionID == request.ConnectionID && c.AcWelroNiaStockTransferMID == request.StockTransferMID).FirstOrDefaultAsync();
                if (existStockTransferM == null)
                {
                    return Envelope<CommonResponseWelroNia>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_StockTransfer), false);
                }
                // Details are matched by master ID alone; an empty list is allowed and RemoveRange
                // then removes nothing.
                List<AcWelroNiaStockTransferD> existStockTransferDList = await _applicationDbContext.AcWelroNiaStockTransferD.Where(c => c.AcWelroNiaStockTransferMID == request.StockTransferMID).ToListAsync();

                // AsyncFlowOption.Enabled lets the ambient transaction follow the await inside the
                // block. If SaveChangesAsync throws, Complete is never reached and disposing the
                // scope rolls the deletes back.
                using (var scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    _applicationDbContext.AcWelroNiaStockTransferM.Remove(existStockTransferM);
                    _applicationDbContext.AcWelroNiaStockTransferD.RemoveRange(existStockTransferDList);
                    // One SaveChangesAsync call sends both the header and detail deletes, so they
                    // commit or fail together.
                    await _applicationDbContext.SaveChangesAsync(cancellationToken);

                    scope.Complete();
                }
                // Runs after the scope has committed, so if logging throws, the catch returns a
                // server error although the rows are already gone.
                await _auditService.LogAudit(_applicationDbContext, "AcStockTransferM, AcStockTransferD", "Deleted", request.StockTransferMID, userId, Newtonsoft.Json.JsonConvert.SerializeObject(request));
                // For StockTransferMID "ST1", the item passed to the success message is the stock
                // transfer resource text followed by "(ST1)".
                CommonResponseWelroNia response = new CommonResponseWelroNia { CheckWelroNiaSetup = checkWelroNiaSetupResponse, Response = new ExecResponseWelroNia { DocumentMID = request.StockTransferMID, IsSuccess = true, Message = string.Format(Resource.Item_DeleteSuccessfully, Resource.WelroNia_StockTransfer + "(" + request.StockTransferMID + ")") } };
                return Envelope<CommonResponseWelroNia>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Any failure, including a rolled-back save, is reported with the raw exception
                // message.
                return Envelope<CommonResponseWelroNia>.Result.ServerError(ex.Message, true);
            }
        }
    }
    public class DeleteStockTransferCommandValidator : AbstractValidator<DeleteStockTransferCommand>
    {
        public DeleteStockTransferCommandValidator()
        {
            // Cascade Stop halts this property's rules at the first failure; NotEmpty rejects
            // null, empty and whitespace-only strings, and the message lambda formats the
            // resources only when the rule fails.
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));
            RuleFor(v => v.StockTransferMID).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_StockTransfer, " MID")));
        }
    }
}
