/*
 * Returns one customer's master record plus a date-bounded list of that customer's sales
 * documents, read from a per-tenant SQL Server database. The handler first finds the tenant's
 * configuration row through the application DbContext. It then opens a SqlConnection from that
 * row's stored connection string, passed through DecodeFromBase64. On that one connection it runs
 * a single-row customer query and then a five-way union of quotations, sales orders, delivery
 * orders, statements and invoices, which fill the two properties of the response. Any exception
 * along the way, including a missing configuration or customer, ends in a BadRequest carrying the
 * fixed text "Bad Request".
 */
using MediatR;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Enums;
using JalreTro.Application.Common.Helpers;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Helpers;
using Dapper;
using Microsoft.Extensions.Options;
using MediatR;
using Microsoft.Data.SqlClient;
using System.Data;

using Microsoft.Extensions.Primitives;
using FluentValidation;
using JalreTro.Application.Common.Enums;


using JalreTro.Application.Common.Helpers.GalsaRo;
using System.Data;
using System.Text.Json;
using JalreTro.Application.Common.Helpers;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Queries.GetCustomerDetail
{
    /// <summary>
    /// Request model whose JsonPropertyName attributes fix the camel-case keys the caller must
    /// send. DocDateFrom and DocDateTo stay strings and are passed unchanged as SQL parameters, so
    /// their format must be one SQL Server can compare with DocumentDate.
    /// </summary>
    public class GetCustomerDetailQuery : IRequest<Envelope<GetCustomerDetailResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }

        [JsonPropertyName("customerID")]
        public string CustomerID { get; set; }

        [JsonPropertyName("docDateFrom")]
        public string DocDateFrom { get; set; }

        [JsonPropertyName("docDateTo")]
        public string DocDateTo { get; set; }
    }

    public class GetCustomerDetailQueryHandler : IRequestHandler<GetCustomerDetailQuery, Envelope<GetCustomerDetailResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetCustomerDetailQueryHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }
        /// <summary>
        /// Runs the configuration lookup, the customer query and the document query one after
        /// another, awaiting each. Both SQL queries share one connection, which the using
        /// declaration disposes when the method exits, whether normally or through the catch.
        /// </summary>
        public async Task<Envelope<GetCustomerDetailResponse>> Handle(GetCustomerDetailQuery request, CancellationToken cancellationToken)
        {
            try
            {
                GetCustomerDetailResponse response = new();
                response.customerInfo = new CustomerInfo();

                // Both IDs are matched as upper-cased text, so GUIDs sent in any letter case still
                // match. No matching row gives null here, and the connection line below then
                // throws a NullReferenceException that the catch turns into BadRequest.
                var galsaroConfig = await _dbContext.AcGalsaroConfigurations
                    .Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper())
                    .FirstOrDefaultAsync(cancellationToken);

                // The connection is never opened explicitly; Dapper opens a closed connection for
                // each call and closes it again afterwards.
                using var conn = new SqlConnection(galsaroConfig.GalsaroConStr.DecodeFromBase64());

                // The LEFT JOINs keep the customer row even when its term or currency code has no
                // match, and the description and symbol columns are then null. The two CASE
                // columns turn a 'Y' flag into 1 and any other value, NULL included, into 0.
                var queryCustomer = @"SELECT 
                                    AcCustomerID AS CustomerID, 
                                    AcCustomerName AS CustomerName, 
                                    BillingContact1 AS PhoneNumber, 
                                    BillingEmail AS Email, 
                                    BillingAddress1 AS Address1, 
                                    BillingAddress2 AS Address2, 
                                    BillingAddress3 AS Address3,
                                    C.AcCurrencyID AS CurrencyID, 
                                    CR.AcCurrencyDesc AS CurrencyDescription,
                                    CR.CurrencySymbol AS CurrencySymbol,
                                    C.AcTermID AS TermID,
                                    C.AcSalesmanID AS AcSalesmanID, 
                                    T.AcTermDesc AS TermDescription, 
                                    C.PriceCode AS PriceCode,
                                    C.LocalCreditLimit AS CreditLimit, 
                                    C.LocalBalanceAmount AS Balance,
                                    CASE WHEN C.IsAllowExceedCreditLimit = 'Y' THEN 1 ELSE 0 END AS AllowExceedCreditLimit,
                                    CASE WHEN C.IsAllowExceedCreditTerm = 'Y' THEN 1 ELSE 0 END AS AllowExceedCreditTerm,
                                    C.AcTaxID,
                                    C.AcTaxIDSST
                                FROM AcCustomer C
                                LEFT JOIN AcTerm T ON C.AcTermID = T.AcTermID
                                LEFT JOIN AcCurrency CR ON C.AcCurrencyID = CR.AcCurrencyID
                                WHERE C.AcCustomerID = @CustomerID ";
                                

                // QueryFirstAsync throws when no row comes back, so an unknown CustomerID ends in
                // the catch's BadRequest rather than in an empty customerInfo.
                var queryResult = await conn.QueryFirstAsync<CustomerInfo>(queryCustomer,
                new
                {
                    CustomerID = request.CustomerID,
                });


                if (queryResult != null)
                {
                    response.customerInfo = queryResult;
                }

                // Five sources are stacked with UNION ALL, so each CTE must return the same five
                // columns in the same order. BETWEEN includes both end dates. The Statement part
                // takes its location from one of its detail rows: each statement yields one row,
                // and one with no detail lines yields a row with a NULL Location.
                // The final ORDER BY sorts the whole union by DocType
                // letter, giving groups D, I, O, Q, S, each with the newest first.
                var queryCusDocuments = @"
                WITH Quotation AS (
                    SELECT 
                        CQM.DocumentDate,
                        CQM.AcLocationID AS Location,
                        CQM.AcCusQuotationMID AS InvoiceNo,
                        CQM.DocumentFinalAmount AS Amount,
                        'Q' AS DocType
                    FROM AcCusQuotationM CQM
                    WHERE CQM.AcCustomerID = @CustomerID
                    AND CQM.DocumentDate BETWEEN @From AND @To 
                ),
                SalesOrder AS (
                    SELECT 
                        CSOM.DocumentDate,
                        CSOM.AcLocationID AS Location,
                        CSOM.AcCusSalesOrderMID AS InvoiceNo,
                        CSOM.DocumentFinalAmount AS Amount,
                        'O' AS DocType
                    FROM AcCusSalesOrderM CSOM
                    WHERE CSOM.AcCustomerID = @CustomerID
                    AND CSOM.DocumentDate BETWEEN @From AND @To 
                ),
                DeliveryOrder AS (
                    SELECT 
                        CDOM.DocumentDate,
                        CDOM.AcLocationID AS Location,
                        CDOM.AcCusDeliveryOrderMID AS InvoiceNo,
                        CDOM.DocumentFinalAmount AS Amount,
                        'D' AS DocType
                    FROM AcCusDeliveryOrderM CDOM
                    WHERE CDOM.AcCustomerID = @CustomerID
                    AND CDOM.DocumentDate BETWEEN @From AND @To 
                ),
                Statement AS (
                    SELECT 
                        CSM.DocumentDate,
                        CSD.AcLocationID AS Location,
                        CSM.DocumentNo AS InvoiceNo,
                        CSM.LocalAmount AS Amount,
                        'S' AS DocType
                    FROM AcCusStatementM CSM
                    OUTER APPLY (
                        SELECT TOP 1 D.AcLocationID
                        FROM AcCusStatementD D
                        WHERE CSM.DocumentNo = D.DocumentNo
                        AND CSM.AcCustomerID = D.AcCustomerID
                        ORDER BY D.AcLocationID
                    ) CSD
                    WHERE CSM.AcCustomerID = @CustomerID
                    AND CSM.DocumentDate BETWEEN @From AND @To 
                ),
                Invoice AS (
                    SELECT 
                    CIM.DocumentDate,
                    CIM.AcLocationID AS Location,
                    CIM.AcCusInvoiceMID AS InvoiceNo,
                    CIM.DocumentFinalAmount AS Amount,
                    'I' AS DocType
                FROM AcCusInvoiceM CIM
                WHERE CIM.AcCustomerID = @CustomerID
                AND CIM.DocumentDate BETWEEN @From AND @To 
                )
                SELECT DocumentDate, Location, InvoiceNo, Amount, DocType FROM Quotation
                UNION ALL
                SELECT DocumentDate, Location, InvoiceNo, Amount, DocType FROM SalesOrder
                UNION ALL
                SELECT DocumentDate, Location, InvoiceNo, Amount, DocType FROM DeliveryOrder
                UNION ALL
                SELECT DocumentDate, Location, InvoiceNo, Amount, DocType FROM Statement
                UNION ALL
                SELECT DocumentDate, Location, InvoiceNo, Amount, DocType FROM Invoice
                ORDER BY DocType, DocumentDate DESC";

                // From and To are sent as the request strings. If either is null, each BETWEEN
                // test is unknown and every CTE yields nothing, so the list comes back empty
                // rather than failing. A string SQL Server cannot convert makes the query throw,
                // which ends in BadRequest.
                var queryResult2 = await conn.QueryAsync<CustomerDocInfo>(queryCusDocuments,
                new
                {
                    CustomerID = request.CustomerID,
                    From = request.DocDateFrom,
                    To = request.DocDateTo
                });

                if (queryResult2 != null)
                {
                    // Materializes the rows so the response holds a concrete list in the union's
                    // sort order.
                    response.customerDocInfo = queryResult2.ToList();
                }

                return Envelope<GetCustomerDetailResponse>.Result.Ok(response);
            }
            catch (Exception)
            {
                // The exception is discarded, so the caller cannot tell a missing configuration,
                // an unknown customer, an unconvertible date string or a database failure apart.
                return Envelope<GetCustomerDetailResponse>.Result.BadRequest("Bad Request");
            }
        }
    }

    /// <summary>
    /// Response body: customerInfo holds the single customer row and customerDocInfo the combined
    /// document rows from the union.
    /// </summary>
    public class GetCustomerDetailResponse
    {
        public CustomerInfo? customerInfo { get; set; }
        public List<CustomerDocInfo>? customerDocInfo { get; set; }
    }
}
