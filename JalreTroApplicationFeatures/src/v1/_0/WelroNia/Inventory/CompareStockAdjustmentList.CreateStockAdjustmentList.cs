/*
 * Stores stock adjustment documents for a connection in the AcWelroNiaStockAdjustmentM and
 * AcWelroNiaStockAdjustmentD tables, and declares the request and line shapes, a comparison row
 * shape and a validator for a compare request. The handler first asks the setup service whether
 * the connection is configured. That answer supplies the database connection string, the location
 * given to every document, the company ID, the retry settings and the success message. On one SQL
 * connection, each document whose master ID is not yet stored is written as a master row plus its
 * lines in its own transaction. Any exception is logged with the sync and queue GUIDs and returned
 * as an error envelope instead of being rethrown.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.Data.SqlClient;
using JalreTro.Application.Common.Constants.FeatureName;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Models.WelroNia;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using System;
using System.Collections.Generic;
using System.Data;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Linq.Expressions;
using JalreTro.Application.Common.Extensions;
using JalreTro.Domain.Entities.WelroNia;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    /// <summary>
    /// One comparison row for a single adjustment line, with the ERP value and the GalsaRo value
    /// side by side for department, stock, unit, quantity and type.
    /// </summary>
    public class ExecCompareResponseStockAdjustment
    {
        public string DocumentDID { get; set; }
        public string DocumentMID { get; set; }
        public DateTime DocumentDate { get; set; }
        public string ERP_StockDepartmentID { get; set; }
        public string GalsaRo_StockDepartmentID { get; set; }
        public string ERP_StockID { get; set; }
        public string GalsaRo_StockID { get; set; }
        public string ERP_UOM { get; set; }
        public string GalsaRo_UOM { get; set; }

        public decimal ERP_Quantity { get; set; } = 0m;
        public decimal GalsaRo_Quantity { get; set; } = 0m;
        public decimal QuantityDifference { get; set; } = 0m;
        public string ERP_TypeID { get; set; }
        public string GalsaRo_TypeID { get; set; }
        public bool IsPendingApproval { get; set; } = false;
        public int ItemNo { get; set; } = 0;

        /// <summary>
        /// The three flags are "Y"/other strings rather than bools, and each starts as "Y", so a
        /// row counts as missing or mismatched until something sets the flag to another value.
        /// </summary>
        public string IsMissingInGalsaRo { get; set; } = "Y";
        public string IsQuantityMismatch { get; set; } = "Y";
        public string IsTypeMismatch { get; set; } = "Y";
    }

    /// <summary>
    /// Checks a compare request before it is handled: ConnectionID, StartDate and EndDate must each
    /// be non-empty.
    /// </summary>
    public class CompareStockAdjustmentListCommandValidator : AbstractValidator<CompareStockAdjustmentListCommand>
    {
        public CompareStockAdjustmentListCommandValidator()
        {
            // CascadeMode.Stop ends a property's rule chain at its first failure, so each property
            // reports at most one message, built by inserting the field's resource label into the
            // shared "is required" text.
            RuleFor(v => v.ConnectionID)
            .Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

            RuleFor(v => v.StartDate)
            .Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_StartDate)));

            RuleFor(v => v.EndDate)
            .Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_EndDate)));
        }
    }

    /// <summary>
    /// Request to store a batch of stock adjustment documents under one connection and terminal;
    /// the handler returns the sync envelope.
    /// </summary>
    public class CreateStockAdjustmentListCommand : IRequest<Envelope<SyncResponseWelroNia>>
    {
        public string ConnectionID { get; set; }
        public string TerminalID { get; set; }
        public List<CreateStockAdjustment> StockAdjustmentList { get; set; }
    }

    /// <summary>
    /// Header of one adjustment document as sent in the request. The handler replaces LocationID
    /// with the configured location before saving.
    /// </summary>
    public class CreateStockAdjustment
    {
        public string DocumentMID { get; set; }
        public DateTime DocumentDate { get; set; }
        public string LocationID { get; set; }
        public int Status { get; set; }
        public string Remark { get; set; }

        public bool IsPendingApproval { get; set; } = false;
        /// <summary>
        /// Keeps "NA_LEVEL2" unless the request sets another department, and it is stored as sent.
        /// </summary>
        public string StockDepartmentID { get; set; } = "NA_LEVEL2";

        /// <summary>
        /// TotalItem is taken as sent, not counted from StockAdjustmentDList. The stored value is
        /// what the existence check later reads back as the document's item total.
        /// </summary>
        public int TotalItem { get; set; } = 0;
        public List<CreateStockAdjustmentD> StockAdjustmentDList { get; set; } = new List<CreateStockAdjustmentD>();
        public DateTime CreatedOn { get; set; }
    }

    /// <summary>
    /// One line of an adjustment document. It is saved with its parent's DocumentMID as the link to
    /// the master row.
    /// </summary>
    public class CreateStockAdjustmentD
    {
        public string DocumentDID { get; set; }
        public string StockID { get; set; }
        public string UnitID { get; set; }
        /// <summary>
        /// These quantities are summed per document to give the expected total quantity passed to
        /// the existence check.
        /// </summary>
        public decimal Quantity { get; set; } = 0m;
        public string AcAdjustmentTypeID { get; set; }
        public string AcDYMAdjustmentTypeDesc { get; set; }
        public string AcDYMAdjustmentType { get; set; }
        public int AcDYMAdjustmentTypeFactor { get; set; }
        public int ItemNo { get; set; } = 0;
        public string Remark { get; set; }
        public DateTime CreatedOn { get; set; }
    }

    /// <summary>
    /// Handles CreateStockAdjustmentListCommand. It uses the setup service for configuration and
    /// plain SqlClient commands for the writes, and it records failures through the exception log
    /// service.
    /// </summary>
    public class CreateStockAdjustmentListHandler : IRequestHandler<CreateStockAdjustmentListCommand, Envelope<SyncResponseWelroNia>>
    {
        private readonly IHttpContextAccessor _httpContextAccessor;
        private readonly IWelroNiaService _welroNiaService;
        private readonly Microsoft.Extensions.Configuration.IConfiguration _configuration;
        private readonly ExceptionLogService _exceptionLogService;

        public CreateStockAdjustmentListHandler(IHttpContextAccessor httpContextAccessor,
            IApplicationDbContext dbContext,
            IWelroNiaService welroNiaService,
            JalreTro.Application.Common.Contracts.Infrastructure.Logging.IAuditService auditService,
            Microsoft.Extensions.Configuration.IConfiguration configuration,
            ExceptionLogService exceptionLogService
            )
        {
            _httpContextAccessor = httpContextAccessor;
            _welroNiaService = welroNiaService;
            _configuration = configuration;
            _exceptionLogService = exceptionLogService;
        }

        /// <summary>
        /// SyncGUID and QueueGUID are made once per call and go back in the payload and into the
        /// exception log. If setup fails, the error payload carries only SyncGUID.
        /// </summary>
        public async Task<Envelope<SyncResponseWelroNia>> Handle(CreateStockAdjustmentListCommand request, CancellationToken cancellationToken)
        {
            string TraceId = _httpContextAccessor.HttpContext?.TraceIdentifier ?? Guid.NewGuid().ToString();
            CheckWelroNiaSetupResponse response1 = new CheckWelroNiaSetupResponse();
            SyncResponseWelroNia response = new SyncResponseWelroNia();
            string SyncGUID = Guid.NewGuid().ToString();
            string QueueGUID = Guid.NewGuid().ToString();

            try
            {

                // Everything after this depends on the setup answer: the connection string, the
                // location, the company ID, the retry settings and the success message.
                response1 = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID });
                if (!response1.IsWelroNiaSetup)
                {
                    var result1 = Envelope<SyncResponseWelroNia>.Result.Error(response1.Message);
                    result1.Payload = new SyncResponseWelroNia
                    {
                        SyncGUID = SyncGUID
                    };
                    return result1;                    
                }

                // Each document's LocationID is overwritten with the configured location before
                // saving. A null StockAdjustmentList throws here and ends in the catch branch.
                foreach (var doc in request.StockAdjustmentList)
                {
                    doc.LocationID = response1.GalsaroStockAdjustmentConfig.AcDYMLocationID;
                }

                // The response is filled before any row is written, so the catch branch returns
                // these values as the error payload if a write fails.
                response.Status = true;
                response.RetryHours = response1.GalsaroStockAdjustmentConfig.AcDYM_RetryHours;
                response.RetryMinutes = response1.GalsaroStockAdjustmentConfig.AcDYM_RetryMinutes;
                response.RetryCount = response1.GalsaroStockAdjustmentConfig.AcDYM_RetryCount;
                response.SyncGUID = SyncGUID;
                response.QueueGUID = QueueGUID;

                // Each document not stored yet is written with its lines on one transaction; one
                // already stored is left as it is.
                using (var connection = new SqlConnection(response1.ConnectionString))
                {
                    // One open connection serves every document. An empty list opens and closes it
                    // without writing anything and still returns Ok.
                    await connection.OpenAsync(cancellationToken);
                    foreach (var doc in request.StockAdjustmentList)
                    {
                        // Only Exists decides a skip; the item and quantity totals are passed but
                        // not compared here. The check runs before BeginTransaction because
                        // SqlClient rejects a command without the transaction while one is pending
                        // on the connection. If a request repeats a DocumentMID, the second copy
                        // is skipped, since the first was already committed.
                        if ((await CheckExistingDocumentWithTotals(connection, doc.DocumentMID, doc.TotalItem, doc.StockAdjustmentDList.Sum(d => d.Quantity))).Exists)
                            continue;
                        // The transaction lasts one loop pass. If an insert throws before the
                        // commit, disposing it rolls back that document alone, while documents
                        // committed earlier stay stored. A rerun then skips those documents as
                        // existing.
                        using var transaction = connection.BeginTransaction();
                        // PostMID is stored as an empty string, and CreatedBy is the current
                        // user's ID for the master and for every line.
                        await InsertStockAdjustmentMaster(connection, transaction, new AcWelroNiaStockAdjustmentM { AcWelroNiaStockAdjustmentMID = doc.DocumentMID, DocumentDate = doc.DocumentDate, Status = doc.Status, AcDYMCompanyID = response1.CurrentConnection.AcDYMCompanyID, AcWelroNiaConnectionID = request.ConnectionID, AcDYMLocationID = doc.LocationID, AcWelroNiaTerminalID = request.TerminalID, Remark = doc.Remark, TotalItem = doc.TotalItem, IsPendingApproval = doc.IsPendingApproval, AcDYMStockDepartmentID = doc.StockDepartmentID, PostMID = "", CreatedOn = doc.CreatedOn, CreatedBy = _httpContextAccessor.GetUserId() });
                        foreach (var d in doc.StockAdjustmentDList)
                            await InsertStockAdjustmentDetail(connection, transaction, new AcWelroNiaStockAdjustmentD { AcWelroNiaStockAdjustmentDID = d.DocumentDID, AcWelroNiaStockAdjustmentMID = doc.DocumentMID, AcDYMStockID = d.StockID, AcDYMUOMID = d.UnitID, Quantity = d.Quantity, AcDYMAdjustmentTypeID = d.AcAdjustmentTypeID, AcDYMAdjustmentTypeDesc = d.AcDYMAdjustmentTypeDesc, AcDYMAdjustmentType = d.AcDYMAdjustmentType, AcDYMAdjustmentTypeFactor = d.AcDYMAdjustmentTypeFactor, ItemNo = d.ItemNo, Remark = d.Remark, CreatedOn = d.CreatedOn, CreatedBy = _httpContextAccessor.GetUserId() });
                        // Committing per document means a later failure never undoes earlier
                        // documents in the same request.
                        await transaction.CommitAsync(cancellationToken);
                    }
                }

                // The success message comes from the stock adjustment config rather than a fixed
                // resource string.
                var result = Envelope<SyncResponseWelroNia>.Result.Ok(response1.GalsaroStockAdjustmentConfig.AcDYM_GalsaRoStockAdjustSuccessData);
                result.Payload = response;
                return result;
            }
            catch (Exception ex)
            {
                // The log entry ties the failure to the connection, the terminal and both GUIDs,
                // so it can be matched to the payload returned below.
                await _exceptionLogService.LogExceptionAsync(
                    ex,
                    featureName: AppFeatures.CreateStockAdjustment,
                    errorSource: "CreateStockAdjustmentListHandler.Handle",
                    connectionId: request.ConnectionID,
                    terminalId: request.TerminalID,
                    additionalData: new { SyncGUID = SyncGUID, QueueGUID = QueueGUID }
                );

                // The message comes from the setup answer, and the payload is the response as
                // filled so far. If the failure came after setup, it already carries Status true
                // and the retry settings.
                var result = Envelope<SyncResponseWelroNia>.Result.Error(response1.Message);
                result.Payload = response;
                return result;
            }
        }

        /// <summary>
        /// Looks up a stored master by its ID and returns its item total, the sum of its line
        /// quantities and its PostMID, plus whether both totals equal the expected ones. With no
        /// master row it returns Exists false and zeros.
        /// </summary>
        private async Task<(bool Exists, bool IsMatching, decimal ExistingTotalItems, decimal ExistingTotalQuantity, string ExistingPostID)> CheckExistingDocumentWithTotals(SqlConnection connection, string documentMID,
        decimal expectedTotalItems, decimal expectedTotalQuantity)
        {
            try
            {
                // The LEFT JOIN keeps a master that has no lines, and ISNULL turns its empty sum
                // into 0. Grouping by the master columns gives one row per master ID. Example:
                // TotalItem 3 with line quantities 2, 5 and -1 gives TotalQuantity 6, so expected
                // totals 3 and 6 make IsMatching true.
                using (var command = new SqlCommand(@"
                SELECT M.TotalItem, ISNULL(SUM(d.Quantity), 0) as TotalQuantity, M.PostMID
                FROM AcWelroNiaStockAdjustmentM M
                LEFT JOIN AcWelroNiaStockAdjustmentD D ON M.AcWelroNiaStockAdjustmentMID = D.AcWelroNiaStockAdjustmentMID
                WHERE M.AcWelroNiaStockAdjustmentMID = @DocumentMID
                GROUP BY M.TotalItem, M.PostMID", connection))
                {
                    command.Parameters.AddWithValue("@DocumentMID", documentMID);

                    using (var reader = await command.ExecuteReaderAsync())
                    {
                        if (await reader.ReadAsync())
                        {
                            // Both totals are read as decimal so they compare directly with the
                            // expected values. The int TotalItem from the caller widens to decimal
                            // on the way in.
                            decimal existingTotalItems = reader.IsDBNull("TotalItem") ? 0 : Convert.ToDecimal(reader["TotalItem"]);
                            decimal existingTotalQuantity = reader.IsDBNull("TotalQuantity") ? 0 : Convert.ToDecimal(reader["TotalQuantity"]);
                            string postID = reader.IsDBNull("PostMID") ? "" : reader.GetString("PostMID");

                            // Both totals must match exactly; a quantity off by 0.001 makes the
                            // result false.
                            bool isMatching = existingTotalItems == expectedTotalItems &&
                                           existingTotalQuantity == expectedTotalQuantity;

                            return (true, isMatching, existingTotalItems, existingTotalQuantity, postID);
                        }
                    }
                }
                // Reached when the query returns no row, meaning no master with this ID is stored.
                return (false, false, 0, 0, "");
            }
            catch
            {
                // Any exception, including a failed connection or query, is passed on to the
                // caller, so it is not mistaken for a missing document.
                throw;
            }
        }

        /// <summary>
        /// Inserts one master row on the caller's connection and transaction, so it commits or
        /// rolls back together with that document's lines.
        /// </summary>
        private async Task InsertStockAdjustmentMaster(SqlConnection connection, SqlTransaction transaction, AcWelroNiaStockAdjustmentM newMItem)
        {
            using (var command = new SqlCommand(@"INSERT INTO AcWelroNiaStockAdjustmentM (AcWelroNiaStockAdjustmentMID, DocumentDate, Status, AcDYMCompanyID, AcWelroNiaConnectionID, AcDYMLocationID, AcWelroNiaTerminalID, Remark, TotalItem, IsPendingApproval, AcDYMStockDepartmentID, PostMID, CreatedOn, CreatedBy ) 
        VALUES (@DocumentMID, @DocumentDate, @Status, @CompanyID, @ConnectionID, @LocationID, @TerminalID, @Remark, @TotalItem, @IsPendingApproval, @StockDepartmentID, @PostDocumentNo, @CreatedOn, @CreatedBy )", connection, transaction))
            {
                command.Parameters.AddWithValue("@DocumentMID", newMItem.AcWelroNiaStockAdjustmentMID);
                command.Parameters.AddWithValue("@DocumentDate", newMItem.DocumentDate);
                command.Parameters.AddWithValue("@Status", newMItem.Status);
                command.Parameters.AddWithValue("@CompanyID", newMItem.AcDYMCompanyID);
                command.Parameters.AddWithValue("@ConnectionID", newMItem.AcWelroNiaConnectionID);
                command.Parameters.AddWithValue("@LocationID", newMItem.AcDYMLocationID);
                command.Parameters.AddWithValue("@TerminalID", newMItem.AcWelroNiaTerminalID);
                // A null Remark is sent as DBNull so the column gets SQL NULL. Other values are
                // passed as they are.
                command.Parameters.AddWithValue("@Remark", (object)newMItem.Remark ?? DBNull.Value);
                command.Parameters.AddWithValue("@TotalItem", newMItem.TotalItem);
                command.Parameters.AddWithValue("@IsPendingApproval", newMItem.IsPendingApproval);
                command.Parameters.AddWithValue("@StockDepartmentID", newMItem.AcDYMStockDepartmentID);
                command.Parameters.AddWithValue("@PostDocumentNo", newMItem.PostMID);
                command.Parameters.AddWithValue("@CreatedOn", newMItem.CreatedOn);
                command.Parameters.AddWithValue("@CreatedBy", newMItem.CreatedBy);
                // CommandTimeout is in seconds, so each insert may run up to 500 seconds before
                // SqlClient gives up.
                command.CommandTimeout = 500;
                await command.ExecuteNonQueryAsync();
            }
        }

        /// <summary>
        /// Inserts one line row. Its fields are mapped one to one from the entity, and the
        /// adjustment type ID, description, type and factor are copied as sent with the request.
        /// </summary>
        private async Task InsertStockAdjustmentDetail(SqlConnection connection, SqlTransaction transaction, AcWelroNiaStockAdjustmentD newDItem)
        {
            // Each line is linked to its master through AcWelroNiaStockAdjustmentMID. It is
            // written on the same transaction as the master insert.
            using (var command = new SqlCommand(@"INSERT INTO AcWelroNiaStockAdjustmentD (AcWelroNiaStockAdjustmentDID, AcWelroNiaStockAdjustmentMID, AcDYMStockID, AcDYMUOMID, Quantity, AcDYMAdjustmentTypeID, AcDYMAdjustmentTypeDesc, AcDYMAdjustmentType, AcDYMAdjustmentTypeFactor, ItemNo, Remark, CreatedOn, CreatedBy) 
        VALUES (@DocumentDID, @DocumentMID, @StockID, @UnitID, @Quantity, @AcAdjustmentTypeID, @AcAdjustmentTypeDesc, @AcAdjustmentType, @AcAdjustmentTypefactor, @ItemNo, @Remark, @CreatedOn, @CreatedBy)", connection, transaction))
            {
                command.Parameters.AddWithValue("@DocumentDID", newDItem.AcWelroNiaStockAdjustmentDID);
                command.Parameters.AddWithValue("@DocumentMID", newDItem.AcWelroNiaStockAdjustmentMID);
                command.Parameters.AddWithValue("@StockID", newDItem.AcDYMStockID);
                command.Parameters.AddWithValue("@UnitID", newDItem.AcDYMUOMID);
                command.Parameters.AddWithValue("@Quantity", newDItem.Quantity);
                command.Parameters.AddWithValue("@AcAdjustmentTypeID", newDItem.AcDYMAdjustmentTypeID);
                command.Parameters.AddWithValue("@AcAdjustmentTypeDesc", newDItem.AcDYMAdjustmentTypeDesc);
                command.Parameters.AddWithValue("@AcAdjustmentType", newDItem.AcDYMAdjustmentType);
                command.Parameters.AddWithValue("@AcAdjustmentTypeFactor", newDItem.AcDYMAdjustmentTypeFactor);
                command.Parameters.AddWithValue("@ItemNo", newDItem.ItemNo);
                // Like the master insert, only Remark is converted from null to DBNull.
                command.Parameters.AddWithValue("@Remark", (object)newDItem.Remark ?? DBNull.Value);
                command.Parameters.AddWithValue("@CreatedOn", newDItem.CreatedOn);
                command.Parameters.AddWithValue("@CreatedBy", newDItem.CreatedBy);
                // The same 500-second limit as the master insert applies to each line, and each
                // line is its own round trip.
                command.CommandTimeout = 500;
                await command.ExecuteNonQueryAsync();
            }
        }

    }
}
