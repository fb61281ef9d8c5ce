/*
 * Builds the SEP location picker for one tenant. For each galsaro configuration, sorted by
 * description, it opens that configuration's database and checks its AcSystem version against the
 * compatible version stored locally. If the check passes, it reads every AcLocation with its
 * company name and groups the locations by company under that configuration. Each location gets a
 * status that sets its IsChecked and IsDisabled flags, which UpdateLocationConfigurationCommand
 * reads. An incompatible database ends the request early, and a connection or version-query
 * failure returns Ok with IsVersionCompatible false. A failed location read only flags its own
 * group with IsError.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using System.Transactions;
using Microsoft.Data.SqlClient;
using JalreTro.Domain.Entities;
using Newtonsoft.Json;
using JalreTro.Application.Common.Services;

namespace JalreTro.Application.Features.v1_0.SEPSetup.Queries.GetAllLocation;

public class GetAllLocationQueryHandler : IRequestHandler<GetAllLocationQuery, Envelope<GetAllLocationResponse>>
{
	private readonly IApplicationDbContext _dbContext;
	private readonly ExceptionLogService _exceptionLogService;
	public GetAllLocationQueryHandler(IApplicationDbContext dbContext, ExceptionLogService exceptionLogService)
    {
		_dbContext = dbContext;
		_exceptionLogService = exceptionLogService;
	}

	public async Task<Envelope<GetAllLocationResponse>> Handle(GetAllLocationQuery request, CancellationToken cancellationToken)
	{
		// On Windows this lets a transaction scope be promoted to a distributed transaction.
		if (OperatingSystem.IsWindows())
		TransactionManager.ImplicitDistributedTransactions = true;

		// Only the tenant's configurations are read, in description order. With none, the response
		// carries an empty list and IsVersionCompatible stays false.
		var galsaroConfigs = await _dbContext.AcGalsaroConfigurations
										.Where(x => x.TenantID == request.tenantID)
										.OrderBy(x => x.GalsaroDesc)
										.ToListAsync(cancellationToken);

        GetAllLocationResponse response = new GetAllLocationResponse();
        List<CompaniesLocation> companiesLocationLists = new List<CompaniesLocation>();
        foreach (AcGalsaroConfigurations galsaroConfig in galsaroConfigs)
        {
            CompaniesLocation companiesLocationList = new CompaniesLocation
            {
                galsaroConfigID = galsaroConfig.ID.ToString(),
                galsaroConfigDesc = galsaroConfig.GalsaroDesc,
                IsError = false,
                CompanyLocation = new List<CompanyLocation>()
            };

            // The local compatible version is read on every pass and copied into the response, so
            // the client sees it even when a database fails the check.
            var localGalsaro = await _dbContext.AcSystemTellaNex.FirstOrDefaultAsync();
            string localGalsaroCompatibleVersion = localGalsaro.GalsaroCompatibleVersion;
            response.GalsaroCompatibleVersion = localGalsaroCompatibleVersion;

            try
            {
                // Value 1 is RequiresNew, so each database read runs in its own read-committed
                // scope with a one-minute timeout.
                int tranScopeOption = 1;
                TransactionOptions tranScopeConfig = new TransactionOptions();
                tranScopeConfig.IsolationLevel = IsolationLevel.ReadCommitted;
                tranScopeConfig.Timeout = TimeSpan.FromMinutes(1);
                using (TransactionScope tranScope = new TransactionScope((TransactionScopeOption)tranScopeOption, tranScopeConfig, TransactionScopeAsyncFlowOption.Enabled))
                {
                    using (SqlConnection con = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                    {
                        await con.OpenAsync(cancellationToken);

                        // The version columns are joined as 'SystemVersion Build SystemBuildNumber
                        // Hotfix SystemHotfixNumber' and compared as text with @CompatibleVersion.
                        // A row comes back only when that text sorts at or after the parameter.
                        var sqlCheckVersion = @"SELECT SystemVersion, SystemBuildNumber, SystemHotfixNumber " +
                                              "FROM AcSystem WHERE (SystemVersion + ' Build ' + SystemBuildNumber + ' Hotfix ' + SystemHotfixNumber) >= @CompatibleVersion ";

                        SqlCommand cmdCheckVersion = new SqlCommand(sqlCheckVersion, con) { CommandTimeout = 300 };
                        cmdCheckVersion.Parameters.AddWithValue("@CompatibleVersion", localGalsaroCompatibleVersion ?? string.Empty);
                        decimal? systemVersion = default;
                        int? systemBuildNumber = default;
                        int? systemHotfixNumber = default;
                        using (SqlDataReader reader = await cmdCheckVersion.ExecuteReaderAsync(cancellationToken))
                        {
                            if (reader.HasRows)
                            {
                                // If several AcSystem rows pass, the values of the last row read
                                // are kept. Afterwards only whether they are non-null matters.
                                while (await reader.ReadAsync(cancellationToken))
                                {
                                    systemVersion = Convert.ToDecimal(reader["SystemVersion"].ToString());
                                    systemBuildNumber = Convert.ToInt32(reader["SystemBuildNumber"].ToString());
                                    systemHotfixNumber = Convert.ToInt32(reader["SystemHotfixNumber"].ToString());
                                }
                            }
                        }

                        bool scopeCompleted = false;
                        // All three values are set only when a row passed the check, so this
                        // branch means the database is compatible.
                        if (systemVersion != null && systemBuildNumber != null && systemHotfixNumber != null)
                        {
                            var commandText = string.Empty;
                            try
                            {
                                response.IsVersionCompatible = true;
                                // Reads every location of every company in that database, with no
                                // tenant or configuration filter.
                                commandText = @$"
									SELECT a.AcLocationID, a.AcCompanyID, b.AcCompanyName, a.AcLocationDesc, a.EInvoiceSEPTenantID, a.EInvoiceSEPGalsaRoConfigurationID 
									FROM AcLocation a 
									INNER JOIN AcCompany b ON b.AcCompanyID = a.AcCompanyID";

                                SqlCommand cmd = new SqlCommand(commandText, con) { CommandTimeout = 300 };
                                using (SqlDataReader reader = await cmd.ExecuteReaderAsync(cancellationToken))
                                {
                                    while (await reader.ReadAsync(cancellationToken))
                                    {

                                        var companyID = reader["AcCompanyID"].ToString();
                                        var companyName = reader["AcCompanyName"].ToString();
                                        var sepTenantID = reader["EInvoiceSEPTenantID"].ToString();
                                        var galsaroConfigID = reader["EInvoiceSEPGalsaRoConfigurationID"].ToString();

                                        // Rows are grouped by company ID, and the company entry is
                                        // created the first time its ID is seen.
                                        var companyLocation = companiesLocationList.CompanyLocation.FirstOrDefault(c => c.AcCompanyID == companyID);
                                        if (companyLocation == null)
                                        {
                                            companyLocation = new CompanyLocation
                                            {
                                                AcCompanyID = companyID,
                                                AcCompanyName = companyName,
                                                Locations = new List<Application.Common.Helpers.Location>()
                                            };
                                            companiesLocationList.CompanyLocation.Add(companyLocation);
                                        }

                                        // Status is 0 when the location holds a SEP tenant and
                                        // this configuration's ID (compared case-insensitively).
                                        // It is 1 when the location holds a different
                                        // configuration's ID, and 2 when either value is empty.
                                        // For example, a location with a SEP tenant but an empty
                                        // configuration ID gets 2.
                                        var status = 0;
                                        if (!string.IsNullOrEmpty(sepTenantID) && !string.IsNullOrEmpty(galsaroConfigID))
                                        {
                                            status = 0;

                                            if (galsaroConfigID.ToUpper() != galsaroConfig.ID.ToString().ToUpper())
                                            {
                                                status = 1;
                                            }
                                        }
                                        else
                                        {
                                            status = 2;
                                        }

                                        // Status 0 starts checked. Status 1 starts disabled, which
                                        // makes the update command skip the location. Status 2
                                        // starts unchecked and editable.
                                        var location = new JalreTro.Application.Common.Helpers.Location
                                        {
                                            AcLocationID = reader["AcLocationID"].ToString(),
                                            AcLocationDesc = reader["AcLocationDesc"].ToString(),
                                            Status = status,
                                            IsChecked = status == 0 ? true : false,
                                            IsDisabled = status == 1 ? true : false
                                        };

                                        companyLocation.Locations.Add(location);
                                    }
                                }
                                
                            }
                            catch (Exception ex)
							{
								// A failed location read completes the scope and marks only this
								// group with IsError, keeping whatever companies were read so far.
								// The loop then moves on to the next configuration.
								tranScope.Complete();
								scopeCompleted = true;
                                companiesLocationList.IsError = true;
								await _exceptionLogService.LogExceptionError("GetAllLocation", "SelectLocation", commandText + ";" + JsonConvert.SerializeObject(ex), null);
							}
                        }
                        else
                        {
                            // An incompatible database stops the whole request. The response
                            // returns with IsVersionCompatible false and no CompaniesLocationList,
                            // even for groups already read.
                            response.IsVersionCompatible = false;
                            tranScope.Complete();
                            con.Close();
                            return Envelope<GetAllLocationResponse>.Result.Ok(response);
                        }
                        // Avoids a second Complete call after the catch above, because completing
                        // a scope twice throws.
                        if (!scopeCompleted)
                        {
                            tranScope.Complete();
                        }
                        con.Close();
                    }
                }
            }
            catch (Exception ex)
            {
				// Decoding, connection and version-query errors land here. They are logged with
				// the serialized request and return Ok with no location list.
				response.IsVersionCompatible = false;
				await _exceptionLogService.LogExceptionError("GetAllLocation", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(request));
				return Envelope<GetAllLocationResponse>.Result.Ok(response);
			}

            companiesLocationLists.Add(companiesLocationList);
        }

        // Marks the first group in query order, and its first company, before the final sort by
        // description.
        if (companiesLocationLists.Count > 0)
        {
            companiesLocationLists[0].IsFirst = true;
            if (companiesLocationLists[0].CompanyLocation.Count > 0)
            {
                companiesLocationLists[0].CompanyLocation[0].IsFirst = true;
            }
        }

        // The groups are sorted by description again; the query already returned the
        // configurations ordered by GalsaroDesc.
        response.CompaniesLocationList = companiesLocationLists.OrderBy(x => x.galsaroConfigDesc).ToList();
		return Envelope<GetAllLocationResponse>.Result.Ok(response);
	}
}
