/*
 * Defines the result returned for a single-stock detail lookup and the validation its query must
 * pass. GetGalsaRoStockDetailsResponse bundles the setup-check result, one GalsaRoStockD, a found
 * flag and a sync time. GalsaRoStockD.MapFromEntity builds the stock part from a
 * CommonStockDetailsResponseGalsaro row. The validator rejects a query that lacks any of the
 * connection, location, unit-of-measure or stock identifiers.
 */
using FluentValidation;
using MediatR;
using Newtonsoft.Json;
using JalreTro.Application.Common.Contracts.Application;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Features.v1_0.Shared.Functions;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.AppResources;
using Microsoft.Extensions.Configuration;
using Dapper;
using Microsoft.Data.SqlClient;
using System.Transactions;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    public class GetGalsaRoStockDetailsResponse
    {
        /// <summary>
        /// Has no initializer, so it stays null until assigned.
        /// </summary>
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; } 
        /// <summary>
        /// Starts as an empty instance, so readers get a non-null object with null strings and zero
        /// amounts even when IsStockFound is false.
        /// </summary>
        public GalsaRoStockD StockDetails { get; set; } = new GalsaRoStockD();
        public bool IsStockFound { get; set; } = false;
        /// <summary>
        /// Defaults to DateTime.MinValue when never set.
        /// </summary>
        public DateTime SyncedDate { get; set; }
    }

    public class GalsaRoStockD
    {
        public String? AcStockID { get; set; }
        public String? AcStockUOMID { get; set; }
        public String? StockBarcode { get; set; }
        public String? StockDescription1 { get; set; }
        public String? StockImage { get; set; }
        public String? StockISBN { get; set; }
        public decimal BalanceQuantity { get; set; }
        public decimal StockCost { get; set; }
        public decimal StockReferenceCost { get; set; }
        public decimal StockPrice1 { get; set; }
        public decimal StockPrice2 { get; set; }
        public decimal StockPrice3 { get; set; }
        public decimal StockPrice4 { get; set; }
        public decimal StockPrice5 { get; set; }
        public bool IsActive { get; set; } = false;
        public bool IsConsignIn { get; set; } = false;

        /// <summary>
        /// Copies each field one-to-one from the row, except StockImage, which is passed through
        /// ObjectHelper.formatStockImage; source fields with no matching property here are dropped.
        /// </summary>
        public static GalsaRoStockD MapFromEntity(CommonStockDetailsResponseGalsaro galsaroResponse)
        {
            ObjectHelper o = new ObjectHelper();
            return new GalsaRoStockD
            {
                AcStockID = galsaroResponse.AcStockID,
                AcStockUOMID = galsaroResponse.AcStockUOMID,
                StockBarcode = galsaroResponse.StockBarcode,
                StockDescription1 = galsaroResponse.StockDescription1,
                StockImage = o.formatStockImage(galsaroResponse.StockImage),
                StockISBN = galsaroResponse.StockISBN,
                BalanceQuantity = galsaroResponse.BalanceQuantity,
                StockCost = galsaroResponse.StockCost,
                StockReferenceCost = galsaroResponse.StockReferenceCost,
                StockPrice1 = galsaroResponse.StockPrice1,
                StockPrice2 = galsaroResponse.StockPrice2,
                StockPrice3 = galsaroResponse.StockPrice3,
                StockPrice4 = galsaroResponse.StockPrice4,
                StockPrice5 = galsaroResponse.StockPrice5,
                IsActive = galsaroResponse.IsActive,
                IsConsignIn = galsaroResponse.IsConsignIn,
            };
        }

    }



    public class GetGalsaRoStockDetailsQueryValidator : AbstractValidator<GetGalsaRoStockDetailsQuery>
    {
        public GetGalsaRoStockDetailsQueryValidator()
        {
            // NotEmpty rejects null, empty and whitespace-only strings; the message formats
            // Resource.Item_IsRequired with an item name, here built from
            // Resource.WelroNia_ConnectionID with " ID".
            RuleFor(v => v.ConnectionID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
            RuleFor(v => v.LocationID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_Location)));
            // UOM ID and Stock ID use literal item names rather than resource strings, so their
            // names are not localized.
            RuleFor(v => v.AcStockUOMID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format("UOM ID")));
            RuleFor(v => v.AcStockID).NotEmpty().WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format("Stock ID")));
        }
    }
}
