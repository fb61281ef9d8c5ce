/*
 * Deletes one barcode scan rule by its exact ID through a MediatR handler, after a
 * FluentValidation rule has required the ID to be non-empty. The handler looks the row up and
 * answers BadRequest when none matches. Otherwise it removes the row inside a transaction scope
 * and returns the ID with a success message, and any exception becomes a ServerError envelope
 * carrying the exception's message.
 */
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities.WelroNia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup
{
    #region Command
    public class DeleteSysBarcodeScanRuleCommand : IRequest<Envelope<CommonResponse>>
    {
        public string BarcodeScanRuleID { get; set; }
    }

    #endregion

    #region Handler
    public class DeleteSysBarcodeScanRuleHandler : IRequestHandler<DeleteSysBarcodeScanRuleCommand, Envelope<CommonResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public DeleteSysBarcodeScanRuleHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<CommonResponse>> Handle(DeleteSysBarcodeScanRuleCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // The match is an exact string comparison, unlike the upper-cased lookup used for
                // document numbers. AsNoTracking returns a detached entity, and Remove then
                // attaches it in the Deleted state so that SaveChangesAsync issues the delete.
                AcWelroNiaSysBarcodeScanRule sysBarcodeRule = await _dbContext.AcWelroNiaSysBarcodeScanRule.Where(c => c.AcWelroNiaBarcodeScanRuleID == request.BarcodeScanRuleID).AsNoTracking().FirstOrDefaultAsync();
                if (sysBarcodeRule == null)
                {
                    return Envelope<CommonResponse>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_BarcodeScanRule), false);
                }

                // Async flow must be enabled so the ambient transaction follows the await below.
                // If SaveChangesAsync throws, Complete is skipped and disposing the scope rolls
                // the work back.
                using (TransactionScope transactionScope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    this._dbContext.AcWelroNiaSysBarcodeScanRule.Remove(sysBarcodeRule);
                    await _dbContext.SaveChangesAsync(cancellationToken);
                    transactionScope.Complete();
                }

                var response = new CommonResponse { Id = request.BarcodeScanRuleID, Message = string.Format(AppResources.Resource.Item_DeleteSuccessfully, AppResources.Resource.WelroNia_BarcodeScanRule + " " + request.BarcodeScanRuleID) };
                return Envelope<CommonResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Errors are reported in the envelope instead of being rethrown, so the caller
                // gets an envelope back even when the lookup or the save fails.
                return Envelope<CommonResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }
    #endregion

    #region Validator
    public class DeleteSysBarcodeScanRuleCommandValidator : AbstractValidator<DeleteSysBarcodeScanRuleCommand>
    {
        public DeleteSysBarcodeScanRuleCommandValidator()
        {
            RuleFor(v => v.BarcodeScanRuleID).Cascade(CascadeMode.Stop)
              .NotEmpty()
              .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_BarcodeScanRule, " ID")));
        }
    }
    #endregion
}
