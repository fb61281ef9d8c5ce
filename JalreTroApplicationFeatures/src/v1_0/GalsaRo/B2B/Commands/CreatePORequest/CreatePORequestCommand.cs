/*
 * Carries a purchase-order request (tenant and configuration IDs, a master record, detail lines,
 * locations and departments) to a MediatR handler that answers with an Envelope of
 * CreatePORequestResponse. DoCalculation fills the price, discount, GST and local-currency fields
 * of one detail line from its requested unit price, quantity, discount type, GST percent and
 * currency rate. It picks one of three paths from the master's tax flags and the line's
 * GST-inclusive flag. UpdateOrderTotals then sums those computed line fields into the master's
 * document totals, so lines need DoCalculation before the totals are built. Both methods read
 * PORequestMaster, so it must be set before either is called.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Text.Json.Serialization;
using System.Threading.Tasks;
using MediatR;
using JalreTro.Application.Common.Helpers;
using JalreTro.Application.Common.Models;

namespace JalreTro.Application.Features.v1_0.GalsaRo.B2B.Commands.CreatePORequest
{
    /// <summary>
    /// Bound from JSON through the JsonPropertyName keys below; both methods change the passed
    /// detail objects and PORequestMaster in place rather than building new ones.
    /// </summary>
    public class CreatePORequestCommand : IRequest<Envelope<CreatePORequestResponse>>
    {
        [JsonPropertyName("erpTenantID")]
        public string ERPTenantID { get; set; }

        [JsonPropertyName("galsaroConfigurationsID")]
        public string GalsaroConfigurationsID { get; set; }

        [JsonPropertyName("poRequestMaster")]
        public AcApprovalSupPurchaseOrderM PORequestMaster { get; set; }

        [JsonPropertyName("poRequestDetailList")]
        public List<AcApprovalSupPurchaseOrderD> PORequestDetailList { get; set; }

        [JsonPropertyName("locationList")]
        public List<ItemInfo> LocationList { get; set; }

        /// <summary>
        /// The JSON key is "departments", not "departmentList", so clients must send that name for
        /// the list to bind.
        /// </summary>
        [JsonPropertyName("departments")]
        public List<string> DepartmentList { get; set; }

        /// <summary>
        /// Works on the given detail in place and returns that same instance; the only awaits are
        /// the discount calculators. Steps must run in order because later fields read earlier
        /// ones, e.g. each discount base is a gross total set just before it. The GST path
        /// overwrites RequestItemUnitPrice with the net unit price, so a second call on the same
        /// line starts from that net price instead of the original input.
        /// </summary>
        public async Task<AcApprovalSupPurchaseOrderD>
        DoCalculation(AcApprovalSupPurchaseOrderD detail)
        {
            // Any one of the three flags equal to exactly "Y" selects the GST path; a null or any
            // other value counts as off. Only ItemGSTPercent enters the maths below, whichever
            // flag was set.
            if (PORequestMaster.IsEnableGST == "Y" ||
            PORequestMaster.IsEnableSLT == "Y" ||
            PORequestMaster.IsEnableSVT == "Y")
            {
                // Group 1: ItemIsGSTInclusive = 'Y'
                if (detail.ItemIsGSTInclusive == "Y")
                {
                    // unit price (input) is GST-inclusive, so we derive net prices by dividing by (1 + GST%)

                    // Display fields (GST-inclusive)
                    detail.ItemUnitPriceInput = detail.RequestItemUnitPrice;
                    // Worked example used below: unit price 107, quantity 2, GST 7 gives a
                    // GST-inclusive gross of 214.00.
                    detail.ItemUnitPriceWithGST = detail.RequestItemUnitPrice;
                    detail.ItemGrossTotalWithGST = Math.Round(detail.RequestItemUnitPrice * detail.RequestItemQuantity, 2, MidpointRounding.AwayFromZero);
                    detail.RequestItemUnitPriceWithGST = detail.RequestItemUnitPrice;
                    detail.RequestItemGrossTotalWithGST = Math.Round(detail.RequestItemUnitPrice * detail.RequestItemQuantity, 2, MidpointRounding.AwayFromZero);

                    // Discount calc uses GST-inclusive base
                    var discountCalc1 = new Common.Helpers.GalsaRo.B2B.SmartDiscountCalculator(
                        detail.RequestItemDiscountType,
                        detail.ItemGrossTotalWithGST);
                    // The calculator is given the discount type and the GST-inclusive gross; only
                    // its AmountDiscount is read, and only after Calculate has been awaited.
                    await discountCalc1.Calculate();

                    detail.ItemDiscountAmountWithGST = Math.Round(discountCalc1.AmountDiscount, 2, MidpointRounding.AwayFromZero);
                    // Both operands are already rounded to two places, so the difference needs no
                    // further rounding.
                    detail.ItemTotalPriceWithGST = detail.ItemGrossTotalWithGST - detail.ItemDiscountAmountWithGST;
                    detail.RequestItemDiscountAmountWithGST = Math.Round(discountCalc1.AmountDiscount, 2, MidpointRounding.AwayFromZero);
                    detail.RequestItemTotalPriceWithGST = detail.ItemGrossTotalWithGST - detail.ItemDiscountAmountWithGST;

                    // Net fields (GST-exclusive), separate from display
                    detail.ItemUnitPriceWithoutGST = detail.RequestItemUnitPrice / (100 + detail.ItemGSTPercent) * 100;
                    detail.ItemGrossTotalWithoutGST = Math.Round(detail.ItemUnitPriceWithoutGST * detail.RequestItemQuantity, 2, MidpointRounding.AwayFromZero);
                    detail.RequestItemUnitPriceWithoutGST = detail.RequestItemUnitPrice / (100 + detail.ItemGSTPercent) * 100;
                    detail.RequestItemGrossTotalWithoutGST = Math.Round(detail.ItemUnitPriceWithoutGST * detail.RequestItemQuantity, 2, MidpointRounding.AwayFromZero);
                    // Strips GST from the discount the same way as from the price: a 10.70
                    // inclusive discount becomes 10.70 * 100 / 107 = 10.00, so the net total is
                    // 200.00 - 10.00 = 190.00.
                    detail.ItemDiscountAmountWithoutGST = Math.Round(detail.ItemDiscountAmountWithGST * 100 / (100 + detail.ItemGSTPercent), 2, MidpointRounding.AwayFromZero);
                    detail.ItemTotalPriceWithoutGST = detail.ItemGrossTotalWithoutGST - detail.ItemDiscountAmountWithoutGST;
                    detail.RequestItemDiscountAmountWithoutGST = Math.Round(detail.ItemDiscountAmountWithGST * 100 / (100 + detail.ItemGSTPercent), 2, MidpointRounding.AwayFromZero);
                    detail.RequestItemTotalPriceWithoutGST = detail.ItemGrossTotalWithoutGST - detail.ItemDiscountAmountWithoutGST;

                    // GST amount
                    detail.ItemGSTAmount = Math.Round(detail.ItemTotalPriceWithGST * detail.ItemGSTPercent / (100 + detail.ItemGSTPercent), 2, MidpointRounding.AwayFromZero);
                    detail.RequestItemGSTAmount = Math.Round(detail.ItemTotalPriceWithGST * detail.ItemGSTPercent / (100 + detail.ItemGSTPercent), 2, MidpointRounding.AwayFromZero);
                }
                // Group 2: ItemIsGSTInclusive = 'N'
                else
                {
                    // unit price (input) is GST-free, so we derive prices by adding GST to the base

                    // Display fields (GST-inclusive)
                    detail.ItemUnitPriceInput = detail.RequestItemUnitPrice;
                    // The GST-inclusive unit price is not rounded: 100 at 7% gives 107, so
                    // quantity 2 gives a gross of 214.00.
                    detail.ItemUnitPriceWithGST = detail.RequestItemUnitPrice + (detail.RequestItemUnitPrice * detail.ItemGSTPercent / 100);
                    detail.ItemGrossTotalWithGST = Math.Round(detail.ItemUnitPriceWithGST * detail.RequestItemQuantity, 2, MidpointRounding.AwayFromZero);
                    detail.RequestItemUnitPriceWithGST = detail.RequestItemUnitPrice + (detail.RequestItemUnitPrice * detail.ItemGSTPercent / 100);
                    detail.RequestItemGrossTotalWithGST = Math.Round(detail.ItemUnitPriceWithGST * detail.RequestItemQuantity, 2, MidpointRounding.AwayFromZero);

                    // Net fields (GST-exclusive), separate from display
                    detail.ItemUnitPriceWithoutGST = detail.RequestItemUnitPrice;
                    detail.ItemGrossTotalWithoutGST = Math.Round(detail.ItemUnitPriceWithoutGST * detail.RequestItemQuantity, 2, MidpointRounding.AwayFromZero);
                    detail.RequestItemUnitPriceWithoutGST = detail.RequestItemUnitPrice;
                    detail.RequestItemGrossTotalWithoutGST = Math.Round(detail.ItemUnitPriceWithoutGST * detail.RequestItemQuantity, 2, MidpointRounding.AwayFromZero);

                    // Discount calc uses GST-exclusive net base
                    var discountCalc2 = new Common.Helpers.GalsaRo.B2B.SmartDiscountCalculator(
                        detail.RequestItemDiscountType,
                        detail.ItemGrossTotalWithoutGST);
                    await discountCalc2.Calculate();

                    detail.ItemDiscountAmountWithoutGST = Math.Round(discountCalc2.AmountDiscount, 2, MidpointRounding.AwayFromZero);
                    // Display discount = net discount + GST component on the discount
                    detail.ItemDiscountAmountWithGST = Math.Round(detail.ItemDiscountAmountWithoutGST + (detail.ItemDiscountAmountWithoutGST * detail.ItemGSTPercent / 100), 2, MidpointRounding.AwayFromZero);
                    detail.ItemTotalPriceWithGST = detail.ItemGrossTotalWithGST - detail.ItemDiscountAmountWithGST;
                    detail.ItemTotalPriceWithoutGST = detail.ItemGrossTotalWithoutGST - detail.ItemDiscountAmountWithoutGST;
                    detail.RequestItemDiscountAmountWithoutGST = Math.Round(discountCalc2.AmountDiscount, 2, MidpointRounding.AwayFromZero);
                    detail.RequestItemDiscountAmountWithGST = Math.Round(detail.ItemDiscountAmountWithoutGST + (detail.ItemDiscountAmountWithoutGST * detail.ItemGSTPercent / 100), 2, MidpointRounding.AwayFromZero);
                    detail.RequestItemTotalPriceWithGST = detail.ItemGrossTotalWithGST - detail.ItemDiscountAmountWithGST;
                    detail.RequestItemTotalPriceWithoutGST = detail.ItemGrossTotalWithoutGST - detail.ItemDiscountAmountWithoutGST;

                    // GST amount
                    detail.ItemGSTAmount = Math.Round(detail.ItemTotalPriceWithoutGST * detail.ItemGSTPercent / 100, 2, MidpointRounding.AwayFromZero);
                    detail.RequestItemGSTAmount = Math.Round(detail.ItemTotalPriceWithoutGST * detail.ItemGSTPercent / 100, 2, MidpointRounding.AwayFromZero);
                }

                // Final aggregate fields (use WithoutGST totals to avoid double counting)
                detail.ItemUnitPrice = detail.ItemUnitPriceWithoutGST;
                detail.ItemGrossTotal = detail.ItemGrossTotalWithoutGST;
                detail.ItemDiscountAmount = detail.ItemDiscountAmountWithoutGST;
                detail.ItemTotalPrice = detail.ItemTotalPriceWithoutGST;
                detail.RequestItemUnitPrice = detail.ItemUnitPriceWithoutGST;
                detail.RequestItemGrossTotal = detail.ItemGrossTotalWithoutGST;
                detail.RequestItemDiscountAmount = detail.ItemDiscountAmountWithoutGST;
                detail.RequestItemTotalPrice = detail.ItemTotalPriceWithoutGST;
            }
            else
            {
                // GST calculation is not enabled
                // Display fields
                detail.ItemUnitPriceInput = detail.RequestItemUnitPrice;
                // Display fields set to use RequestItemUnitPrice directly
                detail.ItemUnitPrice = detail.RequestItemUnitPrice;
                // With no tax enabled, every unit-price variant is the same input value.
                detail.ItemUnitPriceWithGST = detail.RequestItemUnitPrice;
                detail.ItemUnitPriceWithoutGST = detail.RequestItemUnitPrice;
                detail.RequestItemUnitPrice = detail.RequestItemUnitPrice;
                detail.RequestItemUnitPriceWithGST = detail.RequestItemUnitPrice;
                detail.RequestItemUnitPriceWithoutGST = detail.RequestItemUnitPrice;

                // Calculate gross totals
                detail.ItemGrossTotal = Math.Round(detail.RequestItemUnitPrice * detail.RequestItemQuantity, 2, MidpointRounding.AwayFromZero);
                detail.ItemGrossTotalWithGST = Math.Round(detail.RequestItemUnitPrice * detail.RequestItemQuantity, 2, MidpointRounding.AwayFromZero);
                detail.ItemGrossTotalWithoutGST = Math.Round(detail.RequestItemUnitPrice * detail.RequestItemQuantity, 2, MidpointRounding.AwayFromZero);
                detail.RequestItemGrossTotal = Math.Round(detail.RequestItemUnitPrice * detail.RequestItemQuantity, 2, MidpointRounding.AwayFromZero);
                detail.RequestItemGrossTotalWithGST = Math.Round(detail.RequestItemUnitPrice * detail.RequestItemQuantity, 2, MidpointRounding.AwayFromZero);
                detail.RequestItemGrossTotalWithoutGST = Math.Round(detail.RequestItemUnitPrice * detail.RequestItemQuantity, 2, MidpointRounding.AwayFromZero);

                // Calculate discount (no GST component)
                var discountCalc3 = new Common.Helpers.GalsaRo.B2B.SmartDiscountCalculator(
                    detail.RequestItemDiscountType,
                    detail.ItemGrossTotal);
                await discountCalc3.Calculate();

                // Set all discount fields equal since no GST
                detail.ItemDiscountAmount = Math.Round(discountCalc3.AmountDiscount, 2, MidpointRounding.AwayFromZero);
                detail.ItemDiscountAmountWithGST = Math.Round(discountCalc3.AmountDiscount, 2, MidpointRounding.AwayFromZero);
                detail.ItemDiscountAmountWithoutGST = Math.Round(discountCalc3.AmountDiscount, 2, MidpointRounding.AwayFromZero);
                detail.RequestItemDiscountAmount = Math.Round(discountCalc3.AmountDiscount, 2, MidpointRounding.AwayFromZero);
                detail.RequestItemDiscountAmountWithGST = Math.Round(discountCalc3.AmountDiscount, 2, MidpointRounding.AwayFromZero);
                detail.RequestItemDiscountAmountWithoutGST = Math.Round(discountCalc3.AmountDiscount, 2, MidpointRounding.AwayFromZero);

                // Calculate total price (gross total minus discount)
                detail.ItemTotalPrice = detail.ItemGrossTotal - detail.ItemDiscountAmount;
                detail.RequestItemTotalPrice = detail.ItemGrossTotal - detail.ItemDiscountAmount;

                // Set all total prices equal since no GST
                detail.ItemTotalPriceWithoutGST = detail.ItemTotalPrice;
                detail.ItemTotalPriceWithGST = detail.ItemTotalPrice;
                detail.RequestItemTotalPriceWithoutGST = detail.ItemTotalPrice;
                detail.RequestItemTotalPriceWithGST = detail.ItemTotalPrice;

                // GST amounts are zero since no GST
                detail.ItemGSTAmount = decimal.Zero;
                detail.RequestItemGSTAmount = decimal.Zero;
            }

            // Local-currency mirrors: multiply each foreign-currency amount by ItemCurrencyRate
            detail.ItemLocalGrossTotalWithGST = Math.Round(detail.ItemGrossTotalWithGST * detail.ItemCurrencyRate, 2, MidpointRounding.AwayFromZero);
            detail.ItemLocalDiscountAmountWithGST = Math.Round(detail.ItemDiscountAmountWithGST * detail.ItemCurrencyRate, 2, MidpointRounding.AwayFromZero);
            detail.ItemLocalTotalPriceWithGST = Math.Round(detail.ItemTotalPriceWithGST * detail.ItemCurrencyRate, 2, MidpointRounding.AwayFromZero);
            detail.RequestItemLocalGrossTotalWithGST = Math.Round(detail.ItemGrossTotalWithGST * detail.ItemCurrencyRate, 2, MidpointRounding.AwayFromZero);
            detail.RequestItemLocalDiscountAmountWithGST = Math.Round(detail.ItemDiscountAmountWithGST * detail.ItemCurrencyRate, 2, MidpointRounding.AwayFromZero);
            detail.RequestItemLocalTotalPriceWithGST = Math.Round(detail.ItemTotalPriceWithGST * detail.ItemCurrencyRate, 2, MidpointRounding.AwayFromZero);

            detail.ItemLocalGrossTotalWithoutGST = Math.Round(detail.ItemGrossTotalWithoutGST * detail.ItemCurrencyRate, 2, MidpointRounding.AwayFromZero);
            detail.ItemLocalDiscountAmountWithoutGST = Math.Round(detail.ItemDiscountAmountWithoutGST * detail.ItemCurrencyRate, 2, MidpointRounding.AwayFromZero);
            detail.ItemLocalTotalPriceWithoutGST = Math.Round(detail.ItemTotalPriceWithoutGST * detail.ItemCurrencyRate, 2, MidpointRounding.AwayFromZero);
            detail.RequestItemLocalGrossTotalWithoutGST = Math.Round(detail.ItemGrossTotalWithoutGST * detail.ItemCurrencyRate, 2, MidpointRounding.AwayFromZero);
            detail.RequestItemLocalDiscountAmountWithoutGST = Math.Round(detail.ItemDiscountAmountWithoutGST * detail.ItemCurrencyRate, 2, MidpointRounding.AwayFromZero);
            detail.RequestItemLocalTotalPriceWithoutGST = Math.Round(detail.ItemTotalPriceWithoutGST * detail.ItemCurrencyRate, 2, MidpointRounding.AwayFromZero);

            // Final aggregate local mirrors (keep consistent with the Without-GST foreign values used above)
            detail.ItemLocalGrossTotal = Math.Round(detail.ItemGrossTotal * detail.ItemCurrencyRate, 2, MidpointRounding.AwayFromZero);
            detail.ItemLocalDiscountAmount = Math.Round(detail.ItemDiscountAmount * detail.ItemCurrencyRate, 2, MidpointRounding.AwayFromZero);
            // ItemTaxAmount is not set anywhere in this method, so the local tax mirrors convert
            // whatever value the line already carries.
            detail.ItemLocalTaxAmount = Math.Round(detail.ItemTaxAmount * detail.ItemCurrencyRate, 2, MidpointRounding.AwayFromZero);
            detail.ItemLocalTotalPrice = Math.Round(detail.ItemTotalPrice * detail.ItemCurrencyRate, 2, MidpointRounding.AwayFromZero);
            detail.RequestItemLocalGrossTotal = Math.Round(detail.ItemGrossTotal * detail.ItemCurrencyRate, 2, MidpointRounding.AwayFromZero);
            detail.RequestItemLocalDiscountAmount = Math.Round(detail.ItemDiscountAmount * detail.ItemCurrencyRate, 2, MidpointRounding.AwayFromZero);
            detail.RequestItemLocalTaxAmount = Math.Round(detail.ItemTaxAmount * detail.ItemCurrencyRate, 2, MidpointRounding.AwayFromZero);
            detail.RequestItemLocalTotalPrice = Math.Round(detail.ItemTotalPrice * detail.ItemCurrencyRate, 2, MidpointRounding.AwayFromZero);

            // Converts the GST found on whichever path ran; it is zero when no tax flag was on.
            detail.ItemLocalGSTAmount = Math.Round(detail.ItemGSTAmount * detail.ItemCurrencyRate, 2, MidpointRounding.AwayFromZero);
            detail.RequestItemLocalGSTAmount = Math.Round(detail.ItemGSTAmount * detail.ItemCurrencyRate, 2, MidpointRounding.AwayFromZero);

            // The same object passed in, now with its fields filled; callers may ignore the return
            // value.
            return detail;
        }

        /// <summary>
        /// <para> (1) add up all the detail.ItemTotalPrice to PORequestMaster.DocumentItemTotalPrice</para>
        /// <para> (2) add up all the detail.ItemLocalTotalPrice to PORequestMaster.DocumentLocalItemTotalPrice</para>
        /// </summary>
        /// <param name="details"></param>
        public void UpdateOrderTotals(List<AcApprovalSupPurchaseOrderD> details)
        {
            // (1) add up all the detail.ItemTotalPrice to PORequestMaster.DocumentItemTotalPrice
            // (2) add up all the detail.ItemLocalTotalPrice to PORequestMaster.DocumentLocalItemTotalPrice
            PORequestMaster.DocumentItemTotalPrice = details.Sum(d => d.ItemTotalPrice);
            PORequestMaster.DocumentLocalItemTotalPrice = details.Sum(d => d.ItemLocalTotalPrice);

            // Each Request* document field gets the same sum as its Document* counterpart.
            PORequestMaster.RequestDocumentItemTotalPrice = details.Sum(d => d.ItemTotalPrice);
            PORequestMaster.RequestDocumentLocalItemTotalPrice = details.Sum(d => d.ItemLocalTotalPrice);

            // (3) add up all the detail.ItemDiscountAmount to PORequestMaster.DocumentDiscountAmount
            // (4) add up all the detail.ItemLocalDiscountAmount to PORequestMaster.DocumentLocalDiscountAmount
            PORequestMaster.DocumentDiscountAmount = details.Sum(d => d.ItemDiscountAmount);
            PORequestMaster.DocumentLocalDiscountAmount = details.Sum(d => d.ItemLocalDiscountAmount);

            PORequestMaster.RequestDocumentDiscountAmount = details.Sum(d => d.ItemDiscountAmount);
            PORequestMaster.RequestDocumentLocalDiscountAmount = details.Sum(d => d.ItemLocalDiscountAmount);

            // (5) add up all the detail.ItemGrossTotal to PORequestMaster.DocumentItemGrossTotal
            // (6) add up all the detail.ItemLocalGrossTotal to PORequestMaster.DocumentLocalItemGrossTotal
            PORequestMaster.DocumentItemGrossTotal = details.Sum(d => d.ItemGrossTotal);
            PORequestMaster.DocumentLocalItemGrossTotal = details.Sum(d => d.ItemLocalGrossTotal);

            PORequestMaster.RequestDocumentItemGrossTotal = details.Sum(d => d.ItemGrossTotal);
            PORequestMaster.RequestDocumentLocalItemGrossTotal = details.Sum(d => d.ItemLocalGrossTotal);

            // Copied from the net discount sum instead of being summed again, so both values
            // always match.
            PORequestMaster.DocumentItemDiscountTotal =PORequestMaster.DocumentDiscountAmount;
            PORequestMaster.RequestDocumentItemDiscountTotal =PORequestMaster.DocumentDiscountAmount;

            // Sums the GST-inclusive discounts, e.g. lines with 10.70 and 5.35 give 16.05,
            // alongside the net figure above.
            PORequestMaster.DocumentItemDiscountAmountWithGST = details.Sum(d => d.ItemDiscountAmountWithGST);
            PORequestMaster.RequestDocumentItemDiscountAmountWithGST = details.Sum(d => d.ItemDiscountAmountWithGST);

            PORequestMaster.DocumentLocalItemDiscountTotalWithGST = details.Sum(d => d.ItemLocalDiscountAmountWithGST);
            PORequestMaster.RequestDocumentLocalItemDiscountTotalWithGST = details.Sum(d => d.ItemLocalDiscountAmountWithGST);

            // Keeps the with- and without-GST grosses separate so both views of the document are
            // stored; on the non-tax path they are equal.
            PORequestMaster.DocumentItemGrossTotalWithGST = details.Sum(d => d.ItemGrossTotalWithGST);
            PORequestMaster.DocumentItemGrossTotalWithoutGST = details.Sum(d => d.ItemGrossTotalWithoutGST);
            PORequestMaster.RequestDocumentItemGrossTotalWithGST = details.Sum(d => d.ItemGrossTotalWithGST);
            PORequestMaster.RequestDocumentItemGrossTotalWithoutGST = details.Sum(d => d.ItemGrossTotalWithoutGST);

            // With the example line these would be 203.30 with GST and 190.00 without.
            PORequestMaster.DocumentItemTotalPriceWithGST = details.Sum(d => d.ItemTotalPriceWithGST);
            PORequestMaster.DocumentItemTotalPriceWithoutGST = details.Sum(d => d.ItemTotalPriceWithoutGST);
            PORequestMaster.RequestDocumentItemTotalPriceWithGST = details.Sum(d => d.ItemTotalPriceWithGST);
            PORequestMaster.RequestDocumentItemTotalPriceWithoutGST = details.Sum(d => d.ItemTotalPriceWithoutGST);

            // Final amount is the sum of the plain ItemTotalPrice, the same sum as
            // DocumentItemTotalPrice; no GST is added here, so on the tax path it equals the net
            // 190.00 rather than 203.30.
            PORequestMaster.DocumentFinalAmount = details.Sum(d => d.ItemTotalPrice);
            PORequestMaster.DocumentLocalFinalAmount = details.Sum(item => item.ItemLocalTotalPrice);
            PORequestMaster.RequestDocumentFinalAmount = details.Sum(d => d.ItemTotalPrice);
            PORequestMaster.RequestDocumentLocalFinalAmount = details.Sum(item => item.ItemLocalTotalPrice);

            // Net amounts copy the final amounts; the request local net reads
            // DocumentLocalFinalAmount, which holds the same sum as
            // RequestDocumentLocalFinalAmount.
            PORequestMaster.DocumentNetAmount = PORequestMaster.DocumentFinalAmount;
            PORequestMaster.DocumentLocalNetAmount = PORequestMaster.DocumentLocalFinalAmount;
            PORequestMaster.RequestDocumentNetAmount = PORequestMaster.RequestDocumentFinalAmount;
            PORequestMaster.RequestDocumentLocalNetAmount = PORequestMaster.DocumentLocalFinalAmount;

        }



    }
}
