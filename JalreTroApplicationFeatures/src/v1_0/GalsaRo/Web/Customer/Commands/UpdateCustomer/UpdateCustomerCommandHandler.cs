/*
 * Updates one customer record in a tenant's own SQL Server database and replaces its ship-to
 * addresses, answering with an Envelope that is either Ok or BadRequest. Handle first reads the
 * tenant's configuration row through the EF context to get that database's connection string. It
 * then opens a plain SqlConnection and runs everything else through Dapper inside one
 * SqlTransaction. The customer and every referenced lookup row are checked before anything is
 * written. The three private helpers then run in the order update, delete addresses, insert
 * addresses, sharing one connection and transaction so a single commit makes them visible
 * together.
 */
using Dapper;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Helpers;
using JalreTro.Application.Services;
using JalreTro.AppResources;
using MediatR;
using Microsoft.EntityFrameworkCore;

namespace JalreTro.Application.Features.v1_0.GalsaRo.Web.Customer.Commands.UpdateCustomer;
/// <summary>
/// MediatR handler for UpdateCustomerCommand; it keeps no per-request state in fields, only the
/// injected services.
/// </summary>
public class UpdateCustomerCommandHandler : IRequestHandler<UpdateCustomerCommand, Envelope<UpdateCustomerResponse>>
{
    /// <summary>
    /// Used only to find the tenant's configuration row; customer data is never read or written
    /// through this context.
    /// </summary>
    private readonly IApplicationDbContext _dbContext;
    private readonly DapperHelper _dapperHelper;
    /// <summary>
    /// Supplies the current user's ID that UpdateCustomer writes into EditBy.
    /// </summary>
    private readonly IHttpContextAccessor _httpContextAccessor;
    public UpdateCustomerCommandHandler(IApplicationDbContext dbContext, DapperHelper dapperHelper, IHttpContextAccessor httpContextAccessor) {
        _dbContext = dbContext;
        _dapperHelper = dapperHelper;
        _httpContextAccessor = httpContextAccessor;
    }

    /// <summary>
    /// Returns BadRequest with a specific message for the first failed reference check, and a
    /// generic processing error for a missing customer or any exception. It returns Ok with the
    /// customer's ID once the transaction commits. Nothing is written unless every check passes,
    /// because all writes come after the last validation return.
    /// </summary>
    public async Task<Envelope<UpdateCustomerResponse>> Handle(UpdateCustomerCommand request, CancellationToken cancellationToken)
    {
        try
        {
            // Filled and returned only on the success path after the commit; every failure path
            // builds its own Envelope instead.
            UpdateCustomerResponse response = new UpdateCustomerResponse();

            // Matches both the tenant and the configuration ID on their uppercased string forms,
            // so a request sending the GUIDs in lower or mixed case still finds the row. If no row
            // matches, galsaroConfig is null, reading GalsaroConStr below throws, and the catch
            // turns that into the generic BadRequest.
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations
                .Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper() && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper())
                .FirstOrDefaultAsync(cancellationToken);

            // Enable distributed transactions
            if (OperatingSystem.IsWindows())
            System.Transactions.TransactionManager.ImplicitDistributedTransactions = true;

                    // The stored connection string goes through EncryptionService.DecodeFromBase64
                    // before use, so each tenant configuration can point this handler at a
                    // different database. The using block disposes the connection on every exit
                    // path, including the early returns.
                    using (SqlConnection conn = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr)))
                    {
                        // The connection must be open before BeginTransaction; a failure to
                        // connect throws and lands in the catch.
                        conn.Open();
                        //BEGIN TRANSACTION
                        using (SqlTransaction transaction = conn.BeginTransaction())
                        {

                        // Check if customer exists
                        var existsCustomer = await conn.ExecuteScalarAsync<int?>("SELECT 1 FROM AcCustomer WHERE AcCustomerID = @AcCustomerID",
                            new
                            {
                                AcCustomerID = request.UpdatedCustomerInfo.CustomerID
                            }, transaction);
                        // ExecuteScalarAsync<int?> yields null when SELECT 1 returns no row, so
                        // HasValue is false only for an unknown customer ID. Returning here, like
                        // every later early return, leaves the using blocks, and disposing an
                        // uncommitted SqlTransaction rolls it back; nothing has been written at
                        // this point anyway.
                        if (!existsCustomer.HasValue) return Envelope<UpdateCustomerResponse>.Result.BadRequest(Resource.APIError_ErrorOccuredWhileProcessing);

                        // Check if term exists
                        if (request.UpdatedCustomerInfo.TermInfoToSave != null)
                        {
                            // Runs only after TermInfoToSave is known to be non-null, since its ID
                            // is read for the parameter; a null term object takes the else branch
                            // and is reported as empty instead.
                            var existsTerm = await conn.ExecuteScalarAsync<int?>("SELECT 1 FROM AcTerm WHERE AcTermID = @AcTermID",
                                new
                                {
                                    AcTermID = request.UpdatedCustomerInfo.TermInfoToSave.ID
                                }, transaction);
                            // The message names the table and echoes the requested ID, so an
                            // unknown term "T99" yields ValidationError_DoesNotExist formatted
                            // with General_AcTerm and "T99".
                            if (!existsTerm.HasValue) return Envelope<UpdateCustomerResponse>.Result.BadRequest(string.Format(Resource.ValidationError_DoesNotExist, Resource.General_AcTerm, request.UpdatedCustomerInfo.TermInfoToSave.ID));
                        }
                        else
                        {
                            return Envelope<UpdateCustomerResponse>.Result.BadRequest(string.Format(Resource.ValidationError_NotEmpty, Resource.General_AcTerm));
                        }

                        // This and each following block use one pattern: a null or empty ID fails
                        // with the NotEmpty message, otherwise a SELECT 1 on the lookup table must
                        // find the row. The checks run in a fixed order and the first failure
                        // returns, so a request with both an empty area and an unknown salesman
                        // reports only the area.
                        if (!string.IsNullOrEmpty(request.UpdatedCustomerInfo.AreaID))
                        {
                            var existsArea = await conn.ExecuteScalarAsync<int?>("SELECT 1 FROM AcArea WHERE AcAreaID = @AcAreaID",
                                new
                                {
                                    AcAreaID = request.UpdatedCustomerInfo.AreaID
                                }, transaction);
                            if (!existsArea.HasValue) return Envelope<UpdateCustomerResponse>.Result.BadRequest(string.Format(Resource.ValidationError_DoesNotExist, Resource.General_AcArea, request.UpdatedCustomerInfo.AreaID));
                        }
                        else
                        {
                            return Envelope<UpdateCustomerResponse>.Result.BadRequest(string.Format(Resource.ValidationError_NotEmpty, Resource.General_AcArea));
                        }

                        // An empty salesman ID returns here, so the UPDATE never receives a blank
                        // AcSalesmanID.
                        if (!string.IsNullOrEmpty(request.UpdatedCustomerInfo.AcSalesmanID))
                        {
                            var existsSalesman = await conn.ExecuteScalarAsync<int?>("SELECT 1 FROM AcSalesman WHERE AcSalesmanID = @AcSalesmanID",
                                new
                                {
                                    AcSalesmanID = request.UpdatedCustomerInfo.AcSalesmanID
                                }, transaction);
                            if (!existsSalesman.HasValue) return Envelope<UpdateCustomerResponse>.Result.BadRequest(string.Format(Resource.ValidationError_DoesNotExist, Resource.General_AcSalesman, request.UpdatedCustomerInfo.AcSalesmanID));
                        }
                        else
                        {
                            return Envelope<UpdateCustomerResponse>.Result.BadRequest(string.Format(Resource.ValidationError_NotEmpty, Resource.General_AcSalesman));
                        }

                        // Passing this check guarantees UpdateCustomer writes an AcCusGroupID that
                        // exists in AcCusGroup at the time of the check.
                        if (!string.IsNullOrEmpty(request.UpdatedCustomerInfo.CusGroupID))
                        {
                            var existsCusGroup = await conn.ExecuteScalarAsync<int?>("SELECT 1 FROM AcCusGroup WHERE AcCusGroupID = @AcCusGroupID",
                                new
                                {
                                    AcCusGroupID = request.UpdatedCustomerInfo.CusGroupID
                                }, transaction);
                            if (!existsCusGroup.HasValue) return Envelope<UpdateCustomerResponse>.Result.BadRequest(string.Format(Resource.ValidationError_DoesNotExist, Resource.General_AcCusGroup, request.UpdatedCustomerInfo.CusGroupID));
                        }
                        else
                        {
                            return Envelope<UpdateCustomerResponse>.Result.BadRequest(string.Format(Resource.ValidationError_NotEmpty, Resource.General_AcCusGroup));
                        }

                        if (!string.IsNullOrEmpty(request.UpdatedCustomerInfo.CusUDGroupID))
                        {
                            var existsCusUDGroup = await conn.ExecuteScalarAsync<int?>("SELECT 1 FROM AcCusUDGroup WHERE AcCusUDGroupID = @AcCusUDGroupID",
                                new
                                {
                                    AcCusUDGroupID = request.UpdatedCustomerInfo.CusUDGroupID
                                }, transaction);
                            if (!existsCusUDGroup.HasValue) return Envelope<UpdateCustomerResponse>.Result.BadRequest(string.Format(Resource.ValidationError_DoesNotExist, Resource.General_AcCusUDGroup, request.UpdatedCustomerInfo.CusUDGroupID));
                        }
                        else
                        {
                            return Envelope<UpdateCustomerResponse>.Result.BadRequest(string.Format(Resource.ValidationError_NotEmpty, Resource.General_AcCusUDGroup));
                        }

                        // Together with the income and occupation checks below, this makes all
                        // three member fields mandatory for the update.
                        if (!string.IsNullOrEmpty(request.UpdatedCustomerInfo.MemberEthnicID))
                        {
                            var existsMemberEthnic = await conn.ExecuteScalarAsync<int?>("SELECT 1 FROM AcMemberEthnic WHERE AcMemberEthnicID = @AcMemberEthnicID",
                                new
                                {
                                    AcMemberEthnicID = request.UpdatedCustomerInfo.MemberEthnicID
                                }, transaction);
                            if (!existsMemberEthnic.HasValue) return Envelope<UpdateCustomerResponse>.Result.BadRequest(string.Format(Resource.ValidationError_DoesNotExist, Resource.General_AcMemberEthnic, request.UpdatedCustomerInfo.MemberEthnicID));
                        }
                        else
                        {
                            return Envelope<UpdateCustomerResponse>.Result.BadRequest(string.Format(Resource.ValidationError_NotEmpty, Resource.General_AcMemberEthnic));
                        }

                        // The SQL placeholder is @MemberIncomeID rather than the column name;
                        // Dapper binds by the anonymous object's property names, so the property
                        // and the placeholder must stay spelled alike.
                        if (!string.IsNullOrEmpty(request.UpdatedCustomerInfo.MemberIncomeID))
                        {
                            var existsMemberEthnic = await conn.ExecuteScalarAsync<int?>("SELECT 1 FROM AcMemberIncome WHERE AcMemberIncomeID = @MemberIncomeID",
                                new
                                {
                                    MemberIncomeID = request.UpdatedCustomerInfo.MemberIncomeID
                                }, transaction);
                            if (!existsMemberEthnic.HasValue) return Envelope<UpdateCustomerResponse>.Result.BadRequest(string.Format(Resource.ValidationError_DoesNotExist, Resource.General_AcMemberIncome, request.UpdatedCustomerInfo.MemberIncomeID));
                        }
                        else
                        {
                            return Envelope<UpdateCustomerResponse>.Result.BadRequest(string.Format(Resource.ValidationError_NotEmpty, Resource.General_AcMemberIncome));
                        }

                        // Same binding rule as above: the property MemberOccupationID must match
                        // the @MemberOccupationID placeholder.
                        if (!string.IsNullOrEmpty(request.UpdatedCustomerInfo.MemberOccupationID))
                        {
                            var existsMemberEthnic = await conn.ExecuteScalarAsync<int?>("SELECT 1 FROM AcMemberOccupation WHERE AcMemberOccupationID = @MemberOccupationID",
                                new
                                {
                                    MemberOccupationID = request.UpdatedCustomerInfo.MemberOccupationID
                                }, transaction);
                            if (!existsMemberEthnic.HasValue) return Envelope<UpdateCustomerResponse>.Result.BadRequest(string.Format(Resource.ValidationError_DoesNotExist, Resource.General_AcMemberOccupation, request.UpdatedCustomerInfo.MemberOccupationID));
                        }
                        else
                        {
                            return Envelope<UpdateCustomerResponse>.Result.BadRequest(string.Format(Resource.ValidationError_NotEmpty, Resource.General_AcMemberOccupation));
                        }

                        // The customer row is updated first, then every existing ship-to address
                        // of the customer is deleted, then the request's addresses are passed to
                        // the stored procedure, each with a newly generated ID. All three share
                        // the transaction, so either all take effect at the commit or none do.
                        await UpdateCustomer(conn, transaction, request.UpdatedCustomerInfo);
                        await DeleteCustomerAddress(conn, transaction, request.UpdatedCustomerInfo.CustomerID);
                        await UpdateCustomerAddress(conn, transaction, request.UpdatedCustomerInfo.ShippingAddresses , request.UpdatedCustomerInfo.CustomerID);

                        // Only this commit makes the three writes durable; an exception in any of
                        // them skips it, the catch returns the generic error, and disposal rolls
                        // the transaction back.
                        await transaction.CommitAsync();
                    }
                }

            // The ID comes straight from the request, since the update keeps the existing key.
            response.apiResult.Id = request.UpdatedCustomerInfo.CustomerID;
            response.apiResult.SuccessMessage = Resource.API_SuccessfullyCreatedCustomer;
            return Envelope<UpdateCustomerResponse>.Result.Ok(response);

        }
        catch (Exception ex)
        {
            // Every exception, whether from the configuration lookup, the connection, any query or
            // a null nested object in the request, is reduced to the same generic message; no
            // exception detail reaches the caller.
            return Envelope<UpdateCustomerResponse>.Result.BadRequest(Resource.APIError_ErrorOccuredWhileProcessing);
        }
    }

    /// <summary>
    /// Overwrites every listed column of the AcCustomer row in one UPDATE, so a request field left
    /// null is written as NULL rather than kept. The affected-row count in queryResult is not
    /// checked; the existence check in Handle is what assures a match. TermInfoToSave is known
    /// non-null here, while a null CurrencyInfoToSave throws and ends in the catch.
    /// </summary>
    private async Task UpdateCustomer(SqlConnection connection, SqlTransaction transaction, CustomerInfo updatedCustomer)
    {
        // Stamp is written as the incoming value plus one, so a request carrying Stamp 4 stores 5;
        // the WHERE clause does not compare it with the stored value. The two booleans become "Y"
        // or "N" strings. EditDate is UTC shifted by eight hours, so 02:00 UTC is stored as 10:00.
        var queryResult = await connection.ExecuteAsync("UPDATE AcCustomer SET AcCustomerName = @CustomerName, BillingContact1 = @PhoneNumber, BillingEmail = @Email, AcCurrencyID = @CurrencyID, AcTermID = @TermID, AcSalesmanID = @SalesmanID, AcAreaID = @AreaID," +
            "AcCusGroupID = @CusGroupID, AcCusUDGroupID = @CusUDGroupID, AcMemberEthnicID = @MemberEthnicID," +
            "AcMemberIncomeID = @MemberIncomeID, AcMemberOccupationID = @MemberOccupationID, BillingAddress1 = @Address1, BillingAddress2 = @Address2, BillingAddress3 = @Address3, BillingAddress4 = @Address4, " +
            "PriceCode = @PriceCode, LocalCreditLimit = @CreditLimit, IsAllowExceedCreditTerm = @IsAllowExceedCreditTerm," +
            "IsAllowExceedCreditLimit = @IsAllowExceedCreditLimit, " +
            "EInvoiceRegName = @EInvoiceRegName, EInvoiceRegTIN = @EInvoiceRegTIN, EInvoiceRegType = @EInvoiceRegType, EInvoiceRegNumber = @EInvoiceRegNumber, " +
            "EInvoiceRegSSTNumber = @EInvoiceRegSSTNumber, EInvoiceRegEmail = @EInvoiceRegEmail, EInvoiceRegContactNumber = @EInvoiceRegContactNumber, EInvoiceRegTourismTaxRegNumber = @EInvoiceRegTourismTaxRegNumber, EInvoiceRegBusinessActivityDescription = @EInvoiceRegBusinessActivityDescription," +
            "AcEInvoiceSupplierMSICID = @AcEInvoiceSupplierMSICID, EInvoiceAddressLine0 = @EInvoiceAddressLine0, EInvoiceAddressLine1 = @EInvoiceAddressLine1, EInvoiceAddressLine2 = @EInvoiceAddressLine2, EInvoiceAddressPostalZone = @EInvoiceAddressPostalZone, " +
            "EInvoiceAddressCityName = @EInvoiceAddressCityName, AcEInvoiceAddressStateID = @AcEInvoiceAddressStateID, AcEInvoiceAddressCountryID = @AcEInvoiceAddressCountryID, EInvoiceIsTINValidateSuccess = @EInvoiceIsTINValidateSuccess, " +
            "EInvoiceTINValidateDateTime = @EInvoiceTINValidateDateTime, EInvoiceTINValidateBy = @EInvoiceTINValidateBy, EInvoiceTINValidateRequestBody = @EInvoiceTINValidateRequestBody, EInvoiceTINValidateResponseBody = @EInvoiceTINValidateResponseBody, " +
            "EInvoiceTINValidateResponseStatus = @EInvoiceTINValidateResponseStatus, EInvoiceTINValidateProcessLog = @EInvoiceTINValidateProcessLog, " +
            "Stamp = @Stamp, EditBy = @ModifiedByUserID, EditDate = @EArgTime " +
            "WHERE AcCustomerID = @CustomerID",
                    new
                    {
                        CustomerName = updatedCustomer.CustomerName,
                        PhoneNumber = updatedCustomer.PhoneNumber,
                        Email = updatedCustomer.Email,
                        Address1 = updatedCustomer.Address1,
                        Address2 = updatedCustomer.Address2,
                        Address3 = updatedCustomer.Address3,
                        Address4 = updatedCustomer.Address4,
                        PriceCode = updatedCustomer.PriceCode,
                        CurrencyID = updatedCustomer.CurrencyInfoToSave.CurrencyID,
                        TermID = updatedCustomer.TermInfoToSave.ID,
                        SalesmanID = updatedCustomer.AcSalesmanID,
                        AreaID = updatedCustomer.AreaID,
                        CusGroupID = updatedCustomer.CusGroupID,
                        CusUDGroupID = updatedCustomer.CusUDGroupID,
                        MemberEthnicID = updatedCustomer.MemberEthnicID,
                        MemberIncomeID = updatedCustomer.MemberIncomeID,
                        MemberOccupationID = updatedCustomer.MemberOccupationID,
                        CreditLimit = updatedCustomer.CreditLimit,
                        IsAllowExceedCreditTerm = updatedCustomer.AllowExceedCreditTerm ? "Y" : "N",
                        IsAllowExceedCreditLimit = updatedCustomer.AllowExceedCreditLimit ? "Y" : "N",
                        CustomerID = updatedCustomer.CustomerID,

                        Stamp = updatedCustomer.Stamp + 1,
                        EInvoiceRegTIN = updatedCustomer.EInvoiceRegTIN,
                        EInvoiceRegName = updatedCustomer.EInvoiceRegName,
                        EInvoiceRegType = updatedCustomer.EInvoiceRegType,
                        EInvoiceRegNumber = updatedCustomer.EInvoiceRegNumber,
                        EInvoiceRegSSTNumber = updatedCustomer.EInvoiceRegSSTNumber,
                        EInvoiceRegEmail = updatedCustomer.EInvoiceRegEmail,
                        EInvoiceRegContactNumber = updatedCustomer.EInvoiceRegContactNumber,
                        EInvoiceRegTourismTaxRegNumber = updatedCustomer.EInvoiceRegTourismTaxRegNumber,
                        EInvoiceRegBusinessActivityDescription = updatedCustomer.EInvoiceRegBusinessActivityDescription,
                        AcEInvoiceSupplierMSICID = updatedCustomer.AcEInvoiceSupplierMSICID,
                        EInvoiceAddressLine0 = updatedCustomer.EInvoiceAddressLine0,
                        EInvoiceAddressLine1 = updatedCustomer.EInvoiceAddressLine1,
                        EInvoiceAddressLine2 = updatedCustomer.EInvoiceAddressLine2,
                        EInvoiceAddressPostalZone = updatedCustomer.EInvoiceAddressPostalZone,
                        EInvoiceAddressCityName = updatedCustomer.EInvoiceAddressCityName,
                        AcEInvoiceAddressStateID = updatedCustomer.AcEInvoiceAddressStateID,
                        AcEInvoiceAddressCountryID = updatedCustomer.AcEInvoiceAddressCountryID,
                        EInvoiceIsTINValidateSuccess = updatedCustomer.EInvoiceIsTINValidateSuccess,
                        EInvoiceTINValidateDateTime = updatedCustomer.EInvoiceTINValidateDateTime,
                        EInvoiceTINValidateBy = updatedCustomer.EInvoiceTINValidateBy,
                        EInvoiceTINValidateRequestBody = updatedCustomer.EInvoiceTINValidateRequestBody,
                        EInvoiceTINValidateResponseBody = updatedCustomer.EInvoiceTINValidateResponseBody,
                        EInvoiceTINValidateResponseStatus = updatedCustomer.EInvoiceTINValidateResponseStatus,
                        EInvoiceTINValidateProcessLog = updatedCustomer.EInvoiceTINValidateProcessLog,

                        ModifiedByUserID = _httpContextAccessor.GetUserId(),
                        EArgTime = DateTime.UtcNow.AddHours(8)
                    }, transaction);

    }

    /// <summary>
    /// Removes all ship-to addresses of the customer inside the caller's transaction; a customer
    /// with none just affects zero rows. Because it runs in the transaction, a later failure
    /// restores the deleted rows on rollback.
    /// </summary>
    private async Task DeleteCustomerAddress(SqlConnection connection, SqlTransaction transaction, string CustomerID)
    {
        string Query = "DELETE FROM AcCusShipToAddress WHERE AcCustomerID = @CustomerID";

        var queryResult = await connection.ExecuteAsync(Query,
                        new
                        {
                            CustomerID = CustomerID
                        }, transaction);
    }

    private async Task UpdateCustomerAddress(SqlConnection connection, SqlTransaction transaction, List<Address> shippingAddresses , string CustomerID)
    {
        // The procedure's arguments are positional, so the order of these placeholders must match
        // the procedure's own parameter order, while Dapper fills each placeholder by name from
        // the object below.
        string Query =
            "EXECUTE [pfSyncIMSAcCusShipToAddressAddNewUpdateExists] @ID, @CustomerID, @ItemDisplaySeq, @Address1, @Address2, @Address3, @Address4, @Phone1, @Phone2, @Fax, @Contact1, @Contact2, @Attention, @CreateBy, @CreateDate, @EditBy, @EditDate, @Stamp ";

        // A null list sends nothing to the procedure, and an empty list has the same effect; after
        // the preceding delete the customer is then left without ship-to addresses.
        if(shippingAddresses != null)
        {
            // Each call is awaited before the next, since one SqlConnection is used here to run
            // one command at a time.
            foreach (Address address in shippingAddresses)
            {
                // A fresh GUID per address, so no two addresses in one request share an ID and no
                // ID comes from the request.
                string NewID = Guid.NewGuid().ToString();

                // CreateBy and EditBy are a fixed literal, unlike the user ID that UpdateCustomer
                // writes, and both dates use the same UTC plus eight hours shift. Stamp uses a
                // post-increment: the procedure receives the address's current value, for example
                // 3, and only the in-memory Address object then holds 4.
                var queryResult = await connection.ExecuteAsync(Query,
                            new
                            {
                                ID = NewID,
                                CustomerID = CustomerID,
                                ItemDisplaySeq = address.ItemDisplaySeq,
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
                                CreateBy = "GalsaRoWeb",
                                CreateDate = DateTime.UtcNow.AddHours(8),
                                EditBy = "GalsaRoWeb",
                                EditDate = DateTime.UtcNow.AddHours(8),
                                Stamp = (int)address.Stamp++
                            }, transaction);
            }
        }

    }
}
