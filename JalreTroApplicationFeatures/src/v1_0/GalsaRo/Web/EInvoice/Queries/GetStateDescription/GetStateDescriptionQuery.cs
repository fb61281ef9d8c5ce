/*
 * Looks up the description of an e-invoice address state by its ID. The handler nested in the
 * query first finds the tenant's configuration row through the EF Core context, matching tenant
 * and configuration IDs as uppercased strings. It then opens a SQL Server connection with that
 * row's Base64-decoded connection string and runs a parameterized Dapper query. Any exception,
 * including one from a missing configuration row, becomes a BadRequest envelope carrying the
 * exception message.
 */
using MediatR;
using System.Text.Json.Serialization;
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.EInvoice.Queries.GetStateDescription;
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.EInvoice.Queries.GetStateDescription;

public class GetStateDescriptionQuery : IRequest<Envelope<GetStateDescriptionResponse>> {
      [JsonPropertyName("erpTenantID")]
      public string ERPTenantID { get; set; }

      [JsonPropertyName("galsaroConfigurationsID")]
      public string GalsaroConfigurationsID { get; set; }

      [JsonPropertyName("stateID")]
      public string StateID { get; set; }

      public class GetStateDescriptionQueryHandler : IRequestHandler<GetStateDescriptionQuery, Envelope<GetStateDescriptionResponse>>
      {
          private readonly IApplicationDbContext _dbContext;

          // Constructor to enable Dependency Injection for ApplicationDbContext
          public GetStateDescriptionQueryHandler(IApplicationDbContext dbContext)
          {
              _dbContext = dbContext;
          }

          // -----------
          // handler
          // -----------
          public async Task<Envelope<GetStateDescriptionResponse>> Handle(GetStateDescriptionQuery request, CancellationToken cancellationToken)
          {
              try
              {
                  GetStateDescriptionResponse response = new GetStateDescriptionResponse();

                  // Uppercasing both sides lets GUID text in any letter case match;
                  // FirstOrDefaultAsync yields null when nothing matches, so reading GalsaroConStr
                  // below throws and control ends in the catch.
                  var galsaroConfig = (await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == (request.ERPTenantID.ToUpper()) && dc.ID.ToString().ToUpper() == (request.GalsaroConfigurationsID.ToUpper())).FirstOrDefaultAsync(cancellationToken));

                  using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                  {
                      string searchSQL = "SELECT AcEInvoiceAddressStateDesc FROM AcEInvoiceAddressState WHERE AcEInvoiceAddressStateID = @AcEInvoiceAddressStateID";

                      var queryResult = await conn.QueryFirstOrDefaultAsync<string>(searchSQL,
                      new
                      {
                          AcEInvoiceAddressStateID = request.StateID
                      });

                      // When no row has the given state ID, Dapper returns null, stateDesc stays
                      // null and the caller still gets Ok.
                      if (queryResult != null)
                      {
                          response.stateDesc = queryResult;
                      }
                  }

                  return Envelope<GetStateDescriptionResponse>.Result.Ok(response);
              }

              catch (Exception ex)
              {
                  return Envelope<GetStateDescriptionResponse>.Result.BadRequest(ex.Message, false);
              }
          }
      }
}
