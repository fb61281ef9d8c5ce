/*
 * Reads the e-invoice document flow statuses from a tenant's own database. The handler first looks
 * up, through the injected application context, the configuration row whose tenant and
 * configuration IDs match the request. If none matches, it returns a bad-request envelope without
 * opening any tenant connection. Otherwise it decodes the row's stored Base64 connection string,
 * Dapper runs a fixed query on a new SqlConnection, and the rows come back in an Ok envelope.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetEInvoiceStatuses
{
    public class GetEInvoiceStatusesQueryHandler : IRequestHandler<GetEInvoiceStatusesQuery, Envelope<GetEInvoiceStatusesResponse>>
    {
        /// <summary>
        /// The application context only supplies configuration rows; the statuses themselves come
        /// from the tenant database named in those rows.
        /// </summary>
        private readonly IApplicationDbContext _dbContext;

        public GetEInvoiceStatusesQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// Returns every e-invoice document flow status of the tenant, ordered by DisplaySeqFlow.
        /// </summary>
        public async Task<Envelope<GetEInvoiceStatusesResponse>> Handle(GetEInvoiceStatusesQuery request, CancellationToken cancellationToken)
        {
            GetEInvoiceStatusesResponse response = new GetEInvoiceStatusesResponse();
            response.eInvoiceStatusList = new List<ItemInfo>();
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

            if (galsaroConfig == null)
            {
                return Envelope<GetEInvoiceStatusesResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
            }
            // DisplaySeqFlow is both the sort key and the DisplaySeq value returned, so callers
            // can re-sort without another query.
            string eInvoiceStatusSQL = "SELECT AcEInvoiceDocumentFlowID AS ID, AcEInvoiceDocumentFlowDesc AS Description, DisplaySeqFlow AS DisplaySeq FROM Acvw_AcEInvoiceDocumentFlow ORDER BY DisplaySeqFlow;";
            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                // Dapper maps each row onto ItemInfo by the column aliases ID, Description and
                // DisplaySeq, so renaming an alias changes which properties get filled; the
                // cancellation token is not passed to this call.
                var queryResult = await conn.QueryAsync<ItemInfo>(eInvoiceStatusSQL);
                if (queryResult != null)
                {
                    response.eInvoiceStatusList = queryResult.ToList();
                }
            }
            return Envelope<GetEInvoiceStatusesResponse>.Result.Ok(response);
        }
    }
}
