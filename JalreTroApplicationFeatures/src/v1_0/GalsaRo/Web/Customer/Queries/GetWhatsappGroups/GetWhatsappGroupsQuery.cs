/*
 * Holds both the request and the handler for the WhatsApp group lookup list. The request carries
 * the two IDs that pick the tenant's Galsaro configuration. The handler finds that row through EF
 * Core, decodes its connection string, and reads ID and description pairs from the
 * Acvw_popAcCusStatementWhatsAppGroupM view with Dapper. An unmatched ID pair returns BadRequest
 * before any external connection opens.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetWhatsappGroups
{
    public class GetWhatsappGroupsQuery : IRequest<Envelope<GetWhatsappGroupsResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }
    }
    /// <summary>
    /// Handler for the request above; MediatR pairs the two through the IRequestHandler type
    /// arguments.
    /// </summary>
    public class GetWhatsappGroupsQueryHandler : IRequestHandler<GetWhatsappGroupsQuery, Envelope<GetWhatsappGroupsResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetWhatsappGroupsQueryHandler(
           IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetWhatsappGroupsResponse>> Handle(GetWhatsappGroupsQuery request, CancellationToken cancellationToken)
        {

            GetWhatsappGroupsResponse response = new GetWhatsappGroupsResponse();
            response.whatsappGroupList = new List<ItemInfo>();


            // Both ID comparisons upper-case the string forms, so the casing in the request does
            // not matter.
            AcGalsaroConfigurations galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper()
            && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

            if (galsaroConfig == null) return Envelope<GetWhatsappGroupsResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);

            string galsaroConStr = EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr);

            // The ID and Description aliases let Dapper map each row onto ItemInfo by name.
            string whatsappGroupSQL = "SELECT AcCusStatementWhatsAppGroupMID AS ID, AcCusStatementWhatsAppGroupMDesc AS Description FROM Acvw_popAcCusStatementWhatsAppGroupM;";

            using (SqlConnection conn = new SqlConnection(galsaroConStr))
            {
                // The query takes no parameters, so the whole view is returned.
                var queryResult = await conn.QueryAsync<ItemInfo>(whatsappGroupSQL);
                // If there are no rows, the list stays empty rather than null.
                if (queryResult != null) response.whatsappGroupList = queryResult.ToList();
            }

            return Envelope<GetWhatsappGroupsResponse>.Result.Ok(response);
        }
    }
}
