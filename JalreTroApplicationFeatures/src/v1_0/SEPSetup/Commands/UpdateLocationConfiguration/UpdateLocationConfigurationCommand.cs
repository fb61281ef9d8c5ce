/*
 * Pushes a tenant's SEP e-invoice settings into the AcLocation rows of each galsaro database and
 * mirrors the chosen locations in the local AcLocationConfigurations table. Handle first loads the
 * tenant's existing local rows and queues for removal those the request no longer lists. For each
 * galsaro group it then opens that group's database in its own transaction scope, builds one
 * batched UPDATE with numbered location parameters, and records each checked location locally
 * through UpdateLocalDatabase. ExecuteCommandAsync runs the batch and turns a zero row count into
 * an error, which Handle answers by rolling back, logging and returning BadRequest.
 */
using MediatR;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using System.Transactions;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Domain.Entities;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Infrastructure.SEP;
using JalreTro.Application.Common.Services;

namespace JalreTro.Application.Features.v1_0.SEPSetup.Commands.UpdateLocationConfiguration;

/// <summary>
/// Carries the tenant, the SEP tenant ID and QR private key to apply, and the galsaro groups of
/// company locations; per location, IsChecked chooses enable or clear and IsDisabled skips it.
/// </summary>
public class UpdateLocationConfigurationCommand : IRequest<Envelope<UpdateLocationConfigurationResponse>>
{
    public Guid tenantID { get; set; }
    public string SEPQRPrivateKey { get; set; }
    public string SEPTenantID { get; set; }
    /// <summary>
    /// Each group's galsaroConfigID must parse as a GUID, because Handle looks up the matching
    /// AcGalsaroConfigurations row of this tenant with Guid.Parse.
    /// </summary>
    public List<CompaniesLocation> CompaniesLocationList { get; set; }
}

public class UpdateLocationConfigurationCommandHandler : IRequestHandler<UpdateLocationConfigurationCommand, Envelope<UpdateLocationConfigurationResponse>>
{
    private readonly IApplicationDbContext _dbContext;
    private readonly ISepOptionsService _sepOptionsService;
    private readonly ExceptionLogService _exceptionLogService;
    public UpdateLocationConfigurationCommandHandler(IApplicationDbContext dbContext, ISepOptionsService sepOptionsService, ExceptionLogService exceptionLogService)
    {
        _dbContext = dbContext;
		_sepOptionsService = sepOptionsService;
		_exceptionLogService = exceptionLogService;
	}

    /// <summary>
    /// Returns Ok once every group is processed. The first group whose batch fails ends the call
    /// with BadRequest, and groups handled before it keep their changes because each ran in its own
    /// completed scope.
    /// </summary>
    public async Task<Envelope<UpdateLocationConfigurationResponse>> Handle(UpdateLocationConfigurationCommand request, CancellationToken cancellationToken)
    {
        // On Windows this allows an ambient transaction to be promoted to a distributed one, which
        // happens when the galsaro connection and the local context both work inside the same
        // scope.
        if (OperatingSystem.IsWindows())
        TransactionManager.ImplicitDistributedTransactions = true;

        string updateQuery = string.Empty;

        // The AcSystemTellaNex row decides whether the live or the sandbox submit URL is written
        // into enabled locations.
        var sys = await _dbContext.AcSystemTellaNex.FirstOrDefaultAsync();
        var isSandbox = sys.IsSandbox;

        string sepSubmitPlatformUrl = string.Empty;
        if (!isSandbox)
        {
            sepSubmitPlatformUrl = _sepOptionsService.GetSepOptions().SEPSubmitPlatformUrl;

        }
        else
        {
			sepSubmitPlatformUrl = _sepOptionsService.GetSepOptions().SEPSubmitPlatformUrlSandbox;
		}

        // Loaded once and shared by both helpers. RefreshAcLocationConfiguration queues stale
        // entries from it for removal, and UpdateLocalDatabase searches it to choose between
        // insert and update. Tenant IDs are compared upper-cased, so case differences do not
        // matter.
        var oldLocationList = await _dbContext.AcLocationConfigurations.Where(x => x.TenantID.ToUpper() == request.tenantID.ToString().ToUpper()).ToListAsync(cancellationToken);

        // Refresh data in AcLocationConfigurations Table
        await RefreshAcLocationConfiguration(oldLocationList, request, cancellationToken);

        // Each galsaro group is handled against its own database. updateQuery, the parameter list
        // and locationIndex restart per group, so parameter names only need to be unique within
        // one batch.
        foreach (CompaniesLocation galsaro in request.CompaniesLocationList)
        {
            updateQuery = string.Empty;
            List<SqlParameter> locationParameters = new List<SqlParameter>();
            // Numbers the per-row parameters. With two enabled locations the batch holds two
            // UPDATE statements: the first uses @AcLocationID0/@AcCompanyID0 and the second uses
            // @AcLocationID1/@AcCompanyID1.
            int locationIndex = 0;
            // Guid.Parse throws when galsaroConfigID is not a valid GUID.
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations
                                                .Where(x => x.TenantID == request.tenantID && x.ID == Guid.Parse(galsaro.galsaroConfigID))
                                                .FirstOrDefaultAsync(cancellationToken);
            // TransactionScopeOption value 1 is RequiresNew, so each group gets a fresh
            // read-committed transaction with a one-minute timeout, independent of any ambient
            // one.
            int tranScopeOption = 1;
            TransactionOptions tranScopeConfig = new TransactionOptions();
            tranScopeConfig.IsolationLevel = IsolationLevel.ReadCommitted;
            tranScopeConfig.Timeout = TimeSpan.FromMinutes(1);
            using (TransactionScope tranScope = new TransactionScope((TransactionScopeOption)tranScopeOption, tranScopeConfig, TransactionScopeAsyncFlowOption.Enabled))
            {
                // The group's connection string is stored Base64-encoded and is decoded before
                // use.
                using (SqlConnection con = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                {
                    con.Open();

                    foreach(CompanyLocation company in galsaro.CompanyLocation)
                    {
                        foreach(var location in company.Locations)
                        {
                            // GetAllLocation sets IsDisabled for locations already bound to
                            // another galsaro configuration. Such locations get no statement and
                            // keep their current values.
                            if (location.IsDisabled == false)
                            {
                                // A checked location gets 'Y' and the shared portal URL, SEP
                                // tenant, configuration ID and QR key parameters. An unchecked one
                                // gets 'N' and empty strings in those four columns. Every
                                // statement also sets the editor and the local edit time and
                                // increments Stamp.
                                var sqlAcLocation = @$"
                                    UPDATE AcLocation SET
                                        EInvoiceIsEnableSelfServicePortal = '{(location.IsChecked ? "Y" : "N")}',
                                        EInvoiceSelfServicePortalUrl = {(location.IsChecked ? "@SelfServicePortalUrl" : "''")},
                                        EInvoiceSEPTenantID = {(location.IsChecked ? "@SEPTenantID" : "''")},
                                        EInvoiceSEPGalsaRoConfigurationID = {(location.IsChecked ? "@SEPGalsaRoConfigurationID" : "''")},
                                        EInvoiceSEPQRPrivateKey = {(location.IsChecked ? "@SEPQRPrivateKey" : "''")},

                                        EditBy = 'TellaNex',
                                        EditDate = '{DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss")}',
                                        Stamp = Stamp + 1
                                    WHERE AcLocationID = @AcLocationID{locationIndex} AND AcCompanyID = @AcCompanyID{locationIndex}";
                                // The cast to object lets ?? substitute an empty string when the
                                // ID is null.
                                locationParameters.Add(new SqlParameter($"@AcLocationID{locationIndex}", (object)location.AcLocationID ?? string.Empty));
                                locationParameters.Add(new SqlParameter($"@AcCompanyID{locationIndex}", (object)company.AcCompanyID ?? string.Empty));
                                locationIndex++;
                                // The statements are concatenated so the whole group runs as one
                                // command.
                                updateQuery = updateQuery + sqlAcLocation + "\n\n";

                                // Refresh data in Local AcLocationConfigurations Table
                                if (location.IsChecked == true)
                                {
                                    // Only checked locations are written locally. Each call saves
                                    // the context, so the first call also persists the removals
                                    // queued by RefreshAcLocationConfiguration.
                                    await UpdateLocalDatabase(oldLocationList, galsaro, company, location, request, cancellationToken);
                                }
							}
                        }
                    }

                    // Skips the database round trip when every location in the group was disabled.
                    if (!string.IsNullOrEmpty(updateQuery))
                    {
                        using (SqlTransaction transaction = con.BeginTransaction())
                        {
                            try
                            {
                                using (SqlCommand cmd = new SqlCommand(updateQuery, con, transaction))
                                {
                                    // The four shared values are added once and referenced by
                                    // every checked statement in the batch; nulls become empty
                                    // strings.
                                    cmd.Parameters.AddWithValue("@SelfServicePortalUrl", sepSubmitPlatformUrl ?? string.Empty);
                                    cmd.Parameters.AddWithValue("@SEPTenantID", request.SEPTenantID ?? string.Empty);
                                    cmd.Parameters.AddWithValue("@SEPGalsaRoConfigurationID", galsaro.galsaroConfigID ?? string.Empty);
                                    cmd.Parameters.AddWithValue("@SEPQRPrivateKey", request.SEPQRPrivateKey ?? string.Empty);
                                    cmd.Parameters.AddRange(locationParameters.ToArray());
                                    // Throws when the batch updated no rows, which sends control
                                    // to the catch below.
                                    await ExecuteCommandAsync(cmd, cancellationToken);
                                }
                                transaction.Commit();
                            }
                            catch (Exception ex)
                            {
                                // On failure the group's updates are rolled back and the error is
                                // logged together with the request. The handler then returns
                                // BadRequest without touching the remaining groups.
                                transaction.Rollback();
                                tranScope.Complete();
								await _exceptionLogService.LogExceptionError("UpdateLocationConfiguration", "Handle", JsonConvert.SerializeObject(ex), JsonConvert.SerializeObject(new { request.tenantID, request.SEPTenantID, request.CompaniesLocationList }));
								return Envelope<UpdateLocationConfigurationResponse>.Result.BadRequest(Resource.ValidationError_FailedToUpdateDataToAcLocation, false);
                            }
                        }
                    }
                    con.Close();
                }
                // Completing the scope lets its disposal commit the group's work, including the
                // local saves made inside it.
                tranScope.Complete();
            }
        }
        // Reached only when no group failed, including when the request lists no groups.
        return Envelope<UpdateLocationConfigurationResponse>.Result.Ok();
    }

    /// <summary>
    /// Queues for deletion every local row whose company, location and galsaro configuration triple
    /// is missing from the request, whether or not that location is checked. Nothing is saved here.
    /// For example, an old row (C1, L1, G2) is removed when L1 of C1 now appears only under G1.
    /// </summary>
    private async Task RefreshAcLocationConfiguration(List<AcLocationConfigurations> oldLocationList, UpdateLocationConfigurationCommand request, CancellationToken cancellationToken)
    {
		var matchingLocations = request.CompaniesLocationList
            .SelectMany(galsaro => galsaro.CompanyLocation
                .SelectMany(company => company.Locations
                    .Select(location => new { AcCompanyID = company.AcCompanyID, AcLocationID = location.AcLocationID, galsaroConfigID = galsaro.galsaroConfigID })))
            .ToList();

        var locationsToDelete = oldLocationList
            .Where(oldLocation => !matchingLocations
                .Any(newLocation =>
                    newLocation.AcCompanyID == oldLocation.AcCompanyID &&
                    newLocation.AcLocationID == oldLocation.AcLocationID &&
                    newLocation.galsaroConfigID == oldLocation.EInvoiceSEPGalsaRoConfigurationID)).ToList();


        if (locationsToDelete.Any())
        {
            _dbContext.AcLocationConfigurations.RemoveRange(locationsToDelete);
        }
    }

	/// <summary>
	/// Inserts or updates the local row matched on company, location, tenant (case-insensitive) and
	/// galsaro configuration, then saves the context at once.
	/// </summary>
	private async Task UpdateLocalDatabase(List<AcLocationConfigurations> oldLocationList, CompaniesLocation galsaro, CompanyLocation company, JalreTro.Application.Common.Helpers.Location location, UpdateLocationConfigurationCommand request, CancellationToken cancellationToken)
	{
		if (!oldLocationList.Any(x => x.AcCompanyID == company.AcCompanyID
									  && x.AcLocationID == location.AcLocationID
									  && x.TenantID.ToUpper() == request.tenantID.ToString().ToUpper()
									  && x.EInvoiceSEPGalsaRoConfigurationID == galsaro.galsaroConfigID))
		{
			// if does not exists, add
			AcLocationConfigurations newLocation = new AcLocationConfigurations()
			{
                ID = Guid.NewGuid(),
				AcLocationID = location.AcLocationID,
				AcCompanyID = company.AcCompanyID,
				AcCompanyName = company.AcCompanyName,
				AcLocationDesc = location.AcLocationDesc,
				EInvoiceSEPTenantID = request.SEPTenantID,
				EInvoiceSEPGalsaRoConfigurationID = galsaro.galsaroConfigID,
				EInvoiceSEPQRPrivateKey = request.SEPQRPrivateKey,
				TenantID = request.tenantID.ToString()
			};
			await _dbContext.AcLocationConfigurations.AddAsync(newLocation, cancellationToken);
		}
		else
		{
			// if exists, updates
			var curLocation = oldLocationList.Where(x => x.AcCompanyID == company.AcCompanyID
												   && x.AcLocationID == location.AcLocationID
												   && x.TenantID.ToUpper() == request.tenantID.ToString().ToUpper()
												   && x.EInvoiceSEPGalsaRoConfigurationID == galsaro.galsaroConfigID).FirstOrDefault();

			// The configuration ID was part of the match, so re-setting it changes nothing; only
			// the SEP tenant ID and the QR key actually change.
			curLocation.EInvoiceSEPTenantID = request.SEPTenantID;
			curLocation.EInvoiceSEPGalsaRoConfigurationID = galsaro.galsaroConfigID;
			curLocation.EInvoiceSEPQRPrivateKey = request.SEPQRPrivateKey;
			_dbContext.AcLocationConfigurations.Update(curLocation);
		}

        await _dbContext.SaveChangesAsync(cancellationToken);
	}

    /// <summary>
    /// Runs the batch and treats a total of zero affected rows as a failure. Any error is logged
    /// with the command text and rethrown as a new exception carrying only the message, which
    /// Handle then catches.
    /// </summary>
    private async Task ExecuteCommandAsync(SqlCommand cmd, CancellationToken cancellationToken)
    {
        try
        {
            int rowsAffected = await cmd.ExecuteNonQueryAsync(cancellationToken);
            // The count is the total over all statements in the batch. For example, three UPDATEs
            // matching 1, 0 and 1 rows give 2, so no error is raised.
            if (rowsAffected == 0)
            {
                throw new Exception("No rows were updated.");
            }
        }
        catch (Exception ex)
        {
            await _exceptionLogService.LogExceptionError("UpdateLocationConfiguration", "ExecuteCommandAsync", cmd.CommandText + ";" + cmd.Parameters?.ToString() + ";" + JsonConvert.SerializeObject(ex), null);
            throw new Exception("SQL execution error: " + ex.Message);
        }
    }
}
