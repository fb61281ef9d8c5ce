/*
 * Holds one line of a customer delivery order: its stock, unit, barcode, quantity and match
 * fields. A static MapFromEntity copies these from an AcWelroNiaCusDeliveryOrderD entity.
 */
using Microsoft.IdentityModel.Tokens;
using JalreTro.Domain.Entities.WelroNia;
using System;
using System.ComponentModel.DataAnnotations;
using System.Net.NetworkInformation;
using System.Security.Cryptography;
using Microsoft.AspNetCore.Http;
using JalreTro.Domain.Entities;

namespace JalreTro.Application.Features.v1._0.WelroNia.Customer;

public class CusDeliveryOrderDERP
{
    /// <summary>
    /// The string IDs default to null! so the compiler accepts them as non-nullable; MapFromEntity
    /// fills them from the entity.
    /// </summary>
    public string DocumentDID { get; set; } = null!;
    public string DocumentMID { get; set; } = null!;
    public string StockID { get; set; } = null!;
    public string UnitID { get; set; } = null!;
    public string StockBarcode { get; set; } = null!;
    public decimal Quantity { get; set; }
    public int ItemNo { get; set; } = 0;
    public DateTime? PostDate { get; set; }
    /// <summary>
    /// Unmatched defaults are false, empty strings and zero until MapFromEntity copies the entity's
    /// values.
    /// </summary>
    public bool IsMatch { get; set; } = false;
    public string MatchType { get; set; } = "";
    public string MatchDocumentNo { get; set; } = "";
    public int MatchItemNo { get; set; } = 0;
    public string? ConcurrencyStamp { get; set; }

    /// <summary>
    /// Copies field by field. AcDYMStockID and AcDYMUOMID become StockID and UnitID, and
    /// AcWelroNiaCusDeliveryOrderMID and DID become DocumentMID and DocumentDID.
    /// </summary>
    public static CusDeliveryOrderDERP MapFromEntity(AcWelroNiaCusDeliveryOrderD documentD)
    {
        return new CusDeliveryOrderDERP
        {

            DocumentMID = documentD.AcWelroNiaCusDeliveryOrderMID,
            DocumentDID = documentD.AcWelroNiaCusDeliveryOrderDID,

            StockID = documentD.AcDYMStockID,
            UnitID = documentD.AcDYMUOMID,

            StockBarcode = documentD.StockBarcode,
            Quantity = documentD.Quantity,
            ItemNo = documentD.ItemNo,
            PostDate = documentD.PostDate,
            IsMatch = documentD.IsMatch,
            MatchType = documentD.MatchType,
            MatchDocumentNo = documentD.MatchDocumentNo,
            MatchItemNo = documentD.MatchItemNo,
            ConcurrencyStamp = documentD.ConcurrencyStamp,


        };
    }
}
