/*
 * Loads one supplier goods receive note by its header ID for a given connection and returns it as
 * a flat view with its detail lines and user display names. The handler first runs the WelroNia
 * setup check: if setup is missing it returns Ok with an empty note, and if setup exists but there
 * is no current connection it returns BadRequest. It then reads the connection's settings row for
 * the stock department control flag, loads all users, the header scoped to that connection, and
 * the header's lines, and hands them all to SupGoodsReceiveNoteERP.MapFromEntity. Any exception
 * becomes a ServerError carrying the exception message.
 */
using FluentFTP;
using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using Microsoft.IdentityModel.Tokens;
using Newtonsoft.Json;
using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Domain.Entities.Identity;
using JalreTro.Domain.Entities.WelroNia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Timer = System.Timers.Timer;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;

/// <summary>
/// DocumentMID must equal the header's AcWelroNiaSupGoodsReceiveNoteMID, and ConnectionID is passed
/// only to the setup check.
/// </summary>
public class GetSupGoodsReceiveNoteQuery : IRequest<Envelope<GetSupGoodsReceiveNoteResponse>>
{
    public string ConnectionID { get; set; } = null!;
    public string DocumentMID { get; set; } = null!;
}

public class GetSupGoodsReceiveNoteResponse
{
    /// <summary>
    /// Set on every Ok result, including the not-set-up one, so callers can tell a missing setup
    /// from an empty note.
    /// </summary>
    public CheckWelroNiaSetupResponse? CheckWelroNiaSetup { get; set; }
    /// <summary>
    /// On the not-set-up path this is a new default instance carrying its initializer values, not
    /// null.
    /// </summary>
    public SupGoodsReceiveNoteERP SupGoodsReceiveNote { get; set; }
}

public class GetSupGoodsReceiveNoteHandler : IRequestHandler<GetSupGoodsReceiveNoteQuery, Envelope<GetSupGoodsReceiveNoteResponse>>
{
    private readonly IApplicationDbContext _dbContext;
    private readonly IWelroNiaService _welroNiaService;

    public GetSupGoodsReceiveNoteHandler(IApplicationDbContext dbContext, IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        _dbContext = dbContext;
        _welroNiaService = welroNiaService;
    }

    public async Task<Envelope<GetSupGoodsReceiveNoteResponse>> Handle(GetSupGoodsReceiveNoteQuery request, CancellationToken cancellationToken)
    {
        ObjectHelper objectHelper = new();

        try
        {
            var checkWelroNiaSetupResponse = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand() { ConnectionID = request.ConnectionID });

            if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
            {
                return Envelope<GetSupGoodsReceiveNoteResponse>.Result.Ok(new GetSupGoodsReceiveNoteResponse() { CheckWelroNiaSetup = checkWelroNiaSetupResponse, SupGoodsReceiveNote = new SupGoodsReceiveNoteERP() });
            }

            // The current connection's ID scopes both the settings lookup and the header lookup
            // below, so it must exist before either query runs.
            if (checkWelroNiaSetupResponse.CurrentConnection == null)
            {
                return Envelope<GetSupGoodsReceiveNoteResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection), false);
            }
            //Get Connection Settings
            var connectionSettings = await _dbContext.AcWelroNiaSysSettings.Where(x => x.AcWelroNiaConnectionID == checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID).FirstOrDefaultAsync();
            // Stays false when the connection has no settings row, so a missing row means the
            // control is off.
            bool isEnableStockDepartmentControl = false;
            if (connectionSettings != null)
            {
                isEnableStockDepartmentControl = connectionSettings.IsEnableStockControlByStockDepartment;
            }

            // All users are loaded once so MapFromEntity can resolve the creator and modifier
            // names in memory.
            List<ApplicationUser> dbUserList = await _dbContext.Users.ToListAsync();

            // The header must belong to the current connection, so an ID from another connection
            // is reported the same way as a missing note.
            AcWelroNiaSupGoodsReceiveNoteM? dbSupGoodsReceiveNoteM = await _dbContext.AcWelroNiaSupGoodsReceiveNoteM.Where(c => c.AcWelroNiaConnectionID == checkWelroNiaSetupResponse.CurrentConnection.AcWelroNiaConnectionID && c.AcWelroNiaSupGoodsReceiveNoteMID == request.DocumentMID).FirstOrDefaultAsync();
            if (dbSupGoodsReceiveNoteM == null)
            {
                return Envelope<GetSupGoodsReceiveNoteResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_GReceiveN), false);
            }

            // Lines are filtered by header ID only, because the lookup above already tied that ID
            // to the connection. An empty list is accepted; it makes IsTotalItemMatch false unless
            // TotalItem is 0.
            List<AcWelroNiaSupGoodsReceiveNoteD> dbSupGoodsReceiveNoteDList = await _dbContext.AcWelroNiaSupGoodsReceiveNoteD.Where(c => c.AcWelroNiaSupGoodsReceiveNoteMID == request.DocumentMID).ToListAsync();

            SupGoodsReceiveNoteERP processSupGoodsReceiveNote = SupGoodsReceiveNoteERP.MapFromEntity(dbSupGoodsReceiveNoteM, dbSupGoodsReceiveNoteDList, dbUserList, isEnableStockDepartmentControl);

            GetSupGoodsReceiveNoteResponse response = new GetSupGoodsReceiveNoteResponse()
            {
                CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                SupGoodsReceiveNote = processSupGoodsReceiveNote,
            };

            return Envelope<GetSupGoodsReceiveNoteResponse>.Result.Ok(response);
        }
        catch (Exception ex)
        {
            // Only the message goes back to the caller, and this handler writes no log.
            return Envelope<GetSupGoodsReceiveNoteResponse>.Result.ServerError(ex.Message, false);
        }
    }
}

/// <summary>
/// Flat view of a goods receive note header with its lines. Both the single-note handler and the
/// list handler build it through MapFromEntity.
/// </summary>
public class SupGoodsReceiveNoteERP
{
    public string DocumentMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public bool IsPendingApproval { get; set; } = false; 
    public bool IsEnableStockDepartmentControl { get; set; } = false;
    /// <summary>
    /// MapFromEntity overwrites this with the entity value, so the default survives only on
    /// instances it did not build, such as the empty note returned when setup is missing.
    /// </summary>
    public string StockDepartmentID { get; set; } = "NA_LEVEL2";
    public int Status { get; set; }
    public string ConnectionID { get; set; }
    public string TerminalID { get; set; }
    public string LocationID { get; set; }
    public string SupplierDONumber { get; set; }
    public string SupplierID { get; set; }
    public string TermID { get; set; }
    public string CurrencyID { get; set; }
    public decimal CurrencyRate { get; set; } = decimal.Zero;
    public string Remark { get; set; }
    public string CompanyID { get; set; }
    public int TotalItem { get; set; } = 0;
    public bool IsTotalItemMatch { get; set; } = false;
    public bool IsSyncedToGalsaro { get; set; } = false;
    public DateTime? PostDate { get; set; }
    public string PostDocumentNo { get; set; }
    public string ConcurrencyStamp { get; set; }
    public List<SupGoodsReceiveNoteDERP> SupGoodsReceiveNoteDList { get; set; } = new List<SupGoodsReceiveNoteDERP>();
    public string CreatedBy { get; set; } = "-";
    public string CreatedByName { get; set; } = "-";
    public DateTime CreatedOn { get; set; }
    public string ModifiedBy { get; set; } = "-";
    public string ModifiedByName { get; set; } = "-";
    public DateTime? ModifiedOn { get; set; }

    /// <summary>
    /// The list argument is both mapped to lines and counted for IsTotalItemMatch. A caller passing
    /// an empty list therefore gets no lines, and a match only when the header's TotalItem is 0.
    /// </summary>
    public static SupGoodsReceiveNoteERP MapFromEntity(AcWelroNiaSupGoodsReceiveNoteM documentM, List<AcWelroNiaSupGoodsReceiveNoteD> list, List<ApplicationUser> userList, bool isEnableStockDepartmentControl = false)
    {
        // IsTotalItemMatch compares the header count with the lines actually passed, for example
        // TotalItem 3 with 3 lines gives true. IsSyncedToGalsaro needs both a PostDate and a
        // non-empty PostMID.
        SupGoodsReceiveNoteERP dataERP = new SupGoodsReceiveNoteERP
        {
            DocumentMID = documentM.AcWelroNiaSupGoodsReceiveNoteMID,
            DocumentDate = documentM.DocumentDate,
            IsPendingApproval = documentM.IsPendingApproval,
            IsEnableStockDepartmentControl = isEnableStockDepartmentControl,
            StockDepartmentID = documentM.AcDYMStockDepartmentID,
            Status = documentM.Status,
            ConnectionID = documentM.AcWelroNiaConnectionID,
            CompanyID = documentM.AcDYMCompanyID,
            TerminalID = documentM.AcWelroNiaTerminalID,
            LocationID = documentM.AcDYMLocationID,
            SupplierDONumber = documentM.SupplierDONumber,
            SupplierID = documentM.AcDYMSupplierID,
            TermID = documentM.AcDYMTermID,
            CurrencyID = documentM.AcDYMCurrencyID,
            CurrencyRate = documentM.AcDYMCurrencyRate,
            Remark = documentM.Remark,
            PostDate = documentM.PostDate,
            PostDocumentNo = documentM.PostMID,
            TotalItem = documentM.TotalItem,
            IsTotalItemMatch = documentM.TotalItem == list.Count,
            IsSyncedToGalsaro = documentM.PostDate != null && !string.IsNullOrEmpty(documentM.PostMID) ? true : false,
            ConcurrencyStamp = documentM.ConcurrencyStamp,
        };

        // Each detail entity maps one to one, keeping the list order.
        dataERP.SupGoodsReceiveNoteDList = list.Select(x => SupGoodsReceiveNoteDERP.MapFromEntity(x)).ToList();

        dataERP.CreatedBy = documentM.CreatedBy;
        // IDs are compared after lower-casing both sides, so CreatedBy "ABC" matches a user whose
        // Id is "abc". When no user matches, the name becomes "-".
        dataERP.CreatedByName = userList.Where(x => x.Id.ToLower() == documentM.CreatedBy.ToLower()).Select(x => x.FullName).FirstOrDefault() ?? "-";
        dataERP.CreatedOn = documentM.CreatedOn;
        dataERP.ModifiedBy = documentM.ModifiedBy;
        // The ?: operator has lower precedence than ??, so this reads as null ? "-" : (lookup ??
        // "-"). A null ModifiedBy gives "-" without any lookup, and an unmatched ID also gives
        // "-".
        dataERP.ModifiedByName = documentM.ModifiedBy == null ? "-" : userList.Where(x => x.Id.ToLower() == documentM.ModifiedBy.ToLower()).Select(x => x.FullName).FirstOrDefault() ?? "-";
        dataERP.ModifiedOn = documentM.ModifiedOn;

        return dataERP;
    }
}
