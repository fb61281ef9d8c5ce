using FluentValidation;
using MediatR;
using Microsoft.AspNetCore.Identity;
using Microsoft.EntityFrameworkCore;
using Microsoft.Extensions.Configuration;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.Identity;
using JalreTro.Domain.Entities.WelroNia;
using System.Security.Claims;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory;

/// <summary>
/// Handles a single transfer. It returns the header, its line items and the resolved user names.
/// </summary>
public class GetStockTransferHandler : IRequestHandler<GetStockTransferQuery, Envelope<GetStockTransferResponse>>
{
    private IApplicationDbContext _dbContext;
    private IWelroNiaService _welroNiaService;

    public GetStockTransferHandler(IApplicationDbContext dbContext, IWelroNiaService welroNiaService, ExceptionLogService exceptionLogService, IConfiguration configuration)
    {
        _dbContext = dbContext;
        _welroNiaService = welroNiaService;
    }

    public async Task<Envelope<GetStockTransferResponse>> Handle(GetStockTransferQuery request, CancellationToken cancellationToken)
    {
        ObjectHelper objectHelper = new();

        try
        {
            CheckWelroNiaSetupResponse checkWelroNiaSetup = await _welroNiaService.CheckWelroNiaSetup(new CheckWelroNiaSetupCommand() { ConnectionID = request.ConnectionID });

            if (!checkWelroNiaSetup.IsWelroNiaSetup)
            {
                // When the sync is not set up, this returns Ok with an empty StockTransferERP,
                // whose user fields keep their "-" defaults.
                return Envelope<GetStockTransferResponse>.Result.Ok(new GetStockTransferResponse()
                {
                    CheckWelroNiaSetup = checkWelroNiaSetup,
                    StockTransfer = new StockTransferERP(),
                });
            }
            else if (checkWelroNiaSetup.CurrentConnection == null)
            {
                // Any missing current connection is rejected here, even when ConnectionID was
                // empty; the validator requires it anyway.
                return Envelope<GetStockTransferResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_DBConnection));
            }

            //Get all user list for user name mapping
            List<ApplicationUser> dbUserList = await _dbContext.Users.ToListAsync();

            //Get Stock Transfer
            AcWelroNiaStockTransferM? dbStockTransferM = await _dbContext.AcWelroNiaStockTransferM
                .Where(c => c.AcWelroNiaConnectionID == checkWelroNiaSetup.CurrentConnection.AcWelroNiaConnectionID
                    && c.AcWelroNiaStockTransferMID == request.DocumentMID)
                .FirstOrDefaultAsync();

            // The header lookup is scoped to the current connection, so an ID belonging to another
            // connection is reported as not found.
            if (dbStockTransferM == null)
            {
                return Envelope<GetStockTransferResponse>.Result.BadRequest(string.Format(Resource.Item_NotFound, Resource.WelroNia_StockTransfer));
            }

            // Lines are filtered by header ID only. The connection-scoped header check above ties
            // them to the current connection.
            List<AcWelroNiaStockTransferD> dbStockTransferDList = await _dbContext.AcWelroNiaStockTransferD
                .Where(c => c.AcWelroNiaStockTransferMID == request.DocumentMID).ToListAsync();

            StockTransferERP processStockTransfer = StockTransferERP.MapFromEntity(dbStockTransferM, dbStockTransferDList, dbUserList);

            GetStockTransferResponse response = new()
            {
                CheckWelroNiaSetup = checkWelroNiaSetup,
                StockTransfer = processStockTransfer,
            };

            return Envelope<GetStockTransferResponse>.Result.Ok(response);
        }
        catch (Exception exc)
        {
            // Any exception, including one from the mapping below, becomes a ServerError with its
            // message.
            return Envelope<GetStockTransferResponse>.Result.ServerError(exc.Message);
        }
    }
}

public class GetStockTransferQuery : IRequest<Envelope<GetStockTransferResponse>>
{
    public string? ConnectionID { get; set; }
    public string? DocumentMID { get; set; }
}

public class GetStockTransferResponse
{
    public CheckWelroNiaSetupResponse? CheckWelroNiaSetup { get; set; }
    public StockTransferERP? StockTransfer { get; set; }
}

public class StockTransferERP
{
    public string? DocumentMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public int Status { get; set; }
    public string? ConnectionID { get; set; }
    public string? TerminalID { get; set; }
    public string? LocationFromID { get; set; }
    public string? LocationToID { get; set; }
    public string? Remark { get; set; }
    public string? CompanyID { get; set; }
    public DateTime? PostDate { get; set; }
    public string? PostDocumentNo { get; set; }
    public string? ConcurrencyStamp { get; set; }
    public DateTime CreatedOn { get; set; }
    public DateTime? ModifiedOn { get; set; }

    /// <summary>
    /// This maps a header and its lines. CreatedBy must be non-null, since a null value throws
    /// inside the name lookup. The name match ignores case and falls back to "-" when no user
    /// matches. For example, TotalItem 5 with 4 lines gives IsTotalItemMatch false.
    /// IsSyncedToGalsaro needs both a PostDate and a non-empty PostMID.
    /// </summary>
    public static StockTransferERP MapFromEntity(AcWelroNiaStockTransferM documentM, List<AcWelroNiaStockTransferD> list, List<ApplicationUser> userList)
    {
        return new StockTransferERP
        {
            DocumentMID = documentM.AcWelroNiaStockTransferMID,

            DocumentDate = documentM.DocumentDate,
            Status = documentM.Status,
            ConnectionID = documentM.AcWelroNiaConnectionID,
            CompanyID = documentM.AcDYMCompanyID,
            TerminalID = documentM.AcWelroNiaTerminalID,
            LocationFromID = documentM.AcDYMLocationID,
            LocationToID = documentM.AcDYMLocationToID,
            Remark = documentM.Remark,
            PostDate = documentM.PostDate,

            PostDocumentNo = documentM.PostMID,
            TotalItem = documentM.TotalItem,

            IsTotalItemMatch = (documentM.TotalItem == list.Count),
            IsSyncedToGalsaro = documentM.PostDate != null && !string.IsNullOrEmpty(documentM.PostMID),

            StockTransferDList = list.Select(x => StockTransferDERP.MapFromEntity(x)).ToList(),

            CreatedBy = documentM.CreatedBy,
            CreatedByName = userList.Where(x => x.Id.ToLower() == documentM.CreatedBy!.ToLower()).Select(x => x.FullName).FirstOrDefault() ?? "-",

            CreatedOn = documentM.CreatedOn,
            ModifiedBy = documentM.ModifiedBy,
            ModifiedByName = documentM.ModifiedBy == null ? "-" : (userList.Where(x => x.Id.ToLower() == documentM.ModifiedBy!.ToLower()).Select(x => x.FullName).FirstOrDefault() ?? "-"),
            ModifiedOn = documentM.ModifiedOn,
            ConcurrencyStamp = documentM.ConcurrencyStamp,
        };
    }

    public int TotalItem { get; set; } = 0;
    public bool IsTotalItemMatch { get; set; } = false;
    public bool IsSyncedToGalsaro { get; set; } = false;

    public List<StockTransferDERP> StockTransferDList { get; set; } = [];

    /// <summary>
    /// These "-" defaults apply only to instances not built by MapFromEntity, which overwrites
    /// them. In MapFromEntity, CreatedBy and ModifiedBy take the entity values, which may be null.
    /// </summary>
    public string? CreatedBy { get; set; } = "-";
    public string? CreatedByName { get; set; } = "-";

    public string? ModifiedBy { get; set; } = "-";
    /// <summary>
    /// MapFromEntity sets "-" here when ModifiedBy is null or matches no user.
    /// </summary>
    public string? ModifiedByName { get; set; } = "-";
}

public class StockTransferDERP
{
    public string? DocumentDID { get; set; }
    public string? DocumentMID { get; set; }

    public string? StockID { get; set; }
    public string? UnitID { get; set; }
    public string? StockBarcode { get; set; }
    /// <summary>
    /// Quantity starts at 0 until it is set.
    /// </summary>
    decimal qty = 0;
    public decimal Quantity { get => qty; set => qty = value; }
    
    public int ItemNo { get; set; } = 0;
    public string? Remark { get; set; }

    public DateTime? PostDate { get; set; }

    public bool IsMatch { get; set; } = false;
    public string? MatchType { get; set; } = "";
    public string? MatchDocumentNo { get; set; } = "";
    public int MatchItemNo { get; set; } = 0;

    public string? ConcurrencyStamp { get; set; }

    /// <summary>
    /// Copies one line field for field. The match fields come from the entity, whatever their
    /// values.
    /// </summary>
    public static StockTransferDERP MapFromEntity(AcWelroNiaStockTransferD documentD)
    {
        return new StockTransferDERP
        {
            DocumentMID = documentD.AcWelroNiaStockTransferMID,
            DocumentDID = documentD.AcWelroNiaStockTransferDID,

            StockID = documentD.AcDYMStockID,
            UnitID = documentD.AcDYMUOMID,

            StockBarcode = documentD.StockBarcode,
            Quantity = documentD.Quantity,
            ItemNo = documentD.ItemNo,

            Remark = documentD.Remark,

            PostDate = documentD.PostDate,

            IsMatch = documentD.IsMatch,
            MatchType = documentD.MatchType,
            MatchDocumentNo = documentD.MatchDocumentNo,
            MatchItemNo = documentD.MatchItemNo,

            ConcurrencyStamp = documentD.ConcurrencyStamp,
        };
    }
}

public class GetStockTransferQueryValidator : AbstractValidator<GetStockTransferQuery>
{
    public GetStockTransferQueryValidator()
    {
        // ConnectionID is required because the single-transfer lookup needs a current connection.
        RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
            .NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
    }
}

#if false
public class CompareStockTransitListCommand : IRequest<Envelope<CompareStockTransitListResponse>>
{
    public string? ConnectionID { get; set; }
    public DateTime StartDate { get; set; }
    public DateTime EndDate { get; set; }
}
#endif
