/*
 * Loads one connection by exact ID, then that connection's doc-number rows, barcode-scan rules and
 * first settings row, all filtered by the same ID. These are mapped into a GetSysSetupResponse. A
 * missing connection returns BadRequest before the other three queries run. A missing settings row
 * is replaced by a fresh entity holding only the connection ID, so SysSettings is always filled.
 * Exceptions are returned as ServerError with their message.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities.WelroNia;
using JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Setup
{
    public class GetSysSetupHandler : IRequestHandler<GetSysSetupQuery, Envelope<GetSysSetupResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetSysSetupHandler(IApplicationDbContext dbContext) => _dbContext = dbContext;

        public async Task<Envelope<GetSysSetupResponse>> Handle(GetSysSetupQuery request, CancellationToken cancellationToken)
        {
            try
            {
                // Plain == is translated to SQL, so case sensitivity follows the database
                // collation, unlike the lowercased match in GetSysSettingsHandler.
                var connection = await _dbContext.AcWelroNiaConnections.AsNoTracking()
                    .Where(c => c.AcWelroNiaConnectionID == request.ConnectionID).FirstOrDefaultAsync();

                if (connection == null)
                {
                    return Envelope<GetSysSetupResponse>.Result.BadRequest(
                        string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }

                List<AcWelroNiaSysDocNo> sysDocNoList = await _dbContext.AcWelroNiaSysDocNo
                    .Where(c => c.AcWelroNiaConnectionID == request.ConnectionID).ToListAsync();

                List<AcWelroNiaSysBarcodeScanRule> sysBarcodeScanRuleList = await _dbContext.AcWelroNiaSysBarcodeScanRule
                    .Where(c => c.AcWelroNiaConnectionID == request.ConnectionID).ToListAsync();

                var sysSettings = await _dbContext.AcWelroNiaSysSettings
                    .Where(c => c.AcWelroNiaConnectionID == request.ConnectionID).FirstOrDefaultAsync();

                // The fallback entity makes the nested SysSettings report this connection's ID
                // with entity-default values for everything else.
                var mappedResponse = GetSysSetupResponse.MapFromEntity(
                    connection, sysDocNoList, sysBarcodeScanRuleList,
                    sysSettings ?? new AcWelroNiaSysSettings() { AcWelroNiaConnectionID = connection.AcWelroNiaConnectionID });

                return Envelope<GetSysSetupResponse>.Result.Ok(mappedResponse);
            }
            catch (Exception ex)
            {
                return Envelope<GetSysSetupResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }
}
