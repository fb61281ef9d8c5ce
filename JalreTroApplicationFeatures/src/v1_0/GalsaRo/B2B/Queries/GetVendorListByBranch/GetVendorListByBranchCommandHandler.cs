/*
 * Reads all suppliers from the external database of a tenant's configuration and returns them as
 * ID and description pairs. The handler first loads the configuration row through the application
 * database context. It then opens its own SqlConnection on the decoded connection string and runs
 * the query with Dapper. Any failure along the way becomes a BadRequest envelope.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Helpers;
using JalreTro.Domain.Entities;
using System.Data;
using System.Transactions;

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Queries.GetVendorListByBranch;

public class GetVendorListByBranchCommandHandler : IRequestHandler<GetVendorListByBranchCommand, Envelope<GetVendorListByBranchResponse>> {
    private readonly IApplicationDbContext _dbContext;
    private readonly DapperHelper _dapperHelper;

    public GetVendorListByBranchCommandHandler(IApplicationDbContext dbContext, DapperHelper dapperHelper) {
        _dbContext = dbContext;
        _dapperHelper = dapperHelper;
    }

    public async Task<Envelope<GetVendorListByBranchResponse>> Handle(GetVendorListByBranchCommand request, CancellationToken cancellationToken) {
        try {
            GetVendorListByBranchResponse response = new GetVendorListByBranchResponse();
            response.vendorList = new List<ItemInfo>();

            // IDs are compared as upper-cased strings, so matching ignores case. If no row
            // matches, galsaroConfig is null, the connection setup below throws, and the catch
            // returns BadRequest.
            AcGalsaroConfigurations galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

            // This process-wide static setting is applied only on Windows; the guard keeps it off
            // other platforms.
            if (OperatingSystem.IsWindows())
            TransactionManager.ImplicitDistributedTransactions = true;

            // The stored connection string is Base64-encoded and is decoded before use. The using
            // block disposes the connection once the query finishes.
            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr))) {

                // The aliases Id and Description let Dapper map each column by name onto the
                // ItemInfo properties.
                var queryResult = await conn.QueryAsync<ItemInfo>("SELECT AcSupplierID As Id, AcSupplierName As Description FROM AcSupplier ");

                // If the result is null, the response keeps the empty list created above rather
                // than a null list.
                if (queryResult != null) {
                    response.vendorList = queryResult.ToList();
                }
            }

            return Envelope<GetVendorListByBranchResponse>.Result.Ok(response);
        }
        catch (System.Exception) {
            return Envelope<GetVendorListByBranchResponse>.Result.BadRequest(AppResources.Resource.APIError_ErrorOccuredWhileProcessing);
        }

    }
    /// <summary>
    /// True only for a non-null, non-empty dictionary.
    /// </summary>
    private static bool CheckValidationErrors(Dictionary<string, string> validationErrors) => validationErrors != null && validationErrors.Any();

}
