/*
 * Looks up one settings row whose ID matches the query's SysSettingID, ignoring letter case
 * because both sides are lowercased before comparing. The row is mapped to GetSysSettingsResponse
 * and wrapped in an Envelope. If no row matches, the result is BadRequest with a not-found
 * message. Any exception is caught and returned as ServerError carrying only the exception's
 * message.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities.WelroNia;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup
{
    public class GetSysSettingsHandler : IRequestHandler<GetSysSettingsQuery, Envelope<GetSysSettingsResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetSysSettingsHandler(IApplicationDbContext dbContext) => _dbContext = dbContext;

        public async Task<Envelope<GetSysSettingsResponse>> Handle(GetSysSettingsQuery request, CancellationToken cancellationToken)
        {
            try
            {
                // The row is only read and mapped, so AsNoTracking keeps it out of the change
                // tracker; FirstOrDefault picks one row if several IDs differ only by case.
                var sysSettings = await _dbContext.AcWelroNiaSysSettings.AsNoTracking()
                    .Where(s => s.AcWelroNiaSysSettingID.ToLower() == request.SysSettingID.ToLower()).FirstOrDefaultAsync(cancellationToken);

                if (sysSettings == null)
                {
                    return Envelope<GetSysSettingsResponse>.Result.BadRequest(
                        string.Format(Resource.Item_NotFound, Resource.WelroNia_SysSettings), false);
                }

                // No barcode rules are loaded here, so the response's BarcodeRuleList is always
                // empty.
                var mappedResponse = GetSysSettingsResponse.MapFromEntity(sysSettings, new List<AcWelroNiaSysBarcodeScanRule>());

                return Envelope<GetSysSettingsResponse>.Result.Ok(mappedResponse);
            }
            catch (Exception ex)
            {
                return Envelope<GetSysSettingsResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }
}
