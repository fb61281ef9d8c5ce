/*
 * Holds the row type used to compare purchase requisition lines between their ERP_ and GalsaRo_
 * values, and the FluentValidation rules for CompareSupPurchaseReqListCommand, which require
 * ConnectionID, StartDate and EndDate to be non-empty.
 */
using Dapper;
using FluentValidation;
using Microsoft.Extensions.Configuration;
using MediatR;
using Microsoft.Data.SqlClient;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Logging;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Services;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using JalreTro.Application.Common.Contracts.Application;
using Microsoft.AspNetCore.Http;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;

namespace JalreTro.Application.Features.v1._0.WelroNia.Supplier
{
    /// <summary>
    /// One comparison row per document line, pairing each ERP_ value with its GalsaRo_ value for
    /// requestor, stock department, stock, unit and quantity, together with the line's ItemNo.
    /// </summary>
    public class ExecCompareResponsePurchaseReq
    {
        public string DocumentDID { get; set; }
        public string DocumentMID { get; set; }
        public DateTime DocumentDate { get; set; }
        public DateTime DeliveryDate { get; set; }
        public string ERP_PORequestorID { get; set; }
        public string GalsaRo_PORequestorID { get; set; }
        public string ERP_StockDepartmentID { get; set; }
        public string GalsaRo_StockDepartmentID { get; set; }
        public string ERP_StockID { get; set; }
        public string GalsaRo_StockID { get; set; }
        public string ERP_UOM { get; set; }
        public string GalsaRo_UOM { get; set; }
        public decimal ERP_Quantity { get; set; } = 0;
        public decimal GalsaRo_Quantity { get; set; } = 0;
        public int ItemNo { get; set; } = 0;
        /// <summary>
        /// Both flags start as Y, and the quantities, ItemNo and difference start at 0, so a row
        /// whose fields are never set reports its line as missing and mismatched.
        /// </summary>
        public string IsMissingInGalsaRo { get; set; } = "Y";
        public string IsQuantityMismatch { get; set; } = "Y";
        public decimal QuantityDifference { get; set; } = 0;
    }
    
    #region Validation
    public class CompareSupPurchaseReqListCommandValidator : AbstractValidator<CompareSupPurchaseReqListCommand>
    {

        public CompareSupPurchaseReqListCommandValidator()
        {

            // Each property has a single NotEmpty rule whose message fills
            // Resource.Item_IsRequired with a field label; for ConnectionID that label is itself
            // built from Company_GalsaroConfigurationID with " ID" as its format argument.
            RuleFor(v => v.ConnectionID)
              .Cascade(CascadeMode.Stop)
              .NotEmpty()
              .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.Company_GalsaroConfigurationID, " ID")));

            // NotEmpty also rejects a value type's default, so an unset date fails here just as a
            // missing one does.
            RuleFor(v => v.StartDate)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_StartDate)));

            RuleFor(v => v.EndDate)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.General_EndDate)));
        }
    }
    #endregion



}
