/*
 * Reads the e-invoice document flow statuses from a tenant's own database to answer a grid-columns
 * request. The handler resolves the tenant through the configuration row matching the request's
 * tenant and configuration IDs, and returns a bad-request envelope if none matches. Otherwise it
 * decodes that row's stored connection string, runs a fixed Dapper query on a new connection, and
 * wraps the rows in an Ok envelope.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.General.Queries.GetGridColumns
{
    public class GetGridColumnsQueryHandler : IRequestHandler<GetGridColumnsQuery, Envelope<GetGridColumnsResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetGridColumnsQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// Returns the e-invoice document flow list used to build grid columns.
        /// </summary>
        public async Task<Envelope<GetGridColumnsResponse>> Handle(GetGridColumnsQuery request, CancellationToken cancellationToken)
        {
            GetGridColumnsResponse response = new GetGridColumnsResponse();
            response.eInvoiceStatusList = new List<ItemInfo>();
            // Both sides are compared in string form, so the request IDs must equal the stored
            // values' ToString output apart from letter case.
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

            if (galsaroConfig == null)
            {
                return Envelope<GetGridColumnsResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
            }
            // Same query as GetEInvoiceStatuses. Ordering by DisplaySeqFlow returns statuses in
            // display order, and DisplaySeq carries that order to the caller.
            string eInvoiceStatusSQL = "SELECT AcEInvoiceDocumentFlowID AS ID, AcEInvoiceDocumentFlowDesc AS Description, DisplaySeqFlow AS DisplaySeq FROM Acvw_AcEInvoiceDocumentFlow ORDER BY DisplaySeqFlow;";
            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                var queryResult = await conn.QueryAsync<ItemInfo>(eInvoiceStatusSQL);
                if (queryResult != null)
                {
                    response.eInvoiceStatusList = queryResult.ToList();
                }
            }
            // An empty view still yields Ok with an empty list; only a missing configuration row
            // produces BadRequest.
            return Envelope<GetGridColumnsResponse>.Result.Ok(response);
        }
    }
}
