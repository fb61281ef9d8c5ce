/*
 * Defines a MediatR query that asks for one stock-take cycle by connection and document ID, a
 * response that pairs a setup check result with the cycle, and a FluentValidation validator that
 * requires both IDs. Entity rows become nested DTOs at three levels: the cycle, its M documents
 * and their D lines. The cycle's MapFromEntity takes M and D lists that are already mapped, while
 * the M mapper builds its own D list by calling the D mapper for each entity row. Creator,
 * modifier and closer names are looked up in a supplied user list, with "-" when no match is
 * found.
 */
using FluentValidation;
using MediatR;
using Microsoft.EntityFrameworkCore;
using JalreTro.Application.Common.Contracts.Infrastructure.Persistence;
using JalreTro.Application.Common.Models;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Domain.Entities.Identity;
using JalreTro.Domain.Entities.WelroNia;
using System.ComponentModel.DataAnnotations;
using AppResources = JalreTro.AppResources;

namespace JalreTro.Application.Features.v1._0.WelroNia.Inventory
{
    /// <summary>
    /// The validator below rejects the request when either ID is null, empty or whitespace.
    /// </summary>
    public class GetStockTakeCycleQuery : IRequest<Envelope<GetStockTakeCycleResponse>>
    {
        public string ConnectionID { get; set; }
        public string DocumentMID { get; set; }
    }

    public class GetStockTakeCycleResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        public StockTakeCycleERP StockTakeCycle { get; set; }
    }

    public class StockTakeCycleERP
    {
        /// <summary>
        /// Backing field for TotalQuantity, whose accessors add no logic.
        /// </summary>
        private decimal totalQuantity;

        public string DocumentMID { get; set; }
        public bool IsClosed { get; set; } = false;
        public string ClosedBy { get; set; }
        public string ClosedByName { get; set; }
        public DateTime ClosedDate { get; set; }
        public string ConnectionID { get; set; }
        public string TerminalID { get; set; }
        public string LocationID { get; set; }
        public string Remark { get; set; }
        public string CompanyID { get; set; }
        public decimal TotalQuantity { get => totalQuantity; set => totalQuantity = value; }
        public DateTime? PostDate { get; set; }
        public string PostDocumentNo { get; set; }
        /// <summary>
        /// MapFromEntity does not set Bay and Shelf, so mapped instances keep "NA" here.
        /// </summary>
        public string Bay { get; set; } = "NA";
        public string Shelf { get; set; } = "NA";
        public string ConcurrencyStamp { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public string PostDocumentMID { get; set; }
        public bool IsSyncedToGalsaro { get; set; } = false;
        /// <summary>
        /// Both lists come unchanged from MapFromEntity arguments, and each M item may also hold
        /// its own D list, so a line can appear at two levels.
        /// </summary>
        public List<StockTakeCycleMERP> StockTakeCycleMList { get; set; } = new List<StockTakeCycleMERP>();
        public List<StockTakeCycleDERP> StockTakeCycleDList { get; set; } = new List<StockTakeCycleDERP>();
        public string CreatedBy { get; set; } = "-";
        public string CreatedByName { get; set; } = "-";
        public string ModifiedBy { get; set; } = "-";
        public string ModifiedByName { get; set; } = "-";
        public int TotalDocuments { get; set; } = 0;

        /// <summary>
        /// ClosedBy and CreatedBy are matched against the lowercased user Id without lowercasing
        /// the stored value, so a name is found only when that value is already lowercase.
        /// ModifiedBy is lowercased on both sides. A null ModifiedBy or ClosedBy is checked first
        /// and yields "-", because ToLower on null would throw. A null CreatedBy never equals a
        /// user Id and also ends as "-". IsSyncedToGalsaro needs both a PostDate and a non-empty
        /// PostMID. For example, PostDate set with PostMID "P1" gives true, but PostDate set with
        /// PostMID "" gives false.
        /// </summary>
        public static StockTakeCycleERP MapFromEntity(AcWelroNiaStockTakeCycle documentC, List<StockTakeCycleMERP> mList, List<StockTakeCycleDERP> dList, List<ApplicationUser> userList)
        {

            return new StockTakeCycleERP
            {
                DocumentMID = documentC.AcWelroNiaStockTakeCycleID,
                IsClosed = documentC.IsClosed,
                ClosedBy = documentC.ClosedBy,
                ClosedByName = documentC.ClosedBy == null ? "-" : userList.Where(x => x.Id.ToLower() == documentC.ClosedBy).Select(y => y.FullName).FirstOrDefault() ?? "-",
                ClosedDate = documentC.ClosedDate,
                ConnectionID = documentC.AcWelroNiaConnectionID,
                CompanyID = documentC.AcDYMCompanyID,
                TerminalID = documentC.AcWelroNiaTerminalID,
                LocationID = documentC.AcDYMLocationID,
                Remark = documentC.Remark,
                PostDate = documentC.PostDate,
                PostDocumentNo = documentC.PostMID,
                ConcurrencyStamp = documentC.ConcurrencyStamp,
                IsSyncedToGalsaro = documentC.PostDate != null && !string.IsNullOrEmpty(documentC.PostMID),
                StockTakeCycleMList = mList,
                StockTakeCycleDList = dList,
                CreatedBy = documentC.CreatedBy,
                CreatedByName = userList.Where(x => x.Id.ToLower() == documentC.CreatedBy).Select(y => y.FullName).FirstOrDefault() ?? "-",
                CreatedOn = documentC.CreatedOn,
                ModifiedBy = documentC.ModifiedBy,
                ModifiedByName = documentC.ModifiedBy == null ? "-" : userList.Where(x => x.Id.ToLower() == documentC.ModifiedBy.ToLower()).Select(x => x.FullName).FirstOrDefault() ?? "-",
                ModifiedOn = documentC.ModifiedOn,
                TotalQuantity = (decimal)documentC.TotalQuantity,
                TotalDocuments = documentC.TotalDocuments
            };
        }
    }

    /// <summary>
    /// An M document within a cycle, carrying its own D lines and a check of its declared item
    /// count.
    /// </summary>
    public class StockTakeCycleMERP
    {
        public string DocumentMID { get; set; }
        public DateTime DocumentDate { get; set; }
        public string AcWelroNiaStockTakeCycleID { get; set; }
        public int Status { get; set; }
        public string ConnectionID { get; set; }
        public string TerminalID { get; set; }
        public string LocationID { get; set; }
        public string Remark { get; set; }
        public string CompanyID { get; set; }
        public int TotalItem { get; set; } = 0;
        /// <summary>
        /// Set by MapFromEntity by comparing TotalItem with the number of D rows passed in.
        /// </summary>
        public bool IsTotalItemMatch { get; set; } = false;
        public string ConcurrencyStamp { get; set; }
        public DateTime CreatedOn { get; set; }
        public DateTime? ModifiedOn { get; set; }
        public List<StockTakeCycleDERP> StockTakeCycleDList { get; set; } = new List<StockTakeCycleDERP>();
        public string CreatedBy { get; set; } = "-";
        public string CreatedByName { get; set; } = "-";
        public string ModifiedBy { get; set; } = "-";
        public string ModifiedByName { get; set; } = "-";

        /// <summary>
        /// Every row in list is mapped into this document's D list, so the caller decides which
        /// rows belong to it. IsTotalItemMatch is derived from that same list. For example,
        /// TotalItem 5 with 4 rows gives false, and TotalItem 5 with 5 rows gives true. Name
        /// lookups follow the same case rules as the cycle mapper: CreatedBy must already be
        /// lowercase to match, while ModifiedBy is compared case-insensitively and a null value
        /// gives "-".
        /// </summary>
        public static StockTakeCycleMERP MapFromEntity(AcWelroNiaStockTakeCycleM documentM, List<AcWelroNiaStockTakeCycleD> list, List<ApplicationUser> userList)
        {
            return new StockTakeCycleMERP
            {
                DocumentMID = documentM.AcWelroNiaStockTakeCycleMID,
                DocumentDate = documentM.DocumentDate,
                AcWelroNiaStockTakeCycleID = documentM.AcWelroNiaStockTakeCycleID,
                Status = documentM.Status,
                ConnectionID = documentM.AcWelroNiaConnectionID,
                CompanyID = documentM.AcDYMCompanyID,
                TerminalID = documentM.AcWelroNiaTerminalID,
                LocationID = documentM.AcDYMLocationID,
                Remark = documentM.Remark,
                TotalItem = documentM.TotalItem,
                IsTotalItemMatch = documentM.TotalItem == list.Count,
                ConcurrencyStamp = documentM.ConcurrencyStamp,
                StockTakeCycleDList = list.Select(x => StockTakeCycleDERP.MapFromEntity(x)).ToList(),
                CreatedBy = documentM.CreatedBy,
                CreatedByName = userList.Where(x => x.Id.ToLower() == documentM.CreatedBy).Select(y => y.FullName).FirstOrDefault() ?? "-",
                CreatedOn = documentM.CreatedOn,
                ModifiedBy = documentM.ModifiedBy,
                ModifiedByName = documentM.ModifiedBy == null ? "-" : userList.Where(x => x.Id.ToLower() == documentM.ModifiedBy.ToLower()).Select(x => x.FullName).FirstOrDefault() ?? "-",
                ModifiedOn = documentM.ModifiedOn
            };
        }
    }

    /// <summary>
    /// A single counted line: which stock and unit, the barcode, the quantity and a line number.
    /// </summary>
    public class StockTakeCycleDERP
    {
        /// <summary>
        /// Backing field for Quantity, whose accessors add no logic.
        /// </summary>
        private decimal quantity;

        public string DocumentDID { get; set; }
        public string DocumentMID { get; set; }
        public int ItemNo { get; set; } = 0;
        public string StockID { get; set; }
        public string UnitID { get; set; }
        public string StockBarcode { get; set; }
        public decimal Quantity { get => quantity; set => quantity = value; }
        public string Remark { get; set; }
        public DateTime? PostDate { get; set; }
        public string ConcurrencyStamp { get; set; }

        /// <summary>
        /// Copies fields one to one from the entity without lookups or derived values. DocumentMID
        /// links the line back to its M document.
        /// </summary>
        public static StockTakeCycleDERP MapFromEntity(AcWelroNiaStockTakeCycleD documentD)
        {
            return new StockTakeCycleDERP
            {
                DocumentMID = documentD.AcWelroNiaStockTakeCycleMID,
                DocumentDID = documentD.AcWelroNiaStockTakeCycleDID,
                StockID = documentD.AcDYMStockID,
                UnitID = documentD.AcDYMUOMID,
                StockBarcode = documentD.StockBarcode,
                Quantity = documentD.Quantity,
                ItemNo = documentD.ItemNo,
                Remark = documentD.Remark,
                PostDate = documentD.PostDate,
                ConcurrencyStamp = documentD.ConcurrencyStamp
            };
        }
    }

    /// <summary>
    /// Rules for GetStockTakeCycleQuery, one per ID.
    /// </summary>
    public class GetStockTakeCycleQueryValidator : AbstractValidator<GetStockTakeCycleQuery>
    {
        public GetStockTakeCycleQueryValidator()
        {
            // With Cascade Stop only the first failing check on a property reports. Here that is
            // NotEmpty, which fails on null, empty or whitespace strings.
            RuleFor(v => v.ConnectionID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_ConnectionID, " ID")));

            // Same rule as the connection ID, with a message built around the stock-take cycle
            // label.
            RuleFor(v => v.DocumentMID)
                .Cascade(CascadeMode.Stop)
                .NotEmpty()
                .WithMessage(m => string.Format(AppResources.Resource.Item_IsRequired, string.Format(AppResources.Resource.WelroNia_StockTakeCycle)));
        }
    }
}
