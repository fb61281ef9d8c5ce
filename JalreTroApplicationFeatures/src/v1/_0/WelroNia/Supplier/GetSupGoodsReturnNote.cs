/*
 * Loads one supplier goods return note with its detail lines and shapes it into a response model.
 * The handler first asks IWelroNiaService whether the integration is set up for the request's
 * connection. It then reads that connection's system settings, the header row matching both the
 * connection and the document ID, the detail rows for the document ID, and the full user list.
 * SupGoodsReturnNoteERP.MapFromEntity combines these into one view and resolves creator and
 * modifier IDs to display names. Every outcome, including exceptions, comes back inside an
 * Envelope rather than being thrown.
 */
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using JalreTro.Domain.Entities;
using JalreTro.Domain.Entities.Identity;
using JalreTro.Domain.Entities.WelroNia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
    public class GetSupGoodsReturnNoteHandler : IRequestHandler<GetSupGoodsReturnNoteQuery, Envelope<GetSupGoodsReturnNoteResponse>>
    {
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;
        public GetSupGoodsReturnNoteHandler(IApplicationDbContext dbContext, IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, 
            Microsoft.Extensions.Configuration.IConfiguration configuration)
        {
            _dbContext = dbContext;
            _welroNiaService = welroNiaService;
        }

        public async Task<Envelope<GetSupGoodsReturnNoteResponse>> Handle(GetSupGoodsReturnNoteQuery request, CancellationToken cancellationToken)
        {
            var objectHelper = new ObjectHelper();
            try
            {
                var checkWelroNiaSetupRequest = new CheckWelroNiaSetupCommand
                {
                    ConnectionID = request.ConnectionID
                };

                // The setup check runs before any database read, and its response is echoed in
                // every successful reply.
                CheckWelroNiaSetupResponse checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(checkWelroNiaSetupRequest);

                // An unset integration returns Ok with an empty note, so the caller can read
                // CheckWelroNiaSetup instead of handling an error.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                    return Envelope<GetSupGoodsReturnNoteResponse>.Result.Ok(new GetSupGoodsReturnNoteResponse
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        SupGoodsReturnNote = new()
                    });
                // Setup can pass and still report no current connection. That case is a BadRequest
                // with a not-found message, and all later queries depend on CurrentConnection
                // being non-null.
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                    return Envelope<GetSupGoodsReturnNoteResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));

                var connectionSettings = await _dbContext.AcWelroNiaSysSettings.Where(x => x.AcWelroNiaConnectionID == checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID).FirstOrDefaultAsync();
                // If the connection has no settings row, stock department control stays false
                // rather than failing the request.
                bool isEnableStockDepartmentControl = false;
                if (connectionSettings != null)
                {
                    isEnableStockDepartmentControl = connectionSettings.IsEnableStockControlByStockDepartment;
                }

                // The header is matched on both connection and document ID, so a document ID
                // belonging to another connection is reported as not found.
                var dbSupGoodsReturnNoteM = await _dbContext.AcWelroNiaSupGoodsReturnNoteM
                    .Where(c => c.AcWelroNiaConnectionID == checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID && c.AcWelroNiaSupGoodsReturnNoteMID == request.DocumentMID)
                    .FirstOrDefaultAsync();
                if (dbSupGoodsReturnNoteM == null)
                    return Envelope<GetSupGoodsReturnNoteResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_GReturnN));
                // Every user is loaded into memory so MapFromEntity can look up creator and
                // modifier names without further queries.
                var dbUserList = await _dbContext.Users.ToListAsync();

                // Detail rows are filtered by document ID only; the header lookup above is what
                // ties the request to the connection.
                var dbSupGoodsReturnNoteDList = await _dbContext.AcWelroNiaSupGoodsReturnNoteD
                    .Where(c => c.AcWelroNiaSupGoodsReturnNoteMID == request.DocumentMID)
                    .ToListAsync();

                // The detail rows are passed in so the mapper can build the line list and compare
                // their count with the header's TotalItem.
                SupGoodsReturnNoteERP processSupGoodsReturnNote = SupGoodsReturnNoteERP.MapFromEntity(dbSupGoodsReturnNoteM, dbSupGoodsReturnNoteDList, dbUserList, isEnableStockDepartmentControl);

                GetSupGoodsReturnNoteResponse response = new()
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    SupGoodsReturnNote = processSupGoodsReturnNote
                };
                return Envelope<GetSupGoodsReturnNoteResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Any exception, including one from the setup service call, becomes a ServerError
                // carrying only the exception message.
                return Envelope<GetSupGoodsReturnNoteResponse>.Result.ServerError(ex.Message);
            }
        }
    }
    public class GetSupGoodsReturnNoteQuery : IRequest<Envelope<GetSupGoodsReturnNoteResponse>>
    {
        public string ConnectionID { get; set; }
        public string DocumentMID { get; set; }
    }
    public class GetSupGoodsReturnNoteResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        public SupGoodsReturnNoteERP SupGoodsReturnNote { get; set; }
    }
    /// <summary>
    /// Flattened view of a goods return note header. Prefixed entity columns map to short names,
    /// and a few values are derived for display.
    /// </summary>
    public class SupGoodsReturnNoteERP
    {
        public string DocumentMID { get; set; }
        public DateTime DocumentDate { get; set; }
        public bool IsPendingApproval { get; set; } = false;
        public bool IsEnableStockDepartmentControl { get; set; } = false;
        /// <summary>
        /// This default only survives when the object is built without MapFromEntity, which always
        /// overwrites it from the entity.
        /// </summary>
        public string StockDepartmentID { get; set; } = "NA_LEVEL2";
        public int Status { get; set; }
        public string ConnectionID { get; set; }
        public string TerminalID { get; set; }
        public string LocationID { get; set; }
        public string SupplierID { get; set; }
        public string TermID { get; set; }
        public string CurrencyID { get; set; }
        private decimal _currencyRate = 0;
        public decimal CurrencyRate { get => _currencyRate; set => _currencyRate = value; }
        public string Remark { get; set; }
        public string CompanyID { get; set; }
        public int TotalItem { get; set; } = 0;
        /// <summary>
        /// Set by MapFromEntity to whether the header's TotalItem equals the number of detail rows
        /// it was given.
        /// </summary>
        public bool IsTotalItemMatch { get; set; } = false;
        public DateTime? PostDate { get; set; }
        public bool IsSyncedToGalsaro { get; set; } = false;
        public string PostDocumentNo { get; set; }
        public List<SupGoodsReturnNoteDERP> SupGoodsReturnNoteDList { get; set; } = new List<SupGoodsReturnNoteDERP>();

        /// <summary>
        /// These "-" placeholders are the values shown when no user name can be resolved.
        /// </summary>
        public string CreatedBy { get; set; } = "-";
        public string CreatedByName { get; set; } = "-";
        public string ConcurrencyStamp { get; set; }
        public DateTime CreatedOn { get; set; }
        public string ModifiedBy { get; set; } = "-";
        public string ModifiedByName { get; set; } = "-";
        public DateTime? ModifiedOn { get; set; }

        /// <summary>
        /// The caller supplies the stock department flag because it comes from connection settings,
        /// not from the note itself.
        /// </summary>
        public static SupGoodsReturnNoteERP MapFromEntity(AcWelroNiaSupGoodsReturnNoteM documentM, List<AcWelroNiaSupGoodsReturnNoteD> list, List<ApplicationUser> userList, bool isEnableStockDepartmentControl = false)
        {
            // IsSyncedToGalsaro is true only when both PostDate is set and PostMID is non-empty.
            // IsTotalItemMatch compares TotalItem with the count of the given list: TotalItem 5
            // with 5 rows gives true, while 5 with 3 rows gives false.
            SupGoodsReturnNoteERP processSupGoodsReturnNote = new()
            {
                DocumentMID = documentM.AcWelroNiaSupGoodsReturnNoteMID,
                DocumentDate = documentM.DocumentDate,

                IsPendingApproval = documentM.IsPendingApproval,
                IsEnableStockDepartmentControl = isEnableStockDepartmentControl,
                StockDepartmentID = documentM.AcDYMStockDepartmentID,

                Status = documentM.Status,
                ConnectionID = documentM.AcWelroNiaConnectionID,
                CompanyID = documentM.AcDYMCompanyID,
                TerminalID = documentM.AcWelroNiaTerminalID,
                LocationID = documentM.AcDYMLocationID,
                SupplierID = documentM.AcDYMSupplierID,
                TermID = documentM.AcDYMTermID,
                CurrencyID = documentM.AcDYMCurrencyID,
                CurrencyRate = documentM.AcDYMCurrencyRate,
                Remark = documentM.Remark,

                PostDate = documentM.PostDate,
                PostDocumentNo = documentM.PostMID,
                IsSyncedToGalsaro = documentM.PostDate is null || String.IsNullOrEmpty(documentM.PostMID) ? false : true,
                TotalItem = documentM.TotalItem,
                IsTotalItemMatch = documentM.TotalItem == list.Count,


                ConcurrencyStamp = documentM.ConcurrencyStamp,
            };

            // Each detail entity is mapped on its own, in the order the list was loaded.
            processSupGoodsReturnNote.SupGoodsReturnNoteDList = list.Select(x => SupGoodsReturnNoteDERP.MapFromEntity(x)).ToList();

            processSupGoodsReturnNote.CreatedBy = documentM.CreatedBy;
            // IDs are lowercased on both sides, so matching is case-insensitive. The first
            // matching user's FullName is used, falling back to "-" when no user matches.
            processSupGoodsReturnNote.CreatedByName = userList.Where(x => x.Id.ToLower() == documentM.CreatedBy.ToLower()).Select(x => x.FullName).FirstOrDefault() ?? "-";
            processSupGoodsReturnNote.CreatedOn = documentM.CreatedOn;
            processSupGoodsReturnNote.ModifiedBy = documentM.ModifiedBy;
            // A null ModifiedBy short-circuits to "-" before ToLower is reached. Otherwise the
            // same case-insensitive lookup as for the creator applies.
            processSupGoodsReturnNote.ModifiedByName = documentM.ModifiedBy == null ? "-" : (userList.Where(x => x.Id.ToLower() == documentM.ModifiedBy.ToLower()).Select(x => x.FullName).FirstOrDefault() ?? "-");
            processSupGoodsReturnNote.ModifiedOn = documentM.ModifiedOn;

            return processSupGoodsReturnNote;
        }
    }
}
