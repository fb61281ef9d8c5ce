/*
 * Response model for the POS stock lookup, together with the details shape it carries.
 * MapFromEntity fills GalsaRoStockPOSDetails from the procedure row
 * CommonStockDetailsResponseGalsaro. It copies every field one to one, except StockImage, which
 * passes through ObjectHelper.formatStockImage. Property defaults mean a response for unset or
 * missing stock carries an empty details object with zeros and false, rather than null.
 */
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    public class GetGalsaRoStockPOSDetailsResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }

        /// <summary>
        /// Non-null by default, so callers can read StockDetails even when no row was found. The
        /// handler replaces it only when the procedure returns a row.
        /// </summary>
        public GalsaRoStockPOSDetails StockDetails { get; set; } = new GalsaRoStockPOSDetails();

        /// <summary>
        /// The only reliable sign that StockDetails holds a real row, because a found item can also
        /// have zero prices or quantity.
        /// </summary>
        public bool IsStockFound { get; set; } = false;

    }
    public class GalsaRoStockPOSDetails
        {
        public string AcStockID { get; set; }
        public string AcStockUOMID { get; set; }
        public string StockBarcode { get; set; }
        public string StockDescription1 { get; set; }
        public string StockImage { get; set; }
        public decimal BalanceQuantity { get; set; } = 0;
        public decimal StockCost { get; set; } = 0;
        public decimal StockPrice1 { get; set; } = 0;
        public decimal StockPrice2 { get; set; } = 0;
        public decimal StockPrice3 { get; set; } = 0;
        public decimal StockPrice4 { get; set; } = 0;
        public decimal StockPrice5 { get; set; } = 0;
        public decimal StockPOSPrice { get; set; } = 0;
        public decimal StockPOSPromoPrice { get; set; } = 0;
        public decimal StockPOSPromoMemberPrice { get; set; } = 0;
        public decimal StockDiscountAmount { get; set; } = 0;
        public decimal StockDiscountAmountForMember { get; set; } = 0;
        /// <summary>
        /// Both promo dates stay null unless the mapped row supplies them.
        /// </summary>
        public DateTime? PromoStartDate { get; set; }
        public DateTime? PromoEndDate { get; set; }
        /// <summary>
        /// Copied from the row as is; this class does not derive it from the promo dates.
        /// </summary>
        public bool HasPromo { get; set; } = false;
        public bool IsActive { get; set; } = false;

        /// <summary>
        /// Expects a non-null row; the handler calls this only after its null check. Each call
        /// creates its own ObjectHelper to format the image value.
        /// </summary>
        public static GalsaRoStockPOSDetails MapFromEntity(CommonStockDetailsResponseGalsaro galsaroResponse)
        {
            ObjectHelper objectHelper = new ObjectHelper();
            return new GalsaRoStockPOSDetails
            {
                AcStockID = galsaroResponse.AcStockID,
                AcStockUOMID = galsaroResponse.AcStockUOMID,
                StockBarcode = galsaroResponse.StockBarcode,
                StockDescription1 = galsaroResponse.StockDescription1,
                StockImage = objectHelper.formatStockImage(galsaroResponse.StockImage),
                BalanceQuantity = galsaroResponse.BalanceQuantity,
                StockCost = galsaroResponse.StockCost,
                StockPrice1 = galsaroResponse.StockPrice1,
                StockPrice2 = galsaroResponse.StockPrice2,
                StockPrice3 = galsaroResponse.StockPrice3,
                StockPrice4 = galsaroResponse.StockPrice4,
                StockPrice5 = galsaroResponse.StockPrice5,
                StockPOSPrice = galsaroResponse.StockPOSPrice,
                StockPOSPromoPrice = galsaroResponse.StockPOSPromoPrice,
                StockPOSPromoMemberPrice = galsaroResponse.StockPOSPromoMemberPrice,
                StockDiscountAmount = galsaroResponse.StockDiscountAmount,
                StockDiscountAmountForMember = galsaroResponse.StockDiscountAmountForMember,
                HasPromo = galsaroResponse.HasPromo,
                PromoStartDate = galsaroResponse.PromoStartDate,
                PromoEndDate = galsaroResponse.PromoEndDate, 
                IsActive = galsaroResponse.IsActive
            };
        }
      
    }
}
