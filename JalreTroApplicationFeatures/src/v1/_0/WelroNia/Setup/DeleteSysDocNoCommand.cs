/*
 * Deletes one document-number row, matched by ID with case ignored, unless that row is marked as
 * the default. The handler returns BadRequest for a missing or default row. Otherwise it removes
 * the row in a transaction scope and reports an ID built from the row's own key fields, and
 * exceptions are turned into a ServerError envelope.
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
    public class DeleteSysDocNoCommand : IRequest<Envelope<CommonResponse>>
    {
        public string SysDocNoID { get; set; }
    }

    #endregion

    #region Handler
    public class DeleteSysDocNoHandler : IRequestHandler<DeleteSysDocNoCommand, Envelope<CommonResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public DeleteSysDocNoHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<CommonResponse>> Handle(DeleteSysDocNoCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // Both sides are upper-cased, so a request for "abc" finds a row stored as "ABC".
                // If several rows differ only in case, whichever one the query returns first is
                // the one deleted.
                AcWelroNiaSysDocNo sysDocNo = await _dbContext.AcWelroNiaSysDocNo.Where(c => c.AcWelroNiaSysDocNoID.ToUpper() == request.SysDocNoID.ToUpper()).AsNoTracking().FirstOrDefaultAsync();
                if (sysDocNo == null)
                {
                    return Envelope<CommonResponse>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, string.Format(AppResources.Resource.WelroNia_SysDocNo, " " + request.SysDocNoID)), false);
                }

                // Default rows are refused before any write, so the transaction below is never
                // opened for them.
                if (sysDocNo.IsDefault)
                {
                    return Envelope<CommonResponse>.Result.BadRequest(AppResources.Resource.ValidationError_DeleteDefaultStatusSysDocNo, false);
                }

                // The single SaveChangesAsync runs inside a scope that commits only when Complete
                // is reached. An exception skips Complete, and disposing the scope rolls back.
                using (TransactionScope transactionScope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    _dbContext.AcWelroNiaSysDocNo.Remove(sysDocNo);
                    await _dbContext.SaveChangesAsync(cancellationToken);
                    transactionScope.Complete();
                }

                // Id is the plain concatenation of the row's AcDYMCompanyID,
                // AcWelroNiaConnectionID, DocType and AcLocationID with no separator, so "C1" +
                // "K2" + "INV" + "L3" gives "C1K2INVL3". The message, by contrast, quotes the ID
                // as sent in the request.
                var response = new CommonResponse { Id = (sysDocNo.AcDYMCompanyID + sysDocNo.AcWelroNiaConnectionID + sysDocNo.DocType + sysDocNo.AcLocationID), Message = string.Format(AppResources.Resource.Item_DeleteSuccessfully, AppResources.Resource.WelroNia_SysDocNo + " " + request.SysDocNoID) };
                return Envelope<CommonResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                return Envelope<CommonResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }
    #endregion

    #region Validator
    public class DeleteSysDocNoCommandValidator : AbstractValidator<DeleteSysDocNoCommand>
    {
        public DeleteSysDocNoCommandValidator()
        {
            RuleFor(v => v.SysDocNoID).Cascade(CascadeMode.Stop)
              .NotEmpty()
              .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_SysDocNo, " ID")));
        }
    }
    #endregion
}
