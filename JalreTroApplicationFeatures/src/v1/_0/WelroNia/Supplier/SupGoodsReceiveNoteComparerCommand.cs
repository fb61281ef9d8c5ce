/*
 * Defines the row shapes for comparing goods receive note lines between the ERP and GalsaRo, plus
 * the input rules for the comparison request. ExecCompareResponseGReceiveN holds a raw row with
 * both systems' values. MapFromEntity reduces that row to a CompareResponseDetailsGReceiveN keyed
 * by document and item number. The validator checks that the request names a connection and a date
 * range before it is handled.
 */
using FluentValidation;
using MediatR;
using JalreTro.Application.Common.Models;
using JalreTro.Domain.Entities;
using System;
using JalreTro.Application.Features.v1_0.WelroNia.Supplier;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier;


public class CompareResponseDetailsGReceiveN
{
    public string DocumentDID { get; set; }
    public string DocumentMID { get; set; }
    public int ItemNo { get; set; }
    public string StockID { get; set; }
    public string StockUOMID { get; set; }
    public decimal QuantityERP { get; set; } = 0;
    public decimal QuantityGalsaRo { get; set; } = 0;
    public decimal QuantityDifference { get; set; } = 0;
    /// <summary>
    /// The flags are strings that start as "Y". A row built without a source therefore reports the
    /// item as missing and mismatched until real values are assigned.
    /// </summary>
    public string IsMissingInGalsaRo { get; set; } = "Y";
    public string IsQuantityMismatch { get; set; } = "Y";

    /// <summary>
    /// "-" is the placeholder for the match document number and match type when none is set.
    /// </summary>
    public string MatchDocNoERP { get; set; } = "-";
    public string MatchDocNoGalsaRo { get; set; } = "-";
    public string MatchTypeERP { get; set; } = "-";
    public string MatchTypeGalsaRo { get; set; } = "-";
    /// <summary>
    /// Unlike the other match fields, these have no initializer, so they read 0 when unset.
    /// </summary>
    public int MatchItemNoERP { get; set; } 
    public int MatchItemNoGalsaRo { get; set; } 
    public string IsMatchDocMismatch { get; set; } = "Y";



    /// <summary>
    /// Throws on a null argument. Stock and unit come from the ERP side only; GalsaRo stock, unit,
    /// supplier, department, date and IsPendingApproval are not carried over.
    /// </summary>
    public static CompareResponseDetailsGReceiveN MapFromEntity(ExecCompareResponseGReceiveN details)
    {
        // Every value is copied as it is. QuantityDifference and the Y-style flags are not
        // recomputed here, so they reflect only what the source row holds.
        return new CompareResponseDetailsGReceiveN
        {
            DocumentMID = details.DocumentMID,
            DocumentDID = details.DocumentDID,
            ItemNo = details.ItemNo,
            StockID = details.ERP_StockID,
            StockUOMID = details.ERP_UOM,
            QuantityERP = details.ERP_Quantity,
            QuantityGalsaRo = details.GalsaRo_Quantity,
            QuantityDifference = details.QuantityDifference,
            IsMissingInGalsaRo = details.IsMissingInGalsaRo,
            IsQuantityMismatch = details.IsQuantityMismatch,
            MatchDocNoERP = details.ERP_MatchDocNo,
            MatchDocNoGalsaRo = details.GalsaRo_MatchDocNo,
            MatchTypeERP = details.ERP_MatchType,
            MatchTypeGalsaRo = details.GalsaRo_MatchType,
            MatchItemNoGalsaRo = details.GalsaRo_MatchItemNo,
            MatchItemNoERP = details.ERP_MatchItemNo,
            IsMatchDocMismatch = details.IsMatchDocMismatch,
        };
    }


}


/// <summary>
/// Raw comparison row keeping both systems' values side by side under ERP_ and GalsaRo_ prefixes.
/// </summary>
public class ExecCompareResponseGReceiveN
{
    public string DocumentDID { get; set; }
    public string DocumentMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public string ERP_StockDepartmentID { get; set; }
    public string GalsaRo_StockDepartmentID { get; set; }
    public string ERP_SupplierID { get; set; }
    public string GalsaRo_SupplierID { get; set; }
    public string ERP_StockID { get; set; }
    public string GalsaRo_StockID { get; set; }
    public string ERP_UOM { get; set; }
    public string GalsaRo_UOM { get; set; }
    public decimal ERP_Quantity { get; set; } = 0;
    public decimal GalsaRo_Quantity { get; set; } = 0;
    public decimal QuantityDifference { get; set; } = 0;
    /// <summary>
    /// These use the same "Y" and "-" defaults as the output row, so an unfilled source row maps to
    /// the same values a fresh output row would have.
    /// </summary>
    public string IsMissingInGalsaRo { get; set; } = "Y";
    public string IsQuantityMismatch { get; set; } = "Y";
    public int ERP_MatchItemNo { get; set; } 
    public int GalsaRo_MatchItemNo { get; set; } 


    public string ERP_MatchDocNo { get; set; } = "-";
    public string GalsaRo_MatchDocNo { get; set; } = "-";
    public string ERP_MatchType { get; set; } = "-";
    public string GalsaRo_MatchType { get; set; } = "-";
    public string IsMatchDocMismatch { get; set; } = "Y";


    public bool IsPendingApproval { get; set; } = false;
    public int ItemNo { get; set; } = 0;

}


public class CompareSupGoodsReceiveNoteListCommandValidator : AbstractValidator<CompareSupGoodsReceiveNoteListCommand>
{
    public CompareSupGoodsReceiveNoteListCommandValidator()
    {
        // Cascade(CascadeMode.Stop) ends a property's rule chain at its first failure. Each
        // message is built in a lambda, so the resource strings are read and formatted only when
        // that rule actually fails. For ConnectionID, the label comes from
        // Company_GalsaroConfigurationID formatted with " ID" and is then placed into
        // Item_IsRequired.
        RuleFor(v => v.ConnectionID).Cascade(CascadeMode.Stop)
                                      .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.Company_GalsaroConfigurationID, " ID")));
        // NotEmpty fails on null and on the type's default value, so an unset date is rejected as
        // well as a missing one.
        RuleFor(v => v.StartDate).Cascade(CascadeMode.Stop)
                                      .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.General_StartDate)));

        // Only presence is checked here. Nothing in this validator requires EndDate to fall on or
        // after StartDate.
        RuleFor(v => v.EndDate).Cascade(CascadeMode.Stop)
                                      .NotEmpty().WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.General_EndDate)));
    }
}
