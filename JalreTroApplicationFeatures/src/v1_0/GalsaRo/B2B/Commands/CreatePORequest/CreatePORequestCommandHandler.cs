/*
 * Creates a purchase-order approval request in a tenant's ERP database. The handler first finds
 * the AcGalsaroConfigurations row matching the tenant and configuration ids, then prices and
 * numbers the detail lines and sets the audit fields in memory, so no ERP database work starts
 * until every line is ready. It then opens a SqlConnection on the configuration's decoded
 * connection string, refuses a master id that already exists, and inserts the master and each line
 * inside one transaction, rolling back on any exception. InsertSql builds each INSERT statement
 * from the row object's properties.
 */
using Dapper;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using System.Transactions;

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Commands.CreatePORequest
{
    /// <summary>
    /// Prices each line with DoCalculation, totals the header with UpdateOrderTotals, then writes
    /// the purchase-order approval request (AcApprovalSupPurchaseOrderM and its lines) into the
    /// tenant's ERP database in one transaction.
    /// </summary>
    public class CreatePORequestCommandHandler : IRequestHandler<CreatePORequestCommand, Envelope<CreatePORequestResponse>>
    {
        private readonly IApplicationDbContext _dbContext;

        public CreatePORequestCommandHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        public async Task<Envelope<CreatePORequestResponse>> Handle(CreatePORequestCommand request, CancellationToken cancellationToken)
        {
            // Both ids are compared as upper-case strings, so the match ignores case; when nothing
            // matches, BadRequest is returned before any line is priced.
            var galsaroConfig = await _dbContext.AcGalsaroConfigurations
                .Where(dc => dc.TenantID.ToString().ToUpper() == request.ERPTenantID.ToUpper()
                   && dc.ID.ToString().ToUpper() == request.GalsaroConfigurationsID.ToUpper()).FirstOrDefaultAsync(cancellationToken);
            if (galsaroConfig == null)
                return Envelope<CreatePORequestResponse>.Result.BadRequest(Resource.APIError_TenantNotFound, false);

            var master = request.PORequestMaster;
            // A missing master or an empty master id stops here, because every line copies this
            // id.
            if (master == null || string.IsNullOrEmpty(master.AcApprovalSupPurchaseOrderMID))
                return Envelope<CreatePORequestResponse>.Result.BadRequest(string.Format(Resource.Item_IsRequired, nameof(AcApprovalSupPurchaseOrderM.AcApprovalSupPurchaseOrderMID)), false);

            var details = new List<AcApprovalSupPurchaseOrderD>();
            int itemNo = 1;
            // A null detail list counts as empty, which still inserts a master with no lines.
            foreach (var detail in request.PORequestDetailList ?? new List<AcApprovalSupPurchaseOrderD>())
            {
                // The line stored is the object DoCalculation returns, which need not be the input
                // object.
                var line = await request.DoCalculation(detail);
                line.AcApprovalSupPurchaseOrderDID = Guid.NewGuid().ToString();
                line.AcApprovalSupPurchaseOrderMID = master.AcApprovalSupPurchaseOrderMID;
                // itemNo starts at 1 and both numbers take the same value; three lines get ItemNo
                // and ItemDisplaySeq 1, 2 and 3.
                line.ItemNo = itemNo;
                line.ItemDisplaySeq = itemNo++;
                // ??= fills company, location and creator from the master only where the line left
                // them null.
                line.AcCompanyID ??= master.AcCompanyID;
                line.AcLocationID ??= master.AcLocationID;
                line.CreateBy ??= master.CreateBy;
                // On new rows the edit fields mirror the create fields.
                line.CreateDate = DateTime.Now;
                line.EditBy = line.CreateBy;
                line.EditDate = line.CreateDate;
                details.Add(line);
            }
            // Runs after the loop so the totals see every priced line.
            request.UpdateOrderTotals(details);
            master.CreateDate = DateTime.Now;
            master.EditBy = master.CreateBy;
            master.EditDate = master.CreateDate;

            // A process-wide static flag; the property is supported only on Windows, hence the
            // guard.
            if (OperatingSystem.IsWindows())
            TransactionManager.ImplicitDistributedTransactions = true;
            // The stored connection string is Base64 text and is decoded before use; the
            // connection and the transaction are disposed when the method returns.
            using var connection = new SqlConnection(EncryptionService.DecodeFromBase64(galsaroConfig.GalsaroConStr));
            await connection.OpenAsync(cancellationToken);
            using var transaction = connection.BeginTransaction();
            try
            {
                // The existence check runs inside the same transaction, so the master id is tested
                // before any insert.
                var exists = await connection.QueryFirstOrDefaultAsync<int?>(
                    "SELECT 1 FROM AcApprovalSupPurchaseOrderM WHERE AcApprovalSupPurchaseOrderMID = @AcApprovalSupPurchaseOrderMID",
                    new { master.AcApprovalSupPurchaseOrderMID }, transaction);
                // Returning here leaves the transaction uncommitted; disposal rolls it back, and
                // nothing has been written yet.
                if (exists.HasValue)
                    return Envelope<CreatePORequestResponse>.Result.BadRequest(string.Format(Resource.Item_IsExist, master.AcApprovalSupPurchaseOrderMID), false);

                // The master is inserted first, then the lines in list order; Dapper binds each
                // @name to the row's property of the same name.
                await connection.ExecuteAsync(InsertSql("AcApprovalSupPurchaseOrderM", master), master, transaction);
                foreach (var line in details)
                    await connection.ExecuteAsync(InsertSql("AcApprovalSupPurchaseOrderD", line), line, transaction);

                await transaction.CommitAsync(cancellationToken);
            }
            catch (Exception ex)
            {
                // A failure in the check or in any insert undoes every row written so far, and the
                // exception message is returned as BadRequest.
                await transaction.RollbackAsync(cancellationToken);
                return Envelope<CreatePORequestResponse>.Result.BadRequest(ex.Message, false);
            }

            // DocumentFinalAmount is read from the master as UpdateOrderTotals left it.
            return Envelope<CreatePORequestResponse>.Result.Ok(new CreatePORequestResponse
            {
                AcApprovalSupPurchaseOrderMID = master.AcApprovalSupPurchaseOrderMID,
                DocumentFinalAmount = master.DocumentFinalAmount
            });
        }

        /// <summary>
        /// One column per property of the row class, which carries the table's column names. Dates
        /// left unset are left out, so the table keeps NULL for them.
        /// </summary>
        private static string InsertSql(string table, object row)
        {
            // GetProperties yields the public properties, and a boxed nullable date holding the
            // default value also counts as unset; null values stay in the list and are written as
            // NULL. Example: properties A and B plus an unset date D give INSERT INTO T (A, B)
            // VALUES (@A, @B).
            var columns = row.GetType().GetProperties()
                .Where(p => !(p.GetValue(row) is DateTime date && date == default))
                .Select(p => p.Name)
                .ToList();
            // Table and column names go into the text as given; only the values travel as
            // parameters.
            return $"INSERT INTO {table} ({string.Join(", ", columns)}) VALUES ({string.Join(", ", columns.Select(c => "@" + c))})";
        }
    }
}
