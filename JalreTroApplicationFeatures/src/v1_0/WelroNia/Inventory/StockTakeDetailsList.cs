/*
 * Returns the detail rows of one stock-take document, together with the result of the WelroNia
 * setup check for the requested connection. The handler checks setup first, then picks one of
 * three database filters by IsPendingRestock and maps each row with StockTakeDERP.MapFromEntity.
 * Document IDs and the assignee are lowered on both sides before comparison, so matches ignore
 * case. Any exception thrown along the way becomes a ServerError carrying its message.
 */
using MediatR;

using Microsoft.AspNetCore.Http;
using Microsoft.EntityFrameworkCore;

using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Extensions;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using AppResources = JalreTro.AppResources;
using JalreTro.Domain.Entities.WelroNia;
using JalreTro.Application.Features.v1._0.WelroNia.Inventory;

namespace JalreTro.Application.Features.v1_0.WelroNia.Inventory;

public class GetStockTakeDetailsListHandler : IRequestHandler<GetStockTakeDetailsListQuery, Envelope<GetStockTakeDetailsListResponse>>
{
    #region Fields
    private readonly IApplicationDbContext dbContext;
    private readonly IHttpContextAccessor httpContextAccessor;
    private readonly IWelroNiaService welroNiaService;
    #endregion

    #region Constructor

    public GetStockTakeDetailsListHandler(
        IApplicationDbContext dbContext,
        IHttpContextAccessor httpContextAccessor,
        IWelroNiaService welroNiaService
        )
    {
        this.dbContext = dbContext;
        this.httpContextAccessor = httpContextAccessor;
        this.welroNiaService = welroNiaService;
    }
    #endregion

    #region Handler
    public async Task<Envelope<GetStockTakeDetailsListResponse>> Handle(GetStockTakeDetailsListQuery request, CancellationToken cancellationToken)
    {
        // The caller's user ID is only used in the pending-restock branch, where it must match the
        // document's AssignedTo.
        var userId = httpContextAccessor.GetUserId();
        var objectHelper = new ObjectHelper();
        try
        {
            // The setup result is echoed in every Ok response, so the client can see why a list
            // may be empty.
            var checkWelroNiaSetupResponse = await welroNiaService.CheckWelroNiaSetup(new()
            {
                ConnectionID = request.ConnectionID,
            });

            // A connection that is not set up is not treated as an error: the response is Ok with
            // an empty DetailsList.
            if (!checkWelroNiaSetupResponse.IsWelroNiaSetup)
            {
                return Envelope<GetStockTakeDetailsListResponse>.Result.Ok(new GetStockTakeDetailsListResponse()
                {
                    CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                    DetailsList = new List<StockTakeDERP>()
                });
            }

            // Setup can pass while no current connection is found; that case is a BadRequest
            // rather than an empty list.
            if (checkWelroNiaSetupResponse.CurrentConnection == null)
            {
                return Envelope<GetStockTakeDetailsListResponse>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotFound, AppResources.Resource.WelroNia_DBConnection), false);
            }

            //1. Query
            List<StockTakeDERP> existStockTakeDList = new();
            // IsPendingRestock works as a three-way switch: 0 returns every row of the document, 1
            // returns only rows flagged for re-stock-take, and any other value, such as 2 or -1,
            // returns only rows not flagged.
            if (request.IsPendingRestock == 0)
            {
                // AsNoTracking fits here because the rows are only projected into StockTakeDERP
                // and never saved.
                existStockTakeDList = await dbContext.AcWelroNiaStockTakeD
                            .Where(x => x.AcWelroNiaStockTakeMID.ToLower() == request.DocumentMID.ToLower())
                            .Select(x => StockTakeDERP.MapFromEntity(x))
                            .AsNoTracking()
                            .ToListAsync(cancellationToken);
            }
            else if (request.IsPendingRestock == 1)
            {
                // The master must be assigned to the current user before its pending rows are
                // listed; for example an AssignedTo of "USER01" matches a user ID of "user01",
                // because both sides are lowered.
                var existStockTakeM = await dbContext.AcWelroNiaStockTakeM
                            .Where(x => x.AssignedTo.ToLower() == userId.ToLower() && x.AcWelroNiaStockTakeMID.ToLower() == request.DocumentMID.ToLower())
                            .FirstOrDefaultAsync(cancellationToken);

                // A missing document and one assigned to another user both end here with the same
                // not-allowed message.
                if (existStockTakeM is null)
                {
                    return Envelope<GetStockTakeDetailsListResponse>.Result.BadRequest(string.Format(AppResources.Resource.Item_NotAllowEditAssignedToOthers, AppResources.Resource.WelroNia_StockTake), false);
                }

                existStockTakeDList = await dbContext.AcWelroNiaStockTakeD
                            .Where(x => x.AcWelroNiaStockTakeMID.ToLower() == request.DocumentMID.ToLower() && x.IsPendingReStockTake == true)
                            .Select(x => StockTakeDERP.MapFromEntity(x))
                            .AsNoTracking()
                            .ToListAsync(cancellationToken);
            }
            else
            {
                existStockTakeDList = await dbContext.AcWelroNiaStockTakeD
                            .Where(x => x.AcWelroNiaStockTakeMID.ToLower() == request.DocumentMID.ToLower() && x.IsPendingReStockTake == false)
                            .Select(x => StockTakeDERP.MapFromEntity(x))
                            .AsNoTracking()
                            .ToListAsync(cancellationToken);
            }

            return Envelope<GetStockTakeDetailsListResponse>.Result.Ok(new GetStockTakeDetailsListResponse()
            {
                CheckWelroNiaSetup = checkWelroNiaSetupResponse,
                DetailsList = existStockTakeDList
            });
        }
        catch (Exception ex)
        {
            return Envelope<GetStockTakeDetailsListResponse>.Result.ServerError(ex.Message, false);
        }
    }
    #endregion
}

/// <summary>
/// DocumentMID is matched against AcWelroNiaStockTakeMID on the detail rows, and IsPendingRestock
/// defaults to 0, so omitting it returns the full list.
/// </summary>
public class GetStockTakeDetailsListQuery : FilterableQuery, IRequest<Envelope<GetStockTakeDetailsListResponse>>
{
    public string ConnectionID { get; set; }
    public string DocumentMID { get; set; }
    public int IsPendingRestock { get; set; } = 0;
}

public class GetStockTakeDetailsListResponse
{
    public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
    public List<StockTakeDERP> DetailsList { get; set; }
}
