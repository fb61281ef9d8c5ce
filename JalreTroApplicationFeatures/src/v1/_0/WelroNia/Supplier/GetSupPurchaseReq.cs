/*
 * Loads one supplier purchase request for a MediatR query and returns it in a single response
 * object. The handler first asks IWelroNiaService whether WelroNia is set up for the given
 * connection. Only when it is, and a current connection exists, does it read that connection's
 * settings, every user, the header row matched on both connection and DocumentMID, and that
 * header's detail rows. SupPurchaseReqERP.MapFromEntity then joins these into one object, calling
 * SupPurchaseReqDERP.MapFromEntity per line and looking up creator and modifier names in the user
 * list. Every outcome, exceptions included, is returned inside an Envelope rather than thrown.
 */
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using Microsoft.Extensions.Configuration;

using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.Identity;
using JalreTro.Domain.Entities.WelroNia;
using JalreTro.Application.Features.v1_0.Shared.Functions;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

using JalreTro.Application.Common.Helpers;
using System.Linq;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;

/// <summary>
/// Returns one purchase request header with its detail lines, limited to the current WelroNia
/// connection.
/// </summary>
public class GetSupPurchaseReqHandler : IRequestHandler<GetSupPurchaseReqQuery, Envelope<GetSupPurchaseReqResponse>>
{
    private readonly IApplicationDbContext _dbContext;
    private readonly IWelroNiaService _welroNiaService;

    public GetSupPurchaseReqHandler(IApplicationDbContext dbContext, IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        _dbContext = dbContext;
        _welroNiaService = welroNiaService;
    }

    public async Task<Envelope<GetSupPurchaseReqResponse>> Handle(GetSupPurchaseReqQuery request, CancellationToken cancellationToken)
    {
        ObjectHelper objectHelper = new ObjectHelper();

        try
        {
            // The setup check runs before any database read, so a connection without WelroNia set
            // up never reaches the purchase request tables.
            var checkWelroNiaSetupCommand = new CheckWelroNiaSetupCommand { ConnectionID = request.ConnectionID };
            var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(checkWelroNiaSetupCommand);
            if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
            {
                // Not being set up is reported as Ok with an empty SupPurchaseReqERP (no lines,
                // "-" for user names), so callers must read CheckWelroNiaSetup to tell it apart
                // from a real document.
                return Envelope<GetSupPurchaseReqResponse>.Result.Ok(new GetSupPurchaseReqResponse { CheckWelroNiaSetup = checkWelroNiaSetupResponse, SupPurchaseReq = new SupPurchaseReqERP() });
            }
            else
            {
                // Set up but with no current connection is a BadRequest, because every later query
                // filters on CurrentConnection.AcWelroNiaConnectionID.
                if (checkWelroNiaSetupResponse.CurrentConnection == null)
                {
                    return Envelope<GetSupPurchaseReqResponse>.Result.BadRequest(String.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
                }
            }               
            // A missing settings row leaves stock department control off (false) rather than
            // failing the request.
            var connectionSettings = await _dbContext.AcWelroNiaSysSettings.Where(x => x.AcWelroNiaConnectionID == checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID).FirstOrDefaultAsync();
            bool isEnableStockDepartmentControl = false;
            if (connectionSettings != null)
            {
                isEnableStockDepartmentControl = connectionSettings.IsEnableStockControlByStockDepartment;
            }
            // All users are loaded into memory because MapFromEntity resolves CreatedBy and
            // ModifiedBy to names by searching this list.
            var dbUserList = await _dbContext.Users.ToListAsync();
            // Matching on both connection and DocumentMID means a document ID that belongs to
            // another connection is reported as not found.
            var dbSupPurchaseReqM = await _dbContext.AcWelroNiaSupPurchaseReqM.Where(c => c.AcWelroNiaConnectionID == checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID && c.AcWelroNiaSupPurchaseReqMID == request.DocumentMID).FirstOrDefaultAsync();
            if (dbSupPurchaseReqM == null)
            {
                return Envelope<GetSupPurchaseReqResponse>.Result.BadRequest(String.Format(Resource.Item_NotFound, Resource.WelroNia_SupPOReq), false);
            }
            // Detail rows are selected by DocumentMID alone; by this point the header query has
            // confirmed that this ID belongs to the current connection.
            var dbSupPurchaseReqDList = await _dbContext.AcWelroNiaSupPurchaseReqD.Where(c => c.AcWelroNiaSupPurchaseReqMID == request.DocumentMID).ToListAsync();

            // IsTotalItemMatch is computed from the rows just read, so it shows whether the stored
            // TotalItem equals the number of lines actually present.
            var processSupPurchaseReq = SupPurchaseReqERP.MapFromEntity(dbSupPurchaseReqM, dbSupPurchaseReqDList, dbUserList, isEnableStockDepartmentControl);

            var response = new GetSupPurchaseReqResponse
            {
                CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                SupPurchaseReq = processSupPurchaseReq
            };
            return Envelope<GetSupPurchaseReqResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // Any exception from the steps above becomes a ServerError carrying only its message;
            // nothing is logged here.
            return Envelope<GetSupPurchaseReqResponse>.Result.ServerError(ex.Message, false);
        }
    }
}

/// <summary>
/// DocumentMID is compared with AcWelroNiaSupPurchaseReqMID; ConnectionID goes only to the setup
/// check, which decides CurrentConnection.
/// </summary>
public class GetSupPurchaseReqQuery : IRequest<Envelope<GetSupPurchaseReqResponse>>
{
    public string ConnectionID { get; set; }
    public string DocumentMID { get; set; }
}

public class GetSupPurchaseReqResponse
{
    /// <summary>
    /// Present in both Ok results, so callers can always read the setup state alongside the
    /// document.
    /// </summary>
    public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
    public SupPurchaseReqERP SupPurchaseReq { get; set; }

}

#region common class
/// <summary>
/// Flat view of a purchase request header and its lines, built by both the single-document and list
/// queries; the user fields default to "-" so an unmapped instance still shows a placeholder.
/// </summary>
public class SupPurchaseReqERP
{
    public string DocumentMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public DateTime DeliveryDate { get; set; }
    public bool IsEnableStockDepartmentControl { get; set; } = false;
    public int Status { get; set; }
    public string ConnectionID { get; set; }
    public string TerminalID { get; set; }
    public string LocationID { get; set; }
    public string StockDepartmentID { get; set; }
    public string SupPORequestorID { get; set; }
    public string Remark { get; set; }
    public int TotalItem { get; set; } = 0;
    /// <summary>
    /// Stays false unless MapFromEntity sets it from the header TotalItem and the line count.
    /// </summary>
    public bool IsTotalItemMatch { get; set; } = false;
    public string CompanyID { get; set; }
    public DateTime? PostDate { get; set; }
    /// <summary>
    /// Holds the header's PostMID.
    /// </summary>
    public string PostDocumentNo { get; set; }
    public bool IsSyncedToGalsaro { get; set; } = false;
    public string ConcurrencyStamp { get; set; }
    /// <summary>
    /// Starts empty, so the not-set-up response and list rows mapped with no lines serialise an
    /// empty array rather than null.
    /// </summary>
    public List<SupPurchaseReqDERP> SupPurchaseReqDList { get; set; } = new List<SupPurchaseReqDERP>();
    public string CreatedBy { get; set; } = "-";
    public string CreatedByName { get; set; } = "-";
    public DateTime CreatedOn { get; set; }
    public string ModifiedBy { get; set; } = "-";
    public string ModifiedByName { get; set; } = "-";
    public DateTime? ModifiedOn { get; set; }

    /// <summary>
    /// documentM and list must not be null. IsTotalItemMatch compares the stored TotalItem with the
    /// lines passed in: TotalItem 5 with 5 lines gives true, with 4 lines gives false.
    /// IsSyncedToGalsaro needs both a PostDate and a non-empty PostMID. User names are matched
    /// case-insensitively through ToLower. An unknown user, or a null ModifiedBy, gives "-".
    /// </summary>
    public static SupPurchaseReqERP MapFromEntity(AcWelroNiaSupPurchaseReqM documentM, List<AcWelroNiaSupPurchaseReqD> list, List<ApplicationUser> userList, bool isEnableStockDepartmentControl = false)
    {
        return new SupPurchaseReqERP
        {
            DocumentMID = documentM.AcWelroNiaSupPurchaseReqMID,
            DocumentDate = documentM.DocumentDate,
            DeliveryDate = documentM.DeliveryDate,
            IsEnableStockDepartmentControl = isEnableStockDepartmentControl,
            Status = documentM.Status,
            ConnectionID = documentM.AcWelroNiaConnectionID,
            CompanyID = documentM.AcDYMCompanyID,
            TerminalID = documentM.AcWelroNiaTerminalID,
            LocationID = documentM.AcDYMLocationID,
            StockDepartmentID = documentM.AcDYMStockDepartmentID,
            SupPORequestorID = documentM.AcDYMSupPORequestorID,
            Remark = documentM.Remark,
            PostDate = documentM.PostDate,
            PostDocumentNo = documentM.PostMID,
            TotalItem = documentM.TotalItem,
            IsTotalItemMatch = documentM.TotalItem == list.Count,
            IsSyncedToGalsaro = documentM.PostDate != null && !String.IsNullOrEmpty(documentM.PostMID),
            ConcurrencyStamp = documentM.ConcurrencyStamp,
            SupPurchaseReqDList = list.Select(x => SupPurchaseReqDERP.MapFromEntity(x)).ToList(),
            CreatedBy = documentM.CreatedBy,
            CreatedByName = userList.Where(x => x.Id.ToLower() == documentM.CreatedBy.ToLower()).Select(x => x.FullName).FirstOrDefault() ?? "-",
            CreatedOn = documentM.CreatedOn,
            ModifiedBy = documentM.ModifiedBy,
            ModifiedByName = documentM.ModifiedBy == null ? "-" : userList.Where(x => x.Id.ToLower() == documentM.ModifiedBy.ToLower()).Select(x => x.FullName).FirstOrDefault() ?? "-",
            ModifiedOn = documentM.ModifiedOn,
        };
    }
}
#endregion

#region common class
/// <summary>
/// One detail line of a purchase request, copied field by field from AcWelroNiaSupPurchaseReqD.
/// </summary>
public class SupPurchaseReqDERP
{
    public string DocumentDID { get; set; }
    public string DocumentMID { get; set; }
    public int ItemNo { get; set; } = 0;
    public string StockID { get; set; }
    public string UnitID { get; set; }
    public string StockBarcode { get; set; }
    /// <summary>
    /// Backing field for Quantity; the property stores any value it is given, with no rounding or
    /// range check.
    /// </summary>
    private decimal _quantity = 0;
    public decimal Quantity
    {
        get { return _quantity; }
        set { _quantity = value; }
    }
    public string Remark { get; set; }

    public DateTime? PostDate { get; set; }
    public string ConcurrencyStamp { get; set; }

    /// <summary>
    /// documentD must not be null; no lookups are done, so the result depends only on the entity
    /// passed in.
    /// </summary>
    public static SupPurchaseReqDERP MapFromEntity(AcWelroNiaSupPurchaseReqD documentD)
    {
        return new SupPurchaseReqDERP
        {
            DocumentMID = documentD.AcWelroNiaSupPurchaseReqMID,
            DocumentDID = documentD.AcWelroNiaSupPurchaseReqDID,
            StockID = documentD.AcDYMStockID,
            UnitID = documentD.AcDYMUOMID,
            StockBarcode = documentD.StockBarcode,
            Quantity = documentD.Quantity,
            ItemNo = documentD.ItemNo,
            Remark = documentD.Remark,
            PostDate = documentD.PostDate,
            ConcurrencyStamp = documentD.ConcurrencyStamp
        };
    }
}
#endregion
