/*
 * Loads the system settings row for one connection, together with every barcode scan rule for that
 * connection, and combines them through GetSysSettingsResponse.MapFromEntity. A missing settings
 * row returns BadRequest, and an exception returns ServerError with its message.
 */
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities.WelroNia;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup
{
    public class GetSysSettingsByConnectionHandler : IRequestHandler<GetSysSettingsByConnectionQuery, Envelope<GetSysSettingsResponse>>
    {
        private readonly IApplicationDbContext dbContext;

        public GetSysSettingsByConnectionHandler(IApplicationDbContext dbContext)
        {
            this.dbContext = dbContext;
        }

        public async Task<Envelope<GetSysSettingsResponse>> Handle(GetSysSettingsByConnectionQuery request, CancellationToken cancellationToken)
        {
            try
            {
                // Both sides are lower-cased, so "ABC" matches "abc". When more than one row
                // matches, only the first is used.
                var sysSettings = await dbContext.AcWelroNiaSysSettings
                    .AsNoTracking()
                    .Where(s => s.AcWelroNiaConnectionID.ToLower() == request.ConnectionID.ToLower())
                    .FirstOrDefaultAsync(cancellationToken);

                if(sysSettings == null)
                {
                    return Envelope<GetSysSettingsResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_SysSettings));
                }

                // Rules are matched on the exact connection ID with no lower-casing, and this
                // query is not marked AsNoTracking. An empty rule list is still a success.
                var sysBarcodeScanRuleList = await dbContext.AcWelroNiaSysBarcodeScanRule.Where(c => c.AcWelroNiaConnectionID == request.ConnectionID).ToListAsync();

                return Envelope<GetSysSettingsResponse>.Result.Ok(GetSysSettingsResponse.MapFromEntity(sysSettings, sysBarcodeScanRuleList));
            }
            catch (Exception ex)
            {
                return Envelope<GetSysSettingsResponse>.Result.ServerError(ex.Message);
            }
        }
    }
    public class GetSysSettingsByConnectionQuery : IRequest<Envelope<GetSysSettingsResponse>>
    {
        public string? ConnectionID { get; set; }
    }
    public class GetSysSettingsByConnectionQueryValidator : AbstractValidator<GetSysSettingsByConnectionQuery>
    {
        public GetSysSettingsByConnectionQueryValidator() 
        {
            // NotEmpty fails for null, empty or whitespace-only IDs before the handler's lookup.
            RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID)));
        }
    }
}
