/*
 * Handles a MediatR request that reads one location's e-invoice registration and address details
 * from a separate SQL Server database and returns them encrypted. The handler first checks API
 * access, then validates the configuration ID through ValidatorHelper, and either failure returns
 * early. It then loads the configuration row from the application DbContext and opens a connection
 * with that row's decoded connection string inside a transaction scope. Finally it maps the joined
 * row into a LocationInfo, and serializes and encrypts it only when key fields are present.
 */
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using System.Net;
using System.Transactions;

namespace JalreTro.Application.Features.v1_0.Einvoice.Queries.GetLocationInfo;

public class GetLocationInfoQuery : IRequest<Envelope<GetLocationInfoResponse>>
{
    public Guid AcGalsaroConfigurationID { get; set; }
    public string? LocationID { get; set; }
}

public class GetLocationInfoQueryHandler : IRequestHandler<GetLocationInfoQuery, Envelope<GetLocationInfoResponse>>
{
    private readonly IApplicationDbContext _dbContext;
    public GetLocationInfoQueryHandler(IApplicationDbContext dbContext)
    {
        _dbContext = dbContext;
    }

    public async Task<Envelope<GetLocationInfoResponse>> Handle(GetLocationInfoQuery request, CancellationToken cancellationToken)
    {
        // A new helper is built per request around the injected context, and both the access check
        // and the validation table below go through it.
        var ValidatorHelper = new ValidatorHelper(_dbContext);

        var isApiAccessAllowed = await ValidatorHelper.ValidateApiAccessAvailability(request.AcGalsaroConfigurationID, cancellationToken);
        if (!isApiAccessAllowed) return Envelope<GetLocationInfoResponse>.Result.ServerError(Resource.APIError_APIAccessBlocked);

        // Each entry maps a field name to a deferred async check and the message to report.
        // ValidatorHelper.Validate receives the whole table, and its result is read as a
        // name-to-message dictionary by CheckValidationErrors.
        var validations = new Dictionary<string, (Func<Task<bool>> ValidationFunction, string ErrorMessage)>
        {
            { nameof(request.AcGalsaroConfigurationID), (() => ValidatorHelper.ValidateGalsaroConfigurationID(request.AcGalsaroConfigurationID, cancellationToken), Resource.ValidationError_InvalidGalsaroConfigID ) }
        };
        var validationErrors = await ValidatorHelper.Validate(validations);

        if (CheckValidationErrors(validationErrors))
        {
            // Validation failures return 422 Unprocessable Entity with the collected messages,
            // whereas the blocked-access case above returns a server error.
            return Envelope<GetLocationInfoResponse>.Result.AddErrors(validationErrors, HttpStatusCode.UnprocessableEntity);
        }

        // ImplicitDistributedTransactions is a process-wide static setting. It is switched on only
        // when running on Windows, where it allows the transaction scope to be promoted to a
        // distributed transaction.
        if (OperatingSystem.IsWindows())
        TransactionManager.ImplicitDistributedTransactions = true;

        LocationInfo location = new();
        var response = new GetLocationInfoResponse();

        var galsaroConfig = _dbContext.AcGalsaroConfigurations.FirstOrDefault(x => x.ID == request.AcGalsaroConfigurationID)!;

        var transactionOptions = new TransactionOptions
        {
            IsolationLevel = IsolationLevel.ReadCommitted,
            Timeout = TimeSpan.FromMinutes(1)
        };

        // TransactionScopeAsyncFlowOption.Enabled lets the ambient transaction flow across awaits,
        // and the SqlConnection opened inside the scope enlists in it. The scope uses
        // read-committed isolation and a one-minute timeout.
        using (var transaction = new TransactionScope(TransactionScopeOption.Required, transactionOptions, TransactionScopeAsyncFlowOption.Enabled))
        {
            using (var con = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
            {
                con.Open();

                #region Get Location Information
                // Because both joins are inner joins, a location whose state or country ID has no
                // matching row returns nothing, and location keeps its defaults. The location ID
                // is bound as a parameter rather than concatenated into the text.
                string sql = @"SELECT a.AcLocationID, a.AcLocationDesc, a.EInvoiceRegName, a.EInvoiceRegNumber, a.EInvoiceRegEmail, a.EInvoiceRegContactNumber, a.EInvoiceAddressLine0
                                        , a.EInvoiceAddressLine1, a.EInvoiceAddressLine2, a.EInvoiceAddressPostalZone, a.EInvoiceAddressCityName, a.EInvoiceSEPTenantID
                                        , b.AcEInvoiceAddressStateDesc, c.AcEInvoiceAddressCountryDesc 
                                FROM AcLocation a 
                                INNER JOIN AcEInvoiceAddressState b ON b.AcEInvoiceAddressStateID = a.AcEInvoiceAddressStateID
                                INNER JOIN AcEInvoiceAddressCountry c ON c.AcEInvoiceAddressCountryID = a.AcEInvoiceAddressCountryID
                                WHERE AcLocationID = @LocationID";

                var cmd = new SqlCommand(sql, con);

                // This 300-second limit applies to the command itself; the enclosing scope's
                // one-minute timeout is set separately.
                cmd.CommandTimeout = 300;

                cmd.Parameters.AddWithValue("@LocationID", request.LocationID);

                using (var reader = cmd.ExecuteReader())
                {
                    if (reader.HasRows)
                    {
                        // Each row overwrites the same LocationInfo, so if more than one row
                        // matched, the values of the last row read remain.
                        while (reader.Read())
                        {
                            // A NULL column comes back as DBNull, whose ToString() is an empty
                            // string, so nullable columns end up as "" rather than null. The !
                            // operator only suppresses nullable warnings.
                            location.LocationID = reader["AcLocationID"].ToString()!;
                            location.LocationDesc = reader["AcLocationDesc"].ToString()!;
                            location.EInvoiceRegName = reader["EInvoiceRegName"].ToString()!;
                            location.EInvoiceRegNumber = reader["EInvoiceRegNumber"].ToString()!;
                            location.EInvoiceRegEmail = reader["EInvoiceRegEmail"].ToString()!;
                            location.EInvoiceRegContactNumber = reader["EInvoiceRegContactNumber"].ToString()!;
                            location.EInvoiceAddressLine0 = reader["EInvoiceAddressLine0"].ToString()!;
                            location.EInvoiceAddressLine1 = reader["EInvoiceAddressLine1"].ToString()!;
                            location.EInvoiceAddressLine2 = reader["EInvoiceAddressLine2"].ToString()!;
                            location.EInvoiceAddressPostalZone = reader["EInvoiceAddressPostalZone"].ToString()!;
                            location.EInvoiceAddressCityName = reader["EInvoiceAddressCityName"].ToString()!;
                            location.EInvoiceAddressStateDesc = reader["AcEInvoiceAddressStateDesc"].ToString()!;
                            location.EInvoiceAddressCountryDesc = reader["AcEInvoiceAddressCountryDesc"].ToString()!;
                            location.EInvoiceSEPTenantID = reader["EInvoiceSEPTenantID"].ToString()!;
                        }
                    }

                    reader.Close();
                }
                #endregion

                con.Close();
            }


            // locationData is set only when the ID, registered name, first address line and city
            // are all non-empty. For example, a NULL EInvoiceAddressCityName becomes "" above, so
            // locationData stays null, yet the response is still returned as Ok.
            if (!string.IsNullOrEmpty(location.LocationID) && !string.IsNullOrEmpty(location.EInvoiceRegName) && !string.IsNullOrEmpty(location.EInvoiceAddressLine0) && !string.IsNullOrEmpty(location.EInvoiceAddressCityName))
                response.locationData = EncryptionService.EncryptData(JsonConvert.SerializeObject(location), DataSecurityMethod.TripleDES_EldeNix);

            // Complete marks the scope for commit; leaving the using block without this call would
            // roll it back.
            transaction.Complete();
            return Envelope<GetLocationInfoResponse>.Result.Ok(response);
        }
    }

    /// <summary>
    /// Treats both a null dictionary and an empty one as having no errors.
    /// </summary>
    private static bool CheckValidationErrors(Dictionary<string, string>? validationErrors)
    {
        return validationErrors != null && validationErrors.Any();
    }
}
