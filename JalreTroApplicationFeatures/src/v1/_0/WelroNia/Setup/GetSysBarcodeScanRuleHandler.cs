/*
 * Fetches one barcode scan rule by ID and returns it in an Envelope. The row is read untracked and
 * mapped through GetSysBarcodeScanRuleResponse.MapFromEntity into an Ok result. A missing row
 * gives BadRequest with the formatted not-found message, and any exception becomes a ServerError
 * carrying its message instead of propagating.
 */
using FluentValidation;
using MediatR;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using Microsoft.EntityFrameworkCore;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup;

public class GetSysBarcodeScanRuleHandler : IRequestHandler<GetSysBarcodeScanRuleQuery, Envelope<GetSysBarcodeScanRuleResponse>>
{
    private readonly IApplicationDbContext _dbContext;

    public GetSysBarcodeScanRuleHandler(IApplicationDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<Envelope<GetSysBarcodeScanRuleResponse>> Handle(GetSysBarcodeScanRuleQuery request, CancellationToken cancellationToken)
    {
        try
        {
            var sysBarcodeScanRule = await _dbContext.AcWelroNiaSysBarcodeScanRule.Where(c => c.AcWelroNiaBarcodeScanRuleID == request.BarcodeScanRuleID).AsNoTracking().FirstOrDefaultAsync();
            // This check must run before mapping, because MapFromEntity reads the entity's fields
            // with no null check.
            if (sysBarcodeScanRule == null)
            {
                return Envelope<GetSysBarcodeScanRuleResponse>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_BarcodeScanRule));
            }

            return Envelope<GetSysBarcodeScanRuleResponse>.Result.Ok(GetSysBarcodeScanRuleResponse.MapFromEntity(sysBarcodeScanRule));
        }
        catch (Exception ex)
        {
            return Envelope<GetSysBarcodeScanRuleResponse>.Result.ServerError(ex.Message);
        }
    }
}
