/*
 * Finds the tenant's external SQL Server connection in AcGalsaroConfigurations through EF Core,
 * then runs a Dapper query on that database to list customers with their term and currency
 * descriptions. If no configuration row matches, the handler returns BadRequest; otherwise it
 * returns Ok, and on success the customer list is never null.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetCustomerStatements
{
  
    public class GetCustomerStatementsQueryHandler : IRequestHandler<GetCustomerStatementsQuery, Envelope<GetCustomerStatementsResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetCustomerStatementsQueryHandler(
           IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<GetCustomerStatementsResponse>> Handle(GetCustomerStatementsQuery request, CancellationToken cancellationToken)
        {
            GetCustomerStatementsResponse response = new GetCustomerStatementsResponse();
            // Starting with an empty list means callers get [] rather than null if the query reads
            // nothing.
            response.customerList = new List<CustomerInfo>();


            // Both sides are compared as upper-cased strings, so "abc" and "ABC" in the request
            // match the same stored ID. FirstOrDefaultAsync yields null when nothing matches.
            AcGalsaroConfigurations galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper()
            && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

            if (galsaroConfig == null)
            {
                return Envelope<GetCustomerStatementsResponse>.Result.BadRequest("Invalid tenant or configuration ID", false);
            }

            // The LEFT JOINs keep customers whose term or currency has no matching row; for those
            // customers the description columns map to null.
            string customerSQL = "SELECT AcCustomerID AS CustomerID, AcCustomerName AS CustomerName, BillingContact1 AS PhoneNumber, BillingEmail AS Email, BillingAddress1 AS Address1, BillingAddress2 AS Address2, BillingAddress3 AS Address3, C.AcCurrencyID AS CurrencyID, CR.AcCurrencyDesc AS CurrencyDescription, C.AcTermID AS TermID, T.AcTermDesc AS TermDescription, C.PriceCode AS PriceCode FROM AcCustomer C LEFT JOIN AcTerm T ON C.AcTermID = T.AcTermID LEFT JOIN AcCurrency CR ON C.AcCurrencyID = CR.AcCurrencyID ";

            // The using block disposes the connection after the query. Dapper opens it for the
            // call because it is created closed.
            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                var queryResult = await conn.QueryAsync<CustomerInfo>(customerSQL, new { CustomerID = request.CustomerID, DateFrom = request.DateFrom, DateTo = request.DateTo, IsOpenBalance = request.IsOpenBalance });
                if (queryResult != null) response.customerList = queryResult.ToList();
            }

            return Envelope<GetCustomerStatementsResponse>.Result.Ok(response);
        }


        /// <summary>
        /// Returns true only for a non-null dictionary that holds at least one entry.
        /// </summary>
        private static bool CheckValidationErrors(Dictionary<string, string> validationErrors)
        {
            return validationErrors != null && validationErrors.Any();
        }
    }
}
