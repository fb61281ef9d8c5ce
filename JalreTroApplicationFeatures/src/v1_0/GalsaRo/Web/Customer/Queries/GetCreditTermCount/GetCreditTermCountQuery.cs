/*
 * Returns a count for a customer from a stored procedure named for customers who exceed their
 * credit term, run on the tenant's own SQL Server database. The tenant configuration is looked up
 * first to obtain the Base64-encoded connection string. The boolean exclude flag is translated to
 * the "Y"/"N" form the procedure takes. The document type and number to exclude are passed through
 * unchanged.
 */
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using System.Text.Json.Serialization;
using Dapper;
using Microsoft.Data.SqlClient;
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetCreditTermCount
{
    public class GetCreditTermCountQuery : IRequest<Envelope<GetCreditTermCountResponse>>
    {
        [JsonPropertyName("erpTenantID")] 
        public string ERPTenantID { get; set; }
        [JsonPropertyName("galsaroConfigurationsID")] 
        public string GalsaroConfigurationsID { get; set; }
        [JsonPropertyName("customerID")] 
        public string CustomerID { get; set; }
        [JsonPropertyName("excludeDocumentNo")] 
        public string ExcludeDocumentNo { get; set; }
        [JsonPropertyName("excludeDocumentType")] 
        public string ExcludeDocumentType { get; set; }
        [JsonPropertyName("isExcludeDocumentNo")] 
        public bool IsExcludeDocumentNo { get; set; }
    }

    public class GetCreditTermCountQueryHandler : IRequestHandler<GetCreditTermCountQuery, Envelope<GetCreditTermCountResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetCreditTermCountQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetCreditTermCountResponse>> Handle(GetCreditTermCountQuery request, CancellationToken cancellationToken)
        {
            var response = new GetCreditTermCountResponse();
            // The procedure receives the exclusion switch as a "Y"/"N" string rather than a bit,
            // so the flag defaults to "N" and becomes "Y" only when the request asks for
            // exclusion.
            var isExcludeDocumentNo = "N";

            var galsaroConfig = await _dbContext.AcGalsaroConfigurations
                .Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper())
                .FirstOrDefaultAsync(cancellationToken);

            // An unknown tenant/configuration pair returns BadRequest before the tenant database
            // is contacted.
            if (galsaroConfig == null)
            {
                return Envelope<GetCreditTermCountResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
            }

            if (request.IsExcludeDocumentNo)
            {
                isExcludeDocumentNo = "Y"; 
            }

            // The parameters are passed positionally, so their order here must match the
            // procedure's parameter order.
            var sql = @"EXEC dbo.pfGetCustomerExceedCreditTermCount @CustomerID, @IsExcludeDocumentNo, @ExcludeDocumentType, @ExcludeDocumentNo ";     
            
            using (var conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                var param = new 
                { 
                    CustomerID = request.CustomerID, 
                    IsExcludeDocumentNo = isExcludeDocumentNo, 
                    ExcludeDocumentType = request.ExcludeDocumentType, 
                    ExcludeDocumentNo = request.ExcludeDocumentNo 
                };
                
                // Dapper reads the first column of the first row as a nullable int. If the
                // procedure returns no row or a NULL value, transactionCount stays at its default
                // of 0.
                var queryResult = await conn.QueryFirstOrDefaultAsync<int?>(sql, param);

                if (queryResult.HasValue)
                {
                    response.transactionCount = queryResult.Value;
                }
            }
            return Envelope<GetCreditTermCountResponse>.Result.Ok(response);
        }
    }

    public class GetCreditTermCountResponse
    {
        /// <summary>
        /// The count is stored as a decimal, although it is only ever assigned from the integer the
        /// procedure returns.
        /// </summary>
        public decimal transactionCount { get; set; }
    }
}
