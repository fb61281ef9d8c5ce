/*
 * Loads one stock adjustment document, its header and its lines, for a connection and returns it
 * inside an Envelope. The handler first asks IWelroNiaService whether setup is done. If it is not,
 * the handler returns Ok with the setup result and an empty StockAdjustmentERP. If setup exists
 * but no current connection comes back, it returns BadRequest. Otherwise it reads the connection
 * settings, all users, the header and the lines, and hands them to
 * StockAdjustmentERP.MapFromEntity, which maps each line through
 * StockAdjustmentDERP.MapFromEntity. Any exception becomes a ServerError that carries only the
 * exception message.
 */
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Domain.Entities.WelroNia;
using System;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;
using Newtonsoft.Json.Linq;
using JalreTro.AppResources;
using Microsoft.Extensions.Configuration;
using JalreTro.Domain.Entities.Identity;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    /// <summary>
    /// MediatR handler for GetStockAdjustmentQuery; it reads through the EF context and the
    /// WelroNia service, both set once in the constructor.
    /// </summary>
    public class GetStockAdjustmentHandler : IRequestHandler<GetStockAdjustmentQuery, Envelope<GetStockAdjustmentResponse>>
    {
        private readonly IApplicationDbContext _dbContext;
        private readonly IWelroNiaService _welroNiaService;

        public GetStockAdjustmentHandler(IApplicationDbContext dbContext, IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
        {
            _dbContext = dbContext;
            _welroNiaService = welroNiaService;
        }

        public async Task<Envelope<GetStockAdjustmentResponse>> Handle(GetStockAdjustmentQuery request, CancellationToken cancellationToken)
        {
            ObjectHelper objectHelper = new ObjectHelper();

            try
            {
                // PreProcess: check WelroNia setup --------------------------------------------------------------------
                CheckWelroNiaSetupResponse checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand()
                {
                    ConnectionID = request.ConnectionID
                });
                // A missing setup is not reported as an error: the result is Ok with an empty
                // document, so callers have to read CheckWelroNiaSetup.IsWelroNiaSetup before they
                // trust StockAdjustment.
                if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
                {
                    return Envelope<GetStockAdjustmentResponse>.Result.Ok(new GetStockAdjustmentResponse()
                    {
                        CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                        StockAdjustment = new StockAdjustmentERP()
                    });
                }

                // Every later query filters on CurrentConnection.AcWelroNiaConnectionID, so a null
                // connection stops the handler here with BadRequest instead of throwing on the
                // dereference below.
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<GetStockAdjustmentResponse>.Result.BadRequest(String.Format(JalreTro.AppResources.Resource.Item_NotFound, JalreTro.AppResources.Resource.WelroNia_DBConnection), false);
                }

                // Process ---------------------------------------------------------------------------------------------
                AcWelroNiaSysSettings connectionSettings = await _dbContext.AcWelroNiaSysSettings
                    .Where(x => x.AcWelroNiaConnectionID == checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID)
                    .FirstOrDefaultAsync();

                // Stock-department control stays false when the connection has no settings row;
                // with no ordering applied, the first row returned is the one used.
                bool isEnableStockDepartmentControl = false;
                if (connectionSettings != null) {
                    isEnableStockDepartmentControl = connectionSettings.IsEnableStockControlByStockDepartment;
                }

                // Every user is loaded so that MapFromEntity can resolve the CreatedBy and
                // ModifiedBy IDs to full names in memory; the cost grows with the Users table.
                List<ApplicationUser> dbUserList = await _dbContext.Users
                    .ToListAsync();

                // The header must match both the resolved connection and DocumentMID, so a
                // document ID that belongs to another connection is reported as not found.
                var dbStockAdjustmentM = await _dbContext.AcWelroNiaStockAdjustmentM.Where(c => c.AcWelroNiaConnectionID == checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID && c.AcWelroNiaStockAdjustmentMID == request.DocumentMID).FirstOrDefaultAsync();         
                if(dbStockAdjustmentM == null)
                {
                    return Envelope<GetStockAdjustmentResponse>.Result.BadRequest(String.Format(JalreTro.AppResources.Resource.Item_NotFound, JalreTro.AppResources.Resource.WelroNia_StockAdjustment), false); ;                
                }

                // Lines are filtered only by DocumentMID, because the header lookup above has
                // already tied that ID to the current connection; an empty list is accepted and
                // flows into the mapping.
                var dbStockAdjustmentDList = await _dbContext.AcWelroNiaStockAdjustmentD.Where(c => c.AcWelroNiaStockAdjustmentMID == request.DocumentMID).ToListAsync();

                // The connection-level stock-department flag is copied onto the document model
                // here; the list handler does not pass it.
                StockAdjustmentERP processStockAdjustment = StockAdjustmentERP.MapFromEntity(dbStockAdjustmentM, dbStockAdjustmentDList, dbUserList, isEnableStockDepartmentControl);

                GetStockAdjustmentResponse response = new GetStockAdjustmentResponse()
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    StockAdjustment = processStockAdjustment
                };

                return Envelope<GetStockAdjustmentResponse>.Result.Ok(response);
            }
            catch (Exception ex)
            {
                // Any failure in the setup check, the queries or the mapping ends here, and only
                // ex.Message is returned in the ServerError.
                return Envelope<GetStockAdjustmentResponse>.Result.ServerError(ex.Message, false);
            }
        }
    }

    /// <summary>
    /// DocumentMID must equal the AcWelroNiaStockAdjustmentMID of a header under the connection
    /// that the setup check resolves from ConnectionID.
    /// </summary>
    public class GetStockAdjustmentQuery : IRequest<Envelope<GetStockAdjustmentResponse>>
    {
        public string ConnectionID { get; set; }

        public string DocumentMID { get; set; }
    }

    public class GetStockAdjustmentResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }

        public StockAdjustmentERP StockAdjustment { get; set; }
    }

    /// <summary>
    /// Header view model shared by both handlers; the single-document handler fills
    /// StockAdjustmentDList, while the list handler always maps with an empty line list.
    /// </summary>
    public class StockAdjustmentERP
    {
        public string DocumentMID { get; set; }
        public DateTime DocumentDate { get; set; }
        public bool IsPendingApproval { get; set; } = false;

        public bool IsEnableStockDepartmentControl { get; set; } = false;

        public int Status { get; set; }

        public string ConnectionID { get; set; }

        public string CompanyID { get; set; }

        public string TerminalID { get; set; }

        public string LocationID { get; set; }
        /// <summary>
        /// The defaults "NA_LEVEL2" and "-" last only for objects built without MapFromEntity,
        /// which overwrites StockDepartmentID, CreatedBy and ModifiedBy from the entity, and
        /// ModifiedBy can become null there.
        /// </summary>
        public string StockDepartmentID { get; set; } = "NA_LEVEL2";

        public string? Remark { get; set; }

        public int TotalItem { get; set; } = 0;

        public bool IsTotalItemMatch { get; set; } = false;

        public DateTime? PostDate { get; set; }

        public string? PostDocumentNo { get; set; }

        public bool IsSyncedToGalsaro { get; set; } = false;

        public string ConcurrencyStamp { get; set; }

        public string CreatedBy { get; set; } = "-";
        public string CreatedByName { get; set; } = "-";

        public DateTime CreatedOn { get; set; }

        public string ModifiedBy { get; set; } = "-";
        public string ModifiedByName { get; set; } = "-";

        public DateTime? ModifiedOn { get; set; }

        /// <summary>
        /// Starts as an empty list rather than null, so callers can enumerate it without a null
        /// check.
        /// </summary>
        public List<StockAdjustmentDERP> StockAdjustmentDList { get; set; } = new List<StockAdjustmentDERP>();
        /// <summary>
        /// IsTotalItemMatch compares the header's TotalItem with the number of lines passed in. For
        /// example, TotalItem 3 with two lines gives false. IsSyncedToGalsaro needs both a PostDate
        /// and a non-empty PostMID. User IDs are matched case-insensitively through ToLower. No
        /// match, or a null ModifiedBy, gives "-".
        /// </summary>
        public static StockAdjustmentERP MapFromEntity(AcWelroNiaStockAdjustmentM documentM, List<AcWelroNiaStockAdjustmentD> list, List<ApplicationUser> userList, bool isEnableStockDepartmentControl = false)
        {
            // Each name lookup takes the FullName of the first matching user, and a matched user
            // whose FullName is null also gives "-". The ModifiedByName ternary reads as
            // ModifiedBy == null ? "-" : (lookup ?? "-").
            return new StockAdjustmentERP
            {
                DocumentMID = documentM.AcWelroNiaStockAdjustmentMID,
                DocumentDate = documentM.DocumentDate,
                IsPendingApproval = documentM.IsPendingApproval,
                IsEnableStockDepartmentControl = isEnableStockDepartmentControl,
                Status = documentM.Status,
                ConnectionID = documentM.AcWelroNiaConnectionID,
                CompanyID = documentM.AcDYMCompanyID,
                TerminalID = documentM.AcWelroNiaTerminalID,
                LocationID = documentM.AcDYMLocationID,
                StockDepartmentID = documentM.AcDYMStockDepartmentID,
                Remark = documentM.Remark,
                PostDate = documentM.PostDate,
                PostDocumentNo = documentM.PostMID,
                TotalItem = documentM.TotalItem,
                IsTotalItemMatch = (documentM.TotalItem == list.Count),
                IsSyncedToGalsaro = (documentM.PostDate != null && !String.IsNullOrEmpty(documentM.PostMID)),
                ConcurrencyStamp = documentM.ConcurrencyStamp,
                StockAdjustmentDList = list.Select(x => StockAdjustmentDERP.MapFromEntity(x)).ToList(),

                CreatedBy = documentM.CreatedBy,
                CreatedByName = userList.Where(x => x.Id.ToLower() == documentM.CreatedBy.ToLower()).Select(x => x.FullName).FirstOrDefault() ?? "-",
                CreatedOn = documentM.CreatedOn,

                ModifiedBy = documentM.ModifiedBy,
                ModifiedByName = documentM.ModifiedBy == null ? "-" : userList.Where(x => x.Id.ToLower() == documentM.ModifiedBy.ToLower()).Select(x => x.FullName).FirstOrDefault() ?? "-",
                ModifiedOn = documentM.ModifiedOn,        
            };
        }
    }

    /// <summary>
    /// Line view model. MapFromEntity copies each field one to one, renaming AcDYMStockID to
    /// StockID, AcDYMUOMID to UnitID and AcDYMAdjustmentTypeID to AcAdjustmentTypeID.
    /// </summary>
    public class StockAdjustmentDERP
    {
        public string DocumentDID { get; set; }

        public string DocumentMID { get; set; }

        public int ItemNo { get; set; } = 0;

        public string StockID { get; set; }
     
        public string UnitID { get; set; }
       
        /// <summary>
        /// Quantity is a plain wrapper over this backing field, which starts at zero; the setter
        /// applies no rounding or checks.
        /// </summary>
        private decimal _Quantity = decimal.Zero;
        public decimal Quantity
        {
            get { return _Quantity; }
            set {_Quantity = value; }
        }

        public string? AcAdjustmentTypeID { get; set; }

        public string? AcDYMAdjustmentTypeDesc { get; set; }

        public string? AcDYMAdjustmentType { get; set; }

        public int AcDYMAdjustmentTypeFactor { get; set; }

        public string? Remark { get; set; }

        public DateTime? PostDate { get; set; }

        public string ConcurrencyStamp { get; set; }

        /// <summary>
        /// The caller passes each row of the list loaded from the database, so documentD is one
        /// entity per line and ItemNo keeps the order stored there.
        /// </summary>
        public static StockAdjustmentDERP MapFromEntity(AcWelroNiaStockAdjustmentD documentD)
        {
            return new StockAdjustmentDERP
            {
                DocumentMID = documentD.AcWelroNiaStockAdjustmentMID,
                DocumentDID = documentD.AcWelroNiaStockAdjustmentDID,
                StockID = documentD.AcDYMStockID,
                UnitID = documentD.AcDYMUOMID,
                Quantity = documentD.Quantity,
                AcAdjustmentTypeID = documentD.AcDYMAdjustmentTypeID,
                AcDYMAdjustmentTypeDesc = documentD.AcDYMAdjustmentTypeDesc,
                AcDYMAdjustmentType = documentD.AcDYMAdjustmentType,
                AcDYMAdjustmentTypeFactor = documentD.AcDYMAdjustmentTypeFactor,
                ItemNo = documentD.ItemNo,
                Remark = documentD.Remark,
                PostDate = documentD.PostDate,
                ConcurrencyStamp = documentD.ConcurrencyStamp 
            };
        }
    }
}
