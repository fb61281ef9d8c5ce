/*
 * Returns one sorted, filtered page of a tenant's customer credit notes, read with Dapper from the
 * Acvw_AcCusCreditNoteM view in an external database. The handler first loads the tenant's
 * configuration row through the EF context. It then turns the request's filter conditions, date
 * range and amount range into a parameterised WHERE clause and appends ORDER BY with OFFSET/FETCH
 * paging. The configuration's stored connection string is decoded and used for a single query,
 * whose rows also carry the overall count and amount total used for the response totals.
 */
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Helpers.GalsaRo.Web;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Invoice.Queries.GetInvoices;
using System.Text.Json.Serialization;
using System.Text.RegularExpressions;
using MediatR;
using Dapper;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Microsoft.IdentityModel.Tokens;


namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.CreditNote.Queries.GetCreditNotes;

public class GetCreditNotesQuery : IRequest<Envelope<GetCreditNotesResponse>>
{
    [JsonPropertyName("erpTenantID")]
    public string ERPTenantID { get; set; }


    [JsonPropertyName("galsaroConfigurationsID")]
    public string GalsaroConfigurationsID { get; set; }
    [JsonPropertyName("documentListingFilter")]
    public DocumentItemFilter DocFilter { get; set; }
}

public class GetCreditNotesQueryHandler : IRequestHandler<GetCreditNotesQuery, Envelope<GetCreditNotesResponse>>
{
    private readonly IApplicationDbContext _dbContext;

    #region Constructor

    public GetCreditNotesQueryHandler(IApplicationDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    #endregion

    public async Task<Envelope<GetCreditNotesResponse>> Handle(GetCreditNotesQuery request,
        CancellationToken cancellationToken)
    {
        var whereSQL = "";
        GetCreditNotesResponse response = new GetCreditNotesResponse();
        response.totalCounts = new Common.Helpers.TotalCounts();
        response.creditNotesInfo = new();
        // IDs are compared as upper-cased strings, so a GUID sent in any letter case matches; an
        // unknown pair ends in a bad request before any SQL runs.
        var galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc =>
          dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper()
          && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

        if (galsaroConfig == null)
        {
            return Envelope<GetCreditNotesResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
        }

        // Without a sort column the list defaults to newest first; a supplied column keeps
        // whatever direction came with it.
        if (request.DocFilter.PageSort.SortByColumn.IsNullOrEmpty())
        {
            request.DocFilter.PageSort.SortByColumn = "CreateDate";
            request.DocFilter.PageSort.SortDirection = "DESC";
        }

        if (request.DocFilter.PageSort.FilterConditions.Count > 0)
        {

            // A column alias cannot be used in WHERE, so the client's DocumentNumber filter
            // becomes a Contains test on the AcCusCreditNoteMID column; only the first such
            // condition is swapped.
            if (request.DocFilter.PageSort.FilterConditions.Where(f => f.Property == "DocumentNumber").Any())
            {
                var documentNumber = request.DocFilter.PageSort.FilterConditions.Where(f => f.Property == "DocumentNumber").
                    Select(f => f.Value).FirstOrDefault();
                request.DocFilter.PageSort.FilterConditions
                    .Remove(request.DocFilter.PageSort.FilterConditions.Where(f => f.Property == "DocumentNumber").
                    FirstOrDefault());

                request.DocFilter.PageSort.FilterConditions.Add(new FilterCondition()
                {
                    Property = "AcCusCreditNoteMID",
                    Operator = "Contains",
                    Value = documentNumber
                });

            }
            whereSQL = SQLHelper.BuildSqlWhereClause(request.DocFilter.PageSort.FilterConditions);
        }
        // The first condition opens with WHERE and later ones join with AND; e.g. only
        // DocumentDateFrom and TotalPriceMax give ' WHERE DocumentDate >= @DocumentDateFrom  AND
        // DocumentFinalAmount <= @TotalPriceMax '.
        if (request.DocFilter.DocumentDateFrom != null)
        {
            whereSQL += (whereSQL.IsNullOrEmpty() ? " WHERE" : " AND") + " DocumentDate >= @DocumentDateFrom ";
        }
        if (request.DocFilter.DocumentDateTo != null)
        {
            whereSQL += (whereSQL.IsNullOrEmpty() ? " WHERE" : " AND") + " DocumentDate <= @DocumentDateTo ";
        }
        if (request.DocFilter.TotalPriceMin != null)
        {
            whereSQL += (whereSQL.IsNullOrEmpty() ? " WHERE" : " AND") + " DocumentFinalAmount >= @TotalPriceMin ";
        }
        if (request.DocFilter.TotalPriceMax != null)
        {
            whereSQL += (whereSQL.IsNullOrEmpty() ? " WHERE" : " AND") + " DocumentFinalAmount <= @TotalPriceMax ";
        }

        // The column name is spliced into SQL text, so only identifier-shaped names are accepted;
        // anything else falls back to CreateDate.
        var sortByColumn = Regex.IsMatch(request.DocFilter.PageSort.SortByColumn, "^[A-Za-z_][A-Za-z0-9_]*$")
            ? request.DocFilter.PageSort.SortByColumn : "CreateDate";
        // Only a trimmed, case-insensitive DESC sorts descending; null or any other text means
        // ASC.
        var sortDirection = string.Equals(request.DocFilter.PageSort.SortDirection?.Trim(), "DESC",
            StringComparison.OrdinalIgnoreCase) ? "DESC" : "ASC";

        // PageNo arrives 1-based and is passed as PageNo - 1, so page 3 with size 20 skips 40 rows
        // and fetches 20.
        string orderAndOffSetSQL = " ORDER BY [" + sortByColumn + "] "
            + sortDirection + " OFFSET @PageNo*@NoOfRecords ROWS" +
            " FETCH NEXT @NoOfRecords ROWS ONLY";
        // The window functions are evaluated before OFFSET/FETCH, so each returned row carries the
        // count and amount sum of all matching credit notes, not just this page; TotalDocAmount
        // holds that count.
        string creditNotesSQL = @"SELECT COUNT(*) OVER() AS TotalDocAmount,SUM(DocumentFinalAmount) OVER() AS TotalFinalDocAmount," +
            " AcCusCreditNoteMID AS 'DocumentNumber' ,* FROM Acvw_AcCusCreditNoteM " + whereSQL + orderAndOffSetSQL + ";";

   
        using (SqlConnection conn = new SqlConnection(galsaroConfig.GalsaroConStr.DecodeFromBase64()))
        {
            var queryResult = await conn.QueryAsync<CustomerCreditNoteHeader>(
                creditNotesSQL,
               new
               {
                   request.DocFilter.DocumentDateFrom,
                   request.DocFilter.DocumentDateTo,
                   request.DocFilter.TotalPriceMin,
                   request.DocFilter.TotalPriceMax,
                   PageNo = request.DocFilter.PageSort.PageNo - 1,
                   NoOfRecords = request.DocFilter.PageSort.PageSize
               });
            if (queryResult != null)
            {
                response.creditNotesInfo = queryResult.ToList();
                // Totals come from the first row; a page past the end returns no rows, leaving
                // both totals at 0.
                response.totalCounts.TotalRecords = queryResult.FirstOrDefault()?.TotalDocAmount ?? 0;
                response.totalCounts.TotalFinalDocAmount = queryResult.FirstOrDefault()?.TotalFinalDocAmount ?? 0;

            }
        }

        return Envelope<GetCreditNotesResponse>.Result.Ok(response);
    }
}


public class GetCreditNotesResponse
{
    public List<CustomerCreditNoteHeader> creditNotesInfo { get; set; }
    public TotalCounts totalCounts { get; set; }

}
