/*
 * Lists the report formats defined for one object in a tenant's own database. The tenant
 * configuration row is looked up first in the application database. If it is missing, the handler
 * returns BadRequest and never connects to the tenant. If it exists, the stored connection string
 * is decoded and a single Dapper query returns the formats, wrapped in an Ok envelope.
 */
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Domain.Entities;
using Dapper;
using Microsoft.Data.SqlClient;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Report.Queries.GetReportFormats;

public class GetReportFormatsQueryHandler : IRequestHandler<GetReportFormatsQuery, Envelope<GetReportFormatsResponse>>
{
    private readonly IApplicationDbContext _dbContext;
    public GetReportFormatsQueryHandler(IApplicationDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<Envelope<GetReportFormatsResponse>> Handle(GetReportFormatsQuery request, CancellationToken cancellationToken)
    {
        // Instantiate GetReportFormatsResponse
        var response = new GetReportFormatsResponse
        {
            reportFormats = new List<ReportFormatItem>()
        };

        // Query AcGalsaroConfigurations
        var galsaroConfig = await _dbContext.AcGalsaroConfigurations
            .Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper()
                && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper())
            .FirstOrDefaultAsync(cancellationToken);

        // Both IDs are compared as upper-cased strings, so a GUID sent in either letter case
        // selects the same row.
        if (galsaroConfig == null) // No matching configuration
        {
            return Envelope<GetReportFormatsResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
        }

        // The aliases match ReportFormatItem property names so Dapper maps columns by name. There
        // is no ORDER BY, so DisplaySeq is returned but the rows are not sorted by it.
        var reportFormatSQL = "SELECT AcReportFormatID AS ReportID, ReportTitle AS ReportTitle, " +
                            "ReportDisplaySeq AS DisplaySeq, IsSystem FROM AcReportFormatCompressed " +
                            " WHERE AcObjectID = @AcObjectID;";

        // Dapper opens the closed connection for the call, and the using block disposes it
        // afterwards.
        using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
        {
            var queryResult = await conn.QueryAsync<ReportFormatItem>(reportFormatSQL,
                           new
                           {
                               AcObjectID = request.ObjectID
                           });

            if (queryResult != null) // Record found
            {
                response.reportFormats = queryResult.ToList();
            }
        }

        // Ok is returned even when the object has no formats, with reportFormats left as an empty
        // list.
        return Envelope<GetReportFormatsResponse>.Result.Ok(response);
    }
}
