/*
 * Creates or edits a barcode scan rule for a database connection, and checks the command that asks
 * for it. The handler first confirms that the connection exists. It then loads the rule to edit,
 * or rejects a new keyword already used on that connection. The changed or new entity is saved
 * inside a transaction scope, and the outcome comes back as an Envelope: BadRequest for failed
 * checks, Ok with the rule ID, or ServerError for any exception. The validator holds the field
 * rules that the handler itself does not check.
 */
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities.WelroNia;
using JalreTro.AppResources;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Transactions;
using static System.Net.Mime.MediaTypeNames;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup
{
    public class ModifySysBarcodeScanRuleHandler(IApplicationDbContext dbContext) : IRequestHandler<ModifySysBarcodeScanRuleCommand, Envelope<CommonResponse>>
    {
        private readonly IApplicationDbContext _dbContext = dbContext;
        public async Task<Envelope<CommonResponse>> Handle(ModifySysBarcodeScanRuleCommand request, CancellationToken cancellationToken)
        {
            try
            {
                // Declare needed entity
                AcWelroNiaSysBarcodeScanRule modifySysBarcodeRule = new();

                // Validation Check

                // Validate connection exist
                AcWelroNiaConnections? connection = await _dbContext.AcWelroNiaConnections.Where(c => c.AcWelroNiaConnectionID == request.ConnectionID).AsNoTracking().FirstOrDefaultAsync();
                // An unknown connection ID stops the request before any rule lookup or write.
                if (connection is null)
                {
                    return Envelope<CommonResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }

                // Validate exist
                if (request.IsEdit)
                {
                    // Validate exist
                    AcWelroNiaSysBarcodeScanRule? updateSysBarcodeRule = await _dbContext.AcWelroNiaSysBarcodeScanRule.Where(c => c.AcWelroNiaBarcodeScanRuleID == request.BarcodeScanRuleID && c.AcWelroNiaConnectionID == request.ConnectionID).AsNoTracking().FirstOrDefaultAsync();
                    // The rule must match both the ID and the connection, so an ID that belongs to
                    // another connection also reports not-found.
                    if ((updateSysBarcodeRule is null))
                    {
                        return Envelope<CommonResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_BarcodeScanRule), false);
                    }
                    updateSysBarcodeRule.SkipString = request.Keyword;
                    updateSysBarcodeRule.IsSkipStart = request.IsSkipStart;
                    updateSysBarcodeRule.IsSkipEnd = request.IsSkipEnd;
                    updateSysBarcodeRule.IsActive = request.IsActive;

                    // The entity was read with AsNoTracking, so the later Update call attaches it
                    // and marks it modified.
                    modifySysBarcodeRule = updateSysBarcodeRule;
                }
                else
                {
                    // Validate exist
                    AcWelroNiaSysBarcodeScanRule? sysBarcodeRule = await _dbContext.AcWelroNiaSysBarcodeScanRule.Where(c => c.SkipString == request.Keyword && c.AcWelroNiaConnectionID == request.ConnectionID).AsNoTracking().FirstOrDefaultAsync();
                    // Only creation checks for a duplicate keyword: a second rule with the same
                    // SkipString on the same connection is rejected.
                    if ((sysBarcodeRule is not null))
                    {
                        return Envelope<CommonResponse>.Result.BadRequest(string.Format(Resource.Item_IsExist, string.Format(Resource.Item_ContainA, Resource.WelroNia_BarcodeScanRule, Resource.General_Keyword + " " + request.Keyword)), false);
                    }

                    // A new rule gets a fresh GUID string as its ID and always starts active,
                    // whatever request.IsActive holds.
                    modifySysBarcodeRule = new()
                    {
                        AcWelroNiaConnectionID = request.ConnectionID,

                        AcWelroNiaBarcodeScanRuleID = Guid.NewGuid().ToString(),
                        SkipString = request.Keyword,
                        IsSkipStart = request.IsSkipStart,
                        IsSkipEnd = request.IsSkipEnd,
                        IsActive = true

                    };
                }

                // Async flow is enabled so the ambient transaction survives the awaits inside the
                // block. Disposing the scope without Complete rolls the save back.
                using (TransactionScope scope = new TransactionScope(TransactionScopeAsyncFlowOption.Enabled))
                {
                    if (request.IsEdit)
                    {
                        _dbContext.AcWelroNiaSysBarcodeScanRule.Update(modifySysBarcodeRule);
                    }
                    else
                    {
                        await _dbContext.AcWelroNiaSysBarcodeScanRule.AddAsync(modifySysBarcodeRule);
                    }

                    // Complete is reached only after SaveChangesAsync succeeds; an exception skips
                    // it and falls to the catch.
                    await _dbContext.SaveChangesAsync(cancellationToken);
                    scope.Complete();
                }

                // Id is the rule's GUID in both branches: for an edit it is the ID that was looked
                // up, for a create it is the one just generated.
                CommonResponse response = new()
                {
                    Id = modifySysBarcodeRule!.AcWelroNiaBarcodeScanRuleID,
                    Message = request.IsEdit ? string.Format(Resource.Item_Update_Successfully, Resource.WelroNia_BarcodeScanRule + " " + modifySysBarcodeRule!.AcWelroNiaBarcodeScanRuleID) : string.Format(Resource.Item_CreateSuccessfully, Resource.WelroNia_BarcodeScanRule + " " + modifySysBarcodeRule!.AcWelroNiaBarcodeScanRuleID)
                };

                return Envelope<CommonResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {                
                // Any exception, including a failed save, becomes a ServerError carrying only the
                // exception message.
                return Envelope<CommonResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }

    /// <summary>
    /// Field rules for the command; the connection and edit-lookup checks stay in the handler.
    /// </summary>
    public class ModifySysBarcodeScanRuleCommandValidator : AbstractValidator<ModifySysBarcodeScanRuleCommand>
    {
        public ModifySysBarcodeScanRuleCommandValidator()
        {
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_DBConnection," ID")));
            // CascadeMode.Stop means an empty keyword reports only the required message, not the
            // length message as well.
            RuleFor(v => v.Keyword).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Keyword))).MaximumLength(200).WithMessage("Max length is 200");
            // The rule ID is required only when IsEdit is true, because creation generates its own
            // ID.
            RuleFor(v => v.BarcodeScanRuleID).NotEmpty().When(v => v.IsEdit == true).WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_BarcodeScanRule, " ID")));          
            // The whole command is checked, so a rule with both IsSkipStart and IsSkipEnd false
            // fails with this single message.
            RuleFor(v => v).Must(v => v.IsSkipStart == true || v.IsSkipEnd == true).WithMessage("At least one of 'IsSkipStart' or 'IsSkipEnd' must be true.");
        }
    }
}
