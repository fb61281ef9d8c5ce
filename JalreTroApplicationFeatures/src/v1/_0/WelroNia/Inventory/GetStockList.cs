/*
 * Reads the stored stock rows for one WelroNia connection and returns them as GalsaRoStockD
 * copies. The handler picks one of two queries depending on whether SyncedDate is given. It maps
 * each AcStock entity through MapFromEntity and returns the resulting list directly. Any exception
 * is turned into an empty list.
 */
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Domain.Entities.WelroNia;
using Microsoft.EntityFrameworkCore;
using MediatR;
using System.Data;
using System.Text.Json.Serialization;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    public class GetStockListHandler : IRequestHandler<GetStockListQuery, List<GalsaRoStockD>>
    {
        private readonly IApplicationDbContext _dbContext;

        public GetStockListHandler(IApplicationDbContext dbContext)
        {
            _dbContext = dbContext;
        }

        /// <summary>
        /// The cancellation token is passed only to ToListAsync, so cancelling stops the database
        /// read.
        /// </summary>
        public async Task<List<GalsaRoStockD>> Handle(GetStockListQuery request, CancellationToken cancellationToken)
        {
            try
            {
                var stockDBList = new List<GalsaRoStockD>();

                // Without SyncedDate, the result is the full set of active rows. With it, the
                // result is every row whose SyncedOn is strictly later than that date, active or
                // not. Both queries match the connection ID case-insensitively by lowering both
                // sides. Both sort by stock ID, then UOM ID, so the unit rows of a stock stay
                // together.
                if (request.SyncedDate == null)
                {
                    stockDBList = await _dbContext.AcStocks
                        .Where(x => x.AcWelroNiaConnectionID.ToLower() == request.ConnectionID.ToLower() && x.IsActive == true)
                        .OrderBy(x => x.AcDYMStockID)
                        .ThenBy(x => x.AcDYMUOMID)
                        .Select(x => GalsaRoStockD.MapFromEntity(x))
                        .AsNoTracking()
                        .ToListAsync(cancellationToken);
                }
                else
                {
                    stockDBList = await _dbContext.AcStocks
                        .Where(x => x.AcWelroNiaConnectionID.ToLower() == request.ConnectionID.ToLower() && x.SyncedOn > request.SyncedDate)
                        .OrderBy(x => x.AcDYMStockID)
                        .ThenBy(x => x.AcDYMUOMID)
                        .Select(x => GalsaRoStockD.MapFromEntity(x))
                        .AsNoTracking()
                        .ToListAsync(cancellationToken);
                }

                var response = new GetStockListResponse
                {
                    StockList = stockDBList
                };

                return stockDBList;
            }
            catch (Exception)
            {
                // An exception of any kind, including cancellation through the token, yields an
                // empty list: the same result as a connection with no matching rows.
                return new List<GalsaRoStockD>();
            }
        }
    }

    public class GetStockListQuery : IRequest<List<GalsaRoStockD>>
    {
        public string ConnectionID { get; set; }

        public DateTime? SyncedDate { get; set; }
    }

    public class GetStockListResponse
    {
        public List<GalsaRoStockD> StockList { get; set; }
    }

    /// <summary>
    /// Flat copy of an AcStock row. Numeric fields default to zero and the two department IDs to
    /// "NA_LEVEL2" until assigned.
    /// </summary>
    public class GalsaRoStockD
    {
        public string AcDYMStockID { get; set; }

        public string AcDYMUOMID { get; set; }

        public string StockBarcode { get; set; }

        public decimal StockCost { get; set; } = 0;

        public decimal StockPrice1 { get; set; } = 0;

        public decimal StockPrice2 { get; set; } = 0;

        public decimal StockPrice3 { get; set; } = 0;

        public decimal StockPrice4 { get; set; } = 0;

        public decimal StockPrice5 { get; set; } = 0;

        public string AcWelroNiaConnectionID { get; set; }

        public string Description { get; set; }

        public string AcDYMCategoryID { get; set; }

        public string StockISBN { get; set; }

        public decimal BalanceQuantity { get; set; } = 0;

        public decimal MinQuantity { get; set; } = 0;

        public string AcDYMStockBrandID { get; set; }

        public string AcDYMStockGroupID { get; set; }

        public string AcDYMStockColorID { get; set; }

        public string AcDYMStockSizeID { get; set; }

        /// <summary>
        /// The weight, BOM and consignment flags are strings copied as stored, not booleans.
        /// </summary>
        public string StockIsWeightItem { get; set; }

        public string StockIsBOMItem { get; set; }

        public bool IsMasterBarcode { get; set; }

        public string AcDYMStockUDGroup1ID { get; set; }

        public string AcDYMStockUDGroup2ID { get; set; }

        public string AcDYMStockUDGroup3ID { get; set; }

        public string StockDepartmentID { get; set; } = "NA_LEVEL2";

        public string StockDepartmentLevel2ID { get; set; } = "NA_LEVEL2";

        public DateTime SyncedOn { get; set; }

        public string StockArticleNo { get; set; } = "";

        public bool IsActive { get; set; } = false;

        public string StockIsConsignIn { get; set; }

        /// <summary>
        /// Copies every field one-to-one except SyncedOn. SyncedOn is set to the current UTC time
        /// at mapping rather than taken from the entity, so the returned value shows when the list
        /// was read, not when the row was stored or synced.
        /// </summary>
        public static GalsaRoStockD MapFromEntity(AcStock stock)
        {
            return new GalsaRoStockD
            {
                AcDYMStockID = stock.AcDYMStockID,
                AcDYMUOMID = stock.AcDYMUOMID,
                StockBarcode = stock.StockBarcode,
                StockCost = stock.StockCost,
                StockPrice1 = stock.StockPrice1,
                StockPrice2 = stock.StockPrice2,
                StockPrice3 = stock.StockPrice3,
                StockPrice4 = stock.StockPrice4,
                StockPrice5 = stock.StockPrice5,
                AcWelroNiaConnectionID = stock.AcWelroNiaConnectionID,
                Description = stock.Description,
                AcDYMCategoryID = stock.AcDYMCategoryID,
                StockISBN = stock.StockISBN,
                BalanceQuantity = stock.BalanceQuantity,
                MinQuantity = stock.MinQuantity,
                AcDYMStockBrandID = stock.AcDYMStockBrandID,
                AcDYMStockGroupID = stock.AcDYMStockGroupID,
                AcDYMStockColorID = stock.AcDYMStockColorID,
                AcDYMStockSizeID = stock.AcDYMStockSizeID,
                StockIsWeightItem = stock.StockIsWeightItem,
                StockIsBOMItem = stock.StockIsBOMItem,
                IsMasterBarcode = stock.IsMasterBarcode,
                AcDYMStockUDGroup1ID = stock.AcDYMStockUDGroup1ID,
                AcDYMStockUDGroup2ID = stock.AcDYMStockUDGroup2ID,
                AcDYMStockUDGroup3ID = stock.AcDYMStockUDGroup3ID,
                StockDepartmentID = stock.StockDepartmentID,
                StockDepartmentLevel2ID = stock.StockDepartmentLevel2ID,
                SyncedOn = DateTime.UtcNow,
                StockArticleNo = stock.StockArticleNo,
                IsActive = stock.IsActive,
                StockIsConsignIn = stock.StockIsConsignIn
            };
        }
    }
}
