/*
 * Builds a company profile list for one ERP tenant by reading every database connection configured
 * for that tenant. Connection strings come from the main database, are decoded from Base64 and
 * opened one by one inside a single outer transaction scope. Each connection runs two raw SQL
 * reads: the database name and all rows of AcCompany. Rows from every database are collected into
 * one list, serialized to JSON and encrypted into a single string. A failure on any database
 * propagates, so no partial result is returned.
 */
using Azure.Core;
using MediatR;
using Microsoft.EntityFrameworkCore;
using System;
using System.Collections.Generic;
using JalreTro.Domain.Entities;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Managers;
using JalreTro.Domain.Entities.Identity;
using Microsoft.AspNetCore.Identity;
using JalreTro.Application.Common.Models.Identity;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Helpers;
using JalreTro.Domain.Common;
using System.Linq;
using JalreTro.AppResources;
using SmartEInvoiceRestClient;
using System.Transactions;
using Microsoft.Data.SqlClient;
using System.Data;
using Microsoft.Extensions.Configuration;
using Newtonsoft.Json;

namespace JalreTro.Application.Features.v1_0.Shared.Functions.GetCompanyProfile;

public class GetCompanyProfileQueryHandler : IRequestHandler<GetCompanyProfileQuery, Envelope<GetCompanyProfileResponse>>
{
    private readonly IApplicationDbContext _dbContext;


    public GetCompanyProfileQueryHandler(IApplicationDbContext dbContext)
    {
        _dbContext = dbContext;
    }


    public async Task<Envelope<GetCompanyProfileResponse>> Handle(GetCompanyProfileQuery request, CancellationToken cancellationToken)
    {
        // TenantID is compared in string form against request.ERPTenantID; each matching row
        // brings one encoded connection string.
        var AcGalsaroConfigurationIDList = await _dbContext.AcGalsaroConfigurations
         .Where(t => t.TenantID.ToString() == request.ERPTenantID)


         .Select(ac => new { ac.ID, ac.GalsaroConStr }).ToListAsync(cancellationToken);

        // With no configuration for the tenant, the request ends before any tenant database is
        // touched.
        if (AcGalsaroConfigurationIDList == null ||
                AcGalsaroConfigurationIDList.Count == 0)
        {
            return Envelope<GetCompanyProfileResponse>.Result.ServerError(Resource.APIError_TenantNotFound, false);
        }

        // Several SqlConnections enlisting in one ambient transaction escalate it to a distributed
        // one; on Windows this process-wide switch must be on for that, or the escalation throws.
        if (OperatingSystem.IsWindows())
        System.Transactions.TransactionManager.ImplicitDistributedTransactions = true;
        List<CompanyProfile> companyProfiles = new List<CompanyProfile>();
        GetCompanyProfileResponse companyProfileResponse = new GetCompanyProfileResponse();
        // Outer scope: ReadCommitted with a two-minute limit.
        // TransactionScopeAsyncFlowOption.Enabled carries the ambient transaction across the
        // awaits below; without it, connections opened after an await would not see it.
        using (var scope = new System.Transactions.TransactionScope(TransactionScopeOption.Required,
           new System.Transactions.TransactionOptions
           {
               IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
               Timeout = System.TimeSpan.FromMinutes(2),
           },
           TransactionScopeAsyncFlowOption.Enabled))
        {
            foreach (var item in AcGalsaroConfigurationIDList)
            {
                //decode the connection string of that tenant
                var decodedConStr = EncryptionService.DecodeFromBase64(item.GalsaroConStr);

                //try to connect the tenant database
                using (var connection = new SqlConnection(decodedConStr))
                {
                    // Opening inside the active scope enlists this connection in the ambient
                    // transaction.
                    await connection.OpenAsync(cancellationToken);

                    // Required joins the outer transaction rather than starting a new one. Its
                    // options match the outer ones, because a joined scope with a different
                    // isolation level throws.
                    using (var scopeTenant = new System.Transactions.TransactionScope(TransactionScopeOption.Required,
               new System.Transactions.TransactionOptions
               {
                   IsolationLevel = System.Transactions.IsolationLevel.ReadCommitted,
                   Timeout = System.TimeSpan.FromMinutes(2),
               },
               TransactionScopeAsyncFlowOption.Enabled))
                    {

                        // Stays empty if DB_NAME() returns no row, leaving CompanyDesc ending in '
                        // - '.
                        var currentDatabase = string.Empty;

                        //Get the current database name
                        using (var databaseCommand = new SqlCommand("SELECT DB_NAME() AS CurrentDatabase;", connection))
                        using (var dbReader = await databaseCommand.ExecuteReaderAsync(cancellationToken))
                            if (await dbReader.ReadAsync(cancellationToken))
                                currentDatabase = dbReader["CurrentDatabase"]?.ToString() ?? string.Empty;

                        //Get the company profile
                        var companyDetailQuery = @"SELECT a.AcCompanyID, a.AcCompanyName, a.RegistrationNo, a.TaxGstRegistrationNo, 
                                a.Address1, a.Address2, a.Address3, a.Address4, a.Phone, a.Fax, a.Email, 
                                a.Website, a.Logo, a.ReportHeader, a.TaxSVTRegistrationNo, a.TaxSLTRegistrationNo
                                FROM AcCompany a";

                        using (var companyDetailCommand = new SqlCommand(companyDetailQuery, connection))
                        {
                            // Allows 300 seconds for this read.
                            companyDetailCommand.CommandTimeout = 300;

                            using (var reader = await companyDetailCommand.ExecuteReaderAsync(cancellationToken))
                            {


                                // Each AcCompany row becomes one profile, so a database with
                                // several companies adds several entries.
                                while (await reader.ReadAsync(cancellationToken))
                                {



                                    // A NULL column reads as DBNull, whose ToString is empty, so
                                    // text fields become empty strings. Logo becomes null because
                                    // DBNull is not a byte array.
                                    var postRecord = new CompanyProfile
                                    {

                                        AcCompanyID = reader["AcCompanyID"]?.ToString() ?? string.Empty,
                                        AcCompanyName = reader["AcCompanyName"]?.ToString() ?? string.Empty,
                                        RegistrationNo = reader["RegistrationNo"]?.ToString() ?? string.Empty,
                                        TaxGstRegistrationNo = reader["TaxGstRegistrationNo"]?.ToString() ?? string.Empty,
                                        Address1 = reader["Address1"]?.ToString() ?? string.Empty,
                                        Address2 = reader["Address2"]?.ToString() ?? string.Empty,
                                        Address3 = reader["Address3"]?.ToString() ?? string.Empty,
                                        Address4 = reader["Address4"]?.ToString() ?? string.Empty,
                                        Phone = reader["Phone"]?.ToString() ?? string.Empty,
                                        Fax = reader["Fax"]?.ToString() ?? string.Empty,
                                        Email = reader["Email"]?.ToString() ?? string.Empty,
                                        Website = reader["Website"]?.ToString() ?? string.Empty,
                                        Logo = reader["Logo"] as byte[],
                                        ReportHeader = reader["ReportHeader"]?.ToString() ?? string.Empty,
                                        TaxSVTRegistrationNo = reader["TaxSVTRegistrationNo"]?.ToString() ?? string.Empty,
                                        TaxSLTRegistrationNo = reader["TaxSLTRegistrationNo"]?.ToString() ?? string.Empty,
                                        CompanyDesc = $"{reader["AcCompanyName"]?.ToString() ?? string.Empty} - {currentDatabase}",
                                        AcGalsaroConfigurationID = item.ID.ToString()

                                    };

                                    // Example: company 'Alpha' in database 'SalesDb' is added with
                                    // CompanyDesc 'Alpha - SalesDb' and the ID of the
                                    // configuration row it came from.
                                    companyProfiles.Add(postRecord);
                                }
                            }

                        }

                        // Completing the inner scope only votes for commit; the work is committed
                        // or rolled back together with the outer scope.
                        scopeTenant.Complete();

                    }
                }
            } //end foreach
            // With no rows in any database, companyData stays null and the response is still Ok.
            if (companyProfiles.Any())
            {
                // The whole list is serialized once and encrypted with the method named by
                // DataSecurityMethod.TripleDES_EldeNix, so a caller must decrypt and deserialize
                // it to read any profile.
                companyProfileResponse.companyData = EncryptionService.EncryptData(JsonConvert.SerializeObject(companyProfiles), DataSecurityMethod.TripleDES_EldeNix);
            }

            // Reached only after every tenant database was read; an exception before this disposes
            // the scope uncompleted and rolls the transaction back.
            scope.Complete();
        }

        return Envelope<GetCompanyProfileResponse>.Result.Ok(companyProfileResponse);
    }
}
