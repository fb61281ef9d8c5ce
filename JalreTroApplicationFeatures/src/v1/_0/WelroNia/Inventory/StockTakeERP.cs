/*
 * Turns a stored stock count header and its line entities into read models, and checks the query
 * that asks for one. StockTakeERP.MapFromEntity copies the header fields, maps every line through
 * StockTakeDERP.MapFromEntity, and looks up display names for the creator, modifier, assigner and
 * assignee in a user list the caller supplies. It also derives flags and counts from the header
 * and lines, so the caller must load the header, its lines and the users before calling it. The
 * validator's single rule requires a non-blank ConnectionID on GetStockTakeQuery.
 */
using MediatR;
using JalreTro.Application.Common.Models;
using JalreTro.AppResources;
using JalreTro.Domain.Entities.WelroNia;
using FluentValidation;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using JalreTro.Domain.Entities.Identity;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    /// <summary>
    /// Read view of one stock count header, with its lines, user display names and item totals.
    /// </summary>
    public class StockTakeERP
    {
        public string DocumentMID { get; set; }

        public DateTime DocumentDate { get; set; }

        public int Status { get; set; }

        public string ConnectionID { get; set; }

        public string TerminalID { get; set; }

        public string LocationID { get; set; }

        public string Remark { get; set; }

        /// <summary>
        /// Copied from the header's stored count, not recomputed from the lines.
        /// </summary>
        public int TotalItem { get; set; } = 0;

        public bool IsTotalItemMatch { get; set; } = false;

        public string CompanyID { get; set; }

        public DateTime? PostDate { get; set; }

        public string PostDocumentNo { get; set; }

        /// <summary>
        /// True only when the header has both a PostDate and a non-empty PostMID; if either is
        /// missing it is false.
        /// </summary>
        public bool IsSyncedToGalsaro { get; set; } = false;

        public string ConcurrencyStamp { get; set; }

        /// <summary>
        /// MapFromEntity fills this in the same order as the list passed in; nothing here sorts it.
        /// </summary>
        public List<StockTakeDERP> StockTakeDList { get; set; } = new List<StockTakeDERP>();

        /// <summary>
        /// The "-" defaults on the user fields hold only for objects built outside MapFromEntity,
        /// which overwrites them. A null ModifiedBy, AssignedBy or AssignedTo on the entity is
        /// copied as null, while its matching name field becomes "-".
        /// </summary>
        public string CreatedBy { get; set; } = "-";

        /// <summary>
        /// Found by comparing lower-cased user IDs, so "ABC" matches "abc". The FullName of the
        /// first match is used, and no match or a null FullName gives "-".
        /// </summary>
        public string CreatedByName { get; set; } = "-";

        public DateTime CreatedOn { get; set; }

        public string ModifiedBy { get; set; } = "-";

        public string ModifiedByName { get; set; } = "-";

        public DateTime? ModifiedOn { get; set; }

        public string AssignedBy { get; set; } = "-";

        public string AssignedByName { get; set; } = "-";

        public string AssignedTo { get; set; } = "-";

        public string AssignedToName { get; set; } = "-";

        public DateTime? AssignedOn { get; set; }

        /*** Additional Field ***/
        public int TotalPendingItem { get; set; } = 0;

        /// <summary>
        /// The header's stored count is used when it is non-zero, and zero falls back to counting
        /// lines. For example, stored 0 with 5 lines, 2 of them IsPendingReStockTake, gives 2
        /// pending and 3 verified. Each count falls back on its own, so a stored pending of 4 with
        /// a stored verified of 0 takes verified from the lines.
        /// </summary>
        public int TotalVerifiedItem { get; set; } = 0;

        /// <summary>
        /// All three arguments and documentM.CreatedBy must be non-null; the other user IDs may be
        /// null and then map to "-".
        /// </summary>
        public static StockTakeERP MapFromEntity(AcWelroNiaStockTakeM documentM, List<AcWelroNiaStockTakeD> list, List<ApplicationUser> userList)
        {
            // IsTotalItemMatch is true only when the stored TotalItem equals the number of lines
            // passed in, e.g. TotalItem 5 with 4 lines gives false.
            return new StockTakeERP()
            {
                DocumentMID = documentM.AcWelroNiaStockTakeMID,
                DocumentDate = documentM.DocumentDate,
                Status = documentM.Status,
                ConnectionID = documentM.AcWelroNiaConnectionID,
                CompanyID = documentM.AcDYMCompanyID,
                TerminalID = documentM.AcWelroNiaTerminalID,
                LocationID = documentM.AcDYMLocationID,
                Remark = documentM.Remark,
                PostDate = documentM.PostDate,
                PostDocumentNo = documentM.PostMID,
                TotalItem = documentM.TotalItem,
                IsTotalItemMatch = documentM.TotalItem == list.Count,
                IsSyncedToGalsaro = documentM.PostDate == null || string.IsNullOrEmpty(documentM.PostMID) ? false : true,
                ConcurrencyStamp = documentM.ConcurrencyStamp,
                StockTakeDList = list.Select(x => StockTakeDERP.MapFromEntity(x)).ToList(),
                CreatedBy = documentM.CreatedBy,
                CreatedByName = userList.Where(x => x.Id.ToLower() == documentM.CreatedBy.ToLower()).Select(x => x.FullName).FirstOrDefault() ?? "-",
                CreatedOn = documentM.CreatedOn,
                ModifiedBy = documentM.ModifiedBy,
                ModifiedByName = documentM.ModifiedBy == null ? "-" : userList.Where(x => x.Id.ToLower() == documentM.ModifiedBy.ToLower()).Select(x => x.FullName).FirstOrDefault() ?? "-",
                ModifiedOn = documentM.ModifiedOn,
                AssignedBy = documentM.AssignedBy,
                AssignedByName = documentM.AssignedBy == null ? "-" : userList.Where(x => x.Id.ToLower() == documentM.AssignedBy.ToLower()).Select(x => x.FullName).FirstOrDefault() ?? "-",
                AssignedOn = documentM.AssignedOn,
                AssignedTo = documentM.AssignedTo,
                AssignedToName = documentM.AssignedTo == null ? "-" : userList.Where(x => x.Id.ToLower() == documentM.AssignedTo.ToLower()).Select(x => x.FullName).FirstOrDefault() ?? "-",
                TotalPendingItem = documentM.TotalPendingItem == 0 ? list.Where(x => x.IsPendingReStockTake).ToList().Count : documentM.TotalPendingItem,
                TotalVerifiedItem = documentM.TotalVerifiedItem == 0 ? list.Where(x => !x.IsPendingReStockTake).ToList().Count : documentM.TotalVerifiedItem,
            };
        }
    }

    /// <summary>
    /// Read view of one stock count line, built from a line entity by MapFromEntity.
    /// </summary>
    public class StockTakeDERP
    {
        public string DocumentDID { get; set; }

        public string DocumentMID { get; set; }

        public string StockID { get; set; }

        public string UnitID { get; set; }

        public string Description { get; set; }

        public string StockBarcode { get; set; }

        public decimal Quantity { get; set; } = 0;

        /// <summary>
        /// Mapped from the same source field as Quantity, so both start equal.
        /// </summary>
        public decimal NewQuantity { get; set; } = 0;

        /// <summary>
        /// Copied from the entity's own OldQuantity, separate from the Quantity source.
        /// </summary>
        public decimal OldQuantity { get; set; } = 0;

        public bool IsPending { get; set; } = true;

        public bool IsPendingReStockTake { get; set; } = false;

        /// <summary>
        /// The "U" default holds only outside MapFromEntity, which copies the entity's DetailsType,
        /// even a null one.
        /// </summary>
        public string DetailsType { get; set; } = "U";

        public int ItemNo { get; set; } = 0;

        public string Remark { get; set; }

        public DateTime? PostDate { get; set; }

        public string ConcurrencyStamp { get; set; }

        /// <summary>
        /// Copies one line entity field by field; documentD must be non-null or the first property
        /// read throws.
        /// </summary>
        public static StockTakeDERP MapFromEntity(AcWelroNiaStockTakeD documentD)
        {
            return new StockTakeDERP()
            {
                DocumentMID = documentD.AcWelroNiaStockTakeMID,
                DocumentDID = documentD.AcWelroNiaStockTakeDID,
                StockID = documentD.AcDYMStockID,
                UnitID = documentD.AcDYMUOMID,
                Description = documentD.Description,
                StockBarcode = documentD.StockBarcode,
                Quantity = documentD.Quantity,
                NewQuantity = documentD.Quantity,
                OldQuantity = documentD.OldQuantity,
                IsPending = documentD.IsPending,
                IsPendingReStockTake = documentD.IsPendingReStockTake,
                DetailsType = documentD.DetailsType,
                ItemNo = documentD.ItemNo,
                Remark = documentD.Remark,
                PostDate = documentD.PostDate,
                ConcurrencyStamp = documentD.ConcurrencyStamp,
            };
        }
    }
}

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    /// <summary>
    /// Checks GetStockTakeQuery with one rule on ConnectionID.
    /// </summary>
    public class GetStockTakeQueryValidator : AbstractValidator<GetStockTakeQuery>
    {
        /// <summary>
        /// Cascade Stop ends the rule chain at its first failure, so ConnectionID reports at most
        /// one error.
        /// </summary>
        public GetStockTakeQueryValidator()
        {
            // NotEmpty rejects null, empty and whitespace-only IDs; the message puts the
            // connection label plus " ID" into the required-item text.
            RuleFor(v => v.ConnectionID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(Resource.Item_IsRequired, string.Format(Resource.WelroNia_ConnectionID, " ID")));
        }
    }
}
