/*
 * Deletes a connection together with every document-number, settings and barcode-scan-rule row
 * that carries its ID. The handler first confirms through the DbContext that the connection
 * exists. It then runs four raw SQL deletes inside one transaction scope, so they commit together
 * or not at all, and returns the connection ID with a success message. A missing connection gives
 * BadRequest and any exception gives a ServerError envelope.
 */
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities.WelroNia;
using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup
{
    #region Command
    public class DeleteSysSetupCommand : IRequest<Envelope<CommonResponse>>
    {
        public string ConnectionID { get; set; }
    }

    #endregion

    #region Handler
    public class DeleteSysSetupHandler : IRequestHandler<DeleteSysSetupCommand, Envelope<CommonResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public DeleteSysSetupHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<CommonResponse>> Handle(DeleteSysSetupCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // This lookup only decides whether to go on. The entity it returns is not used for
                // the deletes, which go straight to the database.
                AcWelroNiaConnections connection = await _dbContext.AcWelroNiaConnections.Where(c => c.AcWelroNiaConnectionID == request.ConnectionID).AsNoTracking().FirstOrDefaultAsync();
                if (connection == null)
                {
                    return Envelope<CommonResponse>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_DBConnection + " " + request.ConnectionID), false);
                }

                // Complete is reached only after all four statements succeed. An exception in any
                // of them skips Complete, and disposing the scope then rolls back the statements
                // already run.
                using (TransactionScope transactionScope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    // ExecuteSqlRawAsync turns the {0} placeholder into a database parameter
                    // rather than splicing the value into the SQL text. The rows that refer to the
                    // connection are deleted before the connection row itself. A table with no
                    // matching rows simply yields zero affected rows and is not an error.
                    await _dbContext.Database.ExecuteSqlRawAsync("DELETE FROM AcWelroNiaSysDocNo WHERE AcWelroNiaConnectionID = {0}", request.ConnectionID);
                    await _dbContext.Database.ExecuteSqlRawAsync("DELETE FROM AcWelroNiaSysSettings WHERE AcWelroNiaConnectionID = {0}", request.ConnectionID);
                    await _dbContext.Database.ExecuteSqlRawAsync("DELETE FROM AcWelroNiaSysBarcodeScanRule WHERE AcWelroNiaConnectionID = {0}", request.ConnectionID);
                    await _dbContext.Database.ExecuteSqlRawAsync("DELETE FROM AcWelroNiaConnections WHERE AcWelroNiaConnectionID = {0}", request.ConnectionID);
                    transactionScope.Complete();
                }

                var response = new CommonResponse { Id = request.ConnectionID, Message = string.Format(AppResources.Resource.Item_DeleteSuccessfully, AppResources.Resource.WelroNia_DBConnection + " " + request.ConnectionID) };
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
    public class DeleteSysSetupCommandValidator : AbstractValidator<DeleteSysSetupCommand>
    {
        public DeleteSysSetupCommandValidator()
        {
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
              .NotEmpty()
              .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_DBConnection, " ID")));
        }
    }
    #endregion
}
