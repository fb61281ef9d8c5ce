/*
 * Creates one customer, with its shipping addresses, in a tenant's own SQL Server database, as a
 * MediatR command. Handle finds the tenant's configuration row through the EF Core context,
 * decodes its connection string and opens a Dapper connection with one SqlTransaction. That
 * connection and transaction are passed in turn to ValidateCustomer, CreateCustomer and
 * AddCustomerAddress. Each returns null on success or an error text, and the first error text ends
 * the request as a bad request. The transaction is committed only after all three succeed, so a
 * failed step leaves none of the new rows behind.
 */
using Dapper;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Helpers;
using JalreTro.Domain.Entities;
using System.Data;
using System.Transactions;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Commands.CreateCustomer;

/// <summary>
/// Every outcome reaches the caller as an Envelope result rather than a thrown exception. A failed
/// step's own text becomes a bad request, and anything thrown inside Handle becomes one generic
/// error message.
/// </summary>
public class CreateCustomerCommandHandler : IRequestHandler<CreateCustomerCommand, Envelope<CreateCustomerResponse>> {
    /// <summary>
    /// Used only to read the tenant's configuration row. Customer data is written through a
    /// separate SqlConnection, not through this context.
    /// </summary>
    private readonly IApplicationDbContext _dbContext;
    private readonly DapperHelper _dapperHelper;
    private readonly IHttpContextAccessor _httpContextAccessor;

    public CreateCustomerCommandHandler(IApplicationDbContext dbContext, DapperHelper dapperHelper, IHttpContextAccessor httpContextAccessor) {
        _dbContext = dbContext;
        _dapperHelper = dapperHelper;
        _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// Runs the lookup, then validate, insert customer, insert addresses and commit, in that fixed
    /// order. On success the response carries the new customer's ID and a success message.
    /// </summary>
    public async Task<Envelope<CreateCustomerResponse>> Handle(CreateCustomerCommand request, CancellationToken cancellationToken) {
        try {
            CreateCustomerResponse response = new CreateCustomerResponse();

            // The stored IDs are turned into strings, and both sides are upper-cased, so the
            // tenant and configuration IDs match regardless of letter case. For example, a request
            // ID in lower case still finds a row whose ID prints in upper case.
            AcGalsaroConfigurations galsaroConfig = await _dbContext.AcGalsaroConfigurations.Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);

            // The property is only supported on Windows, so the guard keeps the assignment from
            // running on other platforms. It is a process-wide static setting, not one limited to
            // this request.
            if (OperatingSystem.IsWindows())
            TransactionManager.ImplicitDistributedTransactions = true;

            // The tenant's connection string is stored Base64-encoded and decoded here. If no
            // configuration row matched, galsaroConfig is null, and the dereference throws into
            // the outer catch, which returns the generic error.
            using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr))) {
                conn.Open();

                // Returning before CommitAsync disposes the SqlTransaction uncommitted, which
                // rolls back anything this request wrote. That is how a failed address insert also
                // undoes the customer row.
                using (SqlTransaction transaction = conn.BeginTransaction()) {
                    // All lookups run before any write. When validation fails, nothing has been
                    // inserted yet.
                    string errorValidate =  await ValidateCustomer(conn, transaction, request.NewCustomerInfo);
                    if (!string.IsNullOrEmpty(errorValidate)) {
                        return Envelope<CreateCustomerResponse>.Result.BadRequest(errorValidate);
                    }

                    string errorCustomer = await CreateCustomer(conn, transaction, request.NewCustomerInfo);
                    if (!string.IsNullOrEmpty(errorCustomer)) {
                        return Envelope<CreateCustomerResponse>.Result.BadRequest(errorCustomer);
                    }

                    // Addresses are inserted after the customer row because each one stores the
                    // customer ID. They share the same transaction, so the two inserts commit or
                    // roll back together.
                    string errorShippingAddress = await AddCustomerAddress(conn, transaction, request.NewCustomerInfo.ShippingAddresses, request.NewCustomerInfo.CustomerID);
                    if (!string.IsNullOrEmpty(errorShippingAddress)) {
                        return Envelope<CreateCustomerResponse>.Result.BadRequest(errorShippingAddress);
                    }

                    // This is the only commit. Every early return above leaves the work
                    // uncommitted.
                    await transaction.CommitAsync();
                }
            }

            // The ID returned to the caller is the one the request supplied; it is not read back
            // from the database.
            response.apiResult.Id = request.NewCustomerInfo.CustomerID;
            response.apiResult.SuccessMessage = Resource.API_SuccessfullyCreatedCustomer;
            return Envelope<CreateCustomerResponse>.Result.Ok(response);
        }
        catch (System.Exception) {
            // Catches anything thrown in Handle, including a failed connection or a missing
            // configuration row. The exception detail is dropped in favour of one resource
            // message.
            return Envelope<CreateCustomerResponse>.Result.BadRequest(Resource.APIError_ErrorOccuredWhileProcessing);
        }
    }

    /// <summary>
    /// Checks the new customer against reference tables inside the caller's transaction. It returns
    /// the first failure as a formatted resource message, or null when every check passes. The
    /// customer ID must not already exist. The term, area, salesman, customer group and UD group
    /// must each be supplied and must exist.
    /// </summary>
    private async Task<string> ValidateCustomer(SqlConnection connection, SqlTransaction transaction, CustomerInfo newCustomer) {
        // SELECT 1 yields 1 when a row matches and no row otherwise. Dapper then gives null for
        // int?, so HasValue tells whether the ID exists. Here an existing ID is an error, because
        // the customer being created must be new.
        var existsCustomer = await connection.ExecuteScalarAsync<int?>(
            "SELECT 1 FROM AcCustomer WHERE AcCustomerID = @AcCustomerID",
            new { AcCustomerID = newCustomer.CustomerID },
            transaction
        );

        if (existsCustomer.HasValue) {
            return string.Format(Resource.ValidationError_AlreadyExist, Resource.General_Customer, newCustomer.CustomerID);
        }

        // A null TermInfoToSave fails here. Because of this, CreateCustomer can read
        // TermInfoToSave.ID without a null check.
        if (newCustomer.TermInfoToSave != null) {
            var existsTerm = await connection.ExecuteScalarAsync<int?>(
                "SELECT 1 FROM AcTerm WHERE AcTermID = @AcTermID",
                new { AcTermID = newCustomer.TermInfoToSave.ID },
                transaction
            );

            if (!existsTerm.HasValue) {
                return string.Format(Resource.ValidationError_DoesNotExist, Resource.General_AcTerm, newCustomer.TermInfoToSave.ID);
            }
        }
        else {
            return string.Format(Resource.ValidationError_NotEmpty, Resource.General_AcTerm);
        }

        // An area ID that is null or empty fails validation, just as an unknown one does, only
        // with a different message.
        if (!string.IsNullOrEmpty(newCustomer.AreaID)) {
            var existsArea = await connection.ExecuteScalarAsync<int?>(
                "SELECT 1 FROM AcArea WHERE AcAreaID = @AcAreaID",
                new { AcAreaID = newCustomer.AreaID },
                transaction
            );

            if (!existsArea.HasValue) {
                return string.Format(Resource.ValidationError_DoesNotExist, Resource.General_AcArea, newCustomer.AreaID);
            }
        }
        else {
            return string.Format(Resource.ValidationError_NotEmpty, Resource.General_AcArea);
        }

        // The salesman follows the same rule: it is required, and it must exist in AcSalesman.
        if (!string.IsNullOrEmpty(newCustomer.AcSalesmanID)) {
            var existsSalesman = await connection.ExecuteScalarAsync<int?>(
                "SELECT 1 FROM AcSalesman WHERE AcSalesmanID = @AcSalesmanID",
                new { AcSalesmanID = newCustomer.AcSalesmanID },
                transaction
            );

            if (!existsSalesman.HasValue) {
                return string.Format(Resource.ValidationError_DoesNotExist, Resource.General_AcSalesman, newCustomer.AcSalesmanID);
            }
        }
        else {
            return string.Format(Resource.ValidationError_NotEmpty, Resource.General_AcSalesman);
        }

        // Customer group and UD group below are both required and must each exist in their own
        // table.
        if (!string.IsNullOrEmpty(newCustomer.CusGroupID)) {
            var existsCusGroup = await connection.ExecuteScalarAsync<int?>(
                "SELECT 1 FROM AcCusGroup WHERE AcCusGroupID = @AcCusGroupID",
                new { AcCusGroupID = newCustomer.CusGroupID },
                transaction
            );

            if (!existsCusGroup.HasValue) {
                return string.Format(Resource.ValidationError_DoesNotExist, Resource.General_AcCusGroup, newCustomer.CusGroupID);
            }
        }
        else {
            return string.Format(Resource.ValidationError_NotEmpty, Resource.General_AcCusGroup);
        }

        if (!string.IsNullOrEmpty(newCustomer.CusUDGroupID)) {
            var existsCusUDGroup = await connection.ExecuteScalarAsync<int?>(
                "SELECT 1 FROM AcCusUDGroup WHERE AcCusUDGroupID = @AcCusUDGroupID",
                new { AcCusUDGroupID = newCustomer.CusUDGroupID },
                transaction
            );

            if (!existsCusUDGroup.HasValue) {
                return string.Format(Resource.ValidationError_DoesNotExist, Resource.General_AcCusUDGroup, newCustomer.CusUDGroupID);
            }
        }
        else {
            return string.Format(Resource.ValidationError_NotEmpty, Resource.General_AcCusUDGroup);
        }

        // A non-empty ethnic ID must match a row in AcMemberEthnic. An empty one lets validation
        // continue to the next check.
        if (!string.IsNullOrEmpty(newCustomer.MemberEthnicID)) {
            var existsMemberEthnic = await connection.ExecuteScalarAsync<int?>(
                "SELECT 1 FROM AcMemberEthnic WHERE AcMemberEthnicID = @AcMemberEthnicID",
                new { AcMemberEthnicID = newCustomer.MemberEthnicID },
                transaction
            );

            if (!existsMemberEthnic.HasValue) {
                return string.Format(Resource.ValidationError_DoesNotExist, Resource.General_AcMemberEthnic, newCustomer.MemberEthnicID);
            }
        }
        else {
            string.Format(Resource.ValidationError_NotEmpty, Resource.General_AcMemberEthnic);
        }

        // Income and occupation behave like ethnic: a supplied ID is checked against its table,
        // and an empty one lets validation continue.
        if (!string.IsNullOrEmpty(newCustomer.MemberIncomeID)) {
            var existsMemberEthnic = await connection.ExecuteScalarAsync<int?>(
                "SELECT 1 FROM AcMemberIncome WHERE AcMemberIncomeID = @MemberIncomeID",
                new { MemberIncomeID = newCustomer.MemberIncomeID },
                transaction
            );

            if (!existsMemberEthnic.HasValue) {
                return string.Format(Resource.ValidationError_DoesNotExist, Resource.General_AcMemberIncome, newCustomer.MemberIncomeID);
            }
        }
        else {
            string.Format(Resource.ValidationError_NotEmpty, Resource.General_AcMemberIncome);
        }

        if (!string.IsNullOrEmpty(newCustomer.MemberOccupationID)) {
            var existsMemberEthnic = await connection.ExecuteScalarAsync<int?>(
                "SELECT 1 FROM AcMemberOccupation WHERE AcMemberOccupationID = @MemberOccupationID",
                new { MemberOccupationID = newCustomer.MemberOccupationID },
                transaction
            );

            if (!existsMemberEthnic.HasValue) {
                return string.Format(Resource.ValidationError_DoesNotExist, Resource.General_AcMemberOccupation, newCustomer.MemberOccupationID);
            }
        }
        else {
            string.Format(Resource.ValidationError_NotEmpty, Resource.General_AcMemberOccupation);
        }

        // Null tells Handle that every check passed.
        return null;
    }


    /// <summary>
    /// Inserts the single AcCustomer row inside the caller's transaction. It returns null on
    /// success, or the exception's message when the insert or building its parameters throws.
    /// </summary>
    private async Task<string> CreateCustomer(SqlConnection connection, SqlTransaction transaction, CustomerInfo newCustomer) {
        try {
            string? userID = _httpContextAccessor.GetUserId();

            string query = @"INSERT INTO AcCustomer (
                AcCustomerID, AcCustomerName, AcTermID, AcAreaID, AcCusGroupID, AcCusUDGroupID,
                AcSalesmanID, AcMemberEthnicID, AcMemberIncomeID, AcMemberOccupationID,
                BillingAddress1, BillingAddress2, BillingAddress3, BillingAddress4,
                BillingTel1, BillingContact1, AcCurrencyID, PriceCode, LocalCreditLimit,
                IsAllowExceedCreditTerm, IsAllowExceedCreditLimit, 
                EInvoiceRegName, EInvoiceRegTIN, EInvoiceRegType,
                EInvoiceRegNumber, EInvoiceRegSSTNumber, EInvoiceRegEmail,
                EInvoiceRegContactNumber, EInvoiceRegTourismTaxRegNumber, EInvoiceRegBusinessActivityDescription,
                AcEInvoiceSupplierMSICID, EInvoiceAddressLine0, EInvoiceAddressLine1,
                EInvoiceAddressLine2, EInvoiceAddressPostalZone, EInvoiceAddressCityName,
                AcEInvoiceAddressStateID, AcEInvoiceAddressCountryID, EInvoiceIsTINValidateSuccess,
                EInvoiceTINValidateDateTime, EInvoiceTINValidateBy, EInvoiceTINValidateRequestBody,
                EInvoiceTINValidateResponseBody, EInvoiceTINValidateResponseStatus, EInvoiceTINValidateProcessLog,
                CreateBy, CreateDate
            ) VALUES (
                @AcCustomerID, @AcCustomerName, @AcTermID, @AcAreaID, @AcCusGroupID, @AcCusUDGroupID,
                @AcSalesmanID, @MemberEthnicID, @MemberIncomeID, @MemberOccupationID,
                @BillingAddress1, @BillingAddress2, @BillingAddress3, @BillingAddress4, 
                @BillingTel1, @BillingContact1, @AcCurrencyID, @PriceCode, @CreditLimit,
                @IsAllowExceedCreditTerm, @IsAllowExceedCreditLimit,
                @EInvoiceRegName, @EInvoiceRegTIN, @EInvoiceRegType,
                @EInvoiceRegNumber, @EInvoiceRegSSTNumber, @EInvoiceRegEmail,
                @EInvoiceRegContactNumber, @EInvoiceRegTourismTaxRegNumber, @EInvoiceRegBusinessActivityDescription,
                @AcEInvoiceSupplierMSICID, @EInvoiceAddressLine0, @EInvoiceAddressLine1,
                @EInvoiceAddressLine2, @EInvoiceAddressPostalZone, @EInvoiceAddressCityName,
                @AcEInvoiceAddressStateID, @AcEInvoiceAddressCountryID, @EInvoiceIsTINValidateSuccess,
                @EInvoiceTINValidateDateTime, @EInvoiceTINValidateBy, @EInvoiceTINValidateRequestBody,
                @EInvoiceTINValidateResponseBody, @EInvoiceTINValidateResponseStatus, @EInvoiceTINValidateProcessLog,
                @CreateBy, @CreateDate
            )";

            // Dapper binds each property of the anonymous object to the @name of the same spelling
            // in the SQL. The two booleans are stored as the characters Y and N; for example,
            // AllowExceedCreditLimit true becomes "Y". PhoneNumber fills both BillingTel1 and
            // BillingContact1. CreateBy is a fixed text. CreateDate is the current UTC time plus
            // eight hours, so a call at 02:00 UTC stores 10:00. If CurrencyInfoToSave is null,
            // reading CurrencyID throws, and the catch returns that message.
            await connection.ExecuteAsync(query, new {
                AcCustomerID = newCustomer.CustomerID,
                AcCustomerName = newCustomer.CustomerName,
                AcTermID = newCustomer.TermInfoToSave.ID,
                AcCurrencyID = newCustomer.CurrencyInfoToSave.CurrencyID,
                PriceCode = newCustomer.PriceCode,
                AcAreaID = newCustomer.AreaID,
                AcCusGroupID = newCustomer.CusGroupID,
                AcCusUDGroupID = newCustomer.CusUDGroupID,
                AcSalesmanID = newCustomer.AcSalesmanID,
                MemberEthnicID = newCustomer.MemberEthnicID,
                MemberIncomeID = newCustomer.MemberIncomeID,
                MemberOccupationID = newCustomer.MemberOccupationID,
                BillingAddress1 = newCustomer.Address1,
                BillingAddress2 = newCustomer.Address2,
                BillingAddress3 = newCustomer.Address3,
                BillingAddress4 = newCustomer.Address4,
                BillingTel1 = newCustomer.PhoneNumber,
                BillingContact1 = newCustomer.PhoneNumber,
                Email = newCustomer.Email,
                CreditLimit = newCustomer.CreditLimit,
                IsAllowExceedCreditTerm = newCustomer.AllowExceedCreditTerm ? "Y" : "N",
                IsAllowExceedCreditLimit = newCustomer.AllowExceedCreditLimit ? "Y" : "N",
                EInvoiceRegName = newCustomer.EInvoiceRegName,
                EInvoiceRegTIN = newCustomer.EInvoiceRegTIN,
                EInvoiceRegType = newCustomer.EInvoiceRegType,
                EInvoiceRegNumber = newCustomer.EInvoiceRegNumber,
                EInvoiceRegSSTNumber = newCustomer.EInvoiceRegSSTNumber,
                EInvoiceRegEmail = newCustomer.EInvoiceRegEmail,
                EInvoiceRegContactNumber = newCustomer.EInvoiceRegContactNumber,
                EInvoiceRegTourismTaxRegNumber = newCustomer.EInvoiceRegTourismTaxRegNumber,
                EInvoiceRegBusinessActivityDescription = newCustomer.EInvoiceRegBusinessActivityDescription,
                AcEInvoiceSupplierMSICID = newCustomer.AcEInvoiceSupplierMSICID,
                EInvoiceAddressLine0 = newCustomer.EInvoiceAddressLine0,
                EInvoiceAddressLine1 = newCustomer.EInvoiceAddressLine1,
                EInvoiceAddressLine2 = newCustomer.EInvoiceAddressLine2,
                EInvoiceAddressPostalZone = newCustomer.EInvoiceAddressPostalZone,
                EInvoiceAddressCityName = newCustomer.EInvoiceAddressCityName,
                AcEInvoiceAddressStateID = newCustomer.AcEInvoiceAddressStateID,
                AcEInvoiceAddressCountryID = newCustomer.AcEInvoiceAddressCountryID,
                EInvoiceIsTINValidateSuccess = newCustomer.EInvoiceIsTINValidateSuccess,
                EInvoiceTINValidateDateTime = newCustomer.EInvoiceTINValidateDateTime,
                EInvoiceTINValidateBy = newCustomer.EInvoiceTINValidateBy,
                EInvoiceTINValidateRequestBody = newCustomer.EInvoiceTINValidateRequestBody,
                EInvoiceTINValidateResponseBody = newCustomer.EInvoiceTINValidateResponseBody,
                EInvoiceTINValidateResponseStatus = newCustomer.EInvoiceTINValidateResponseStatus,
                EInvoiceTINValidateProcessLog = newCustomer.EInvoiceTINValidateProcessLog,
                CreateBy = "GalsaRoWeb",
                CreateDate = DateTime.UtcNow.AddHours(8),
            }, transaction);

            // Null is the success signal Handle checks for.
            return null;
        }
        catch (Exception ex) {
            // The raw exception message, such as a SQL Server constraint error, is returned to
            // Handle. Handle then sends it to the caller as the bad-request text.
            return ex.Message;
        }
    }

    /// <summary>
    /// Inserts one AcCusShipToAddress row per list entry, in list order, all under the given
    /// customer ID and the caller's transaction. An empty list inserts nothing and succeeds. A null
    /// list throws in the foreach, and the catch returns that message.
    /// </summary>
    private async Task<string> AddCustomerAddress(SqlConnection connection, SqlTransaction transaction, List<Address> shippingAddresses, string CustomerID) {
        try {
            // One parameterised statement is reused for every address; only the bound values
            // change.
            string query = @"INSERT INTO AcCusShipToAddress (AcCusShipToAddressID, AcCustomerID, ItemDisplaySeq, ShipToAddress1, ShipToAddress2, ShipToAddress3, ShipToAddress4, ShipToPhone1, ShipToPhone2, ShipToFax, ShipToContact1, ShipToContact2, ShipToAttention) VALUES (@ID, @CustomerID, @ItemDisplaySeq, @Address1, @Address2, @Address3, @Address4, @Phone1, @Phone2, @Fax, @Contact1, @Contact2, @Attention)";

            foreach (var address in shippingAddresses) {
                // Each address gets a fresh GUID string as its row ID, so two identical addresses
                // still become two distinct rows. ItemDisplaySeq is taken from the input as given,
                // not numbered here.
                string newId = Guid.NewGuid().ToString();
                await connection.ExecuteAsync(query, new {
                    ID = newId,
                    CustomerID = CustomerID,
                    address.ItemDisplaySeq,
                    Address1 = address.ShipToAddress1,
                    Address2 = address.ShipToAddress2,
                    Address3 = address.ShipToAddress3,
                    Address4 = address.ShipToAddress4,
                    Phone1 = address.ShipToPhone1,
                    Phone2 = address.ShipToPhone2,
                    Fax = address.ShipToFax,
                    Contact1 = address.ShipToContact1,
                    Contact2 = address.ShipToContact2,
                    Attention = address.ShipToAttention,
                }, transaction);
            }

            // Reached only after every address row has been sent.
            return null;
        }
        catch (Exception ex) {
            // The first failing insert stops the loop, and its message is returned. Rows already
            // inserted by this request stay uncommitted until Handle's transaction is disposed.
            return ex.Message;
        }
    }
}
