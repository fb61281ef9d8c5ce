/*
 * Builds a flat delivery-order view from a stored header entity, its detail rows and the
 * application users. MapFromEntity copies the header fields one by one and maps each detail row
 * through CusDeliveryOrderDERP.MapFromEntity. It also works out the sync state, whether the
 * header's item count matches the detail rows passed in, and the creator and modifier display
 * names found in the user list. The list handler calls it with an empty detail list, and the
 * single-document handler calls it with the rows it loads.
 */
using JalreTro.Domain.Entities.Identity;
using JalreTro.Domain.Entities.WelroNia;
using System;
using System.Collections.Generic;
using System.Linq;

namespace JalreTro.Application.Features.v1._0.WelroNia.Customer;
public class CusDeliveryOrderERP
{
    public string DocumentMID { get; set; }
    public DateTime DocumentDate { get; set; }
    public DateTime DeliveryDate { get; set; }
    public int Status { get; set; }
    public string ConnectionID { get; set; }
    public string TerminalID { get; set; }
    public string LocationID { get; set; }
    public string CustomerID { get; set; }
    public string SalesmanID { get; set; }
    public string TermID { get; set; }
    public string CurrencyID { get; set; }
    public decimal CurrencyRate { get; set; } = 0;
    public string Remark { get; set; }
    public string CompanyID { get; set; }
    public DateTime? PostDate { get; set; }
    public string PostDocumentNo { get; set; }
    public string ConcurrencyStamp { get; set; }
    public DateTime CreatedOn { get; set; }
    public DateTime? ModifiedOn { get; set; }

    //ShipTo
    public string ShipToRemark { get; set; }
    public string ShipToShipVia { get; set; }
    public string ShipToAddress1 { get; set; }
    public string ShipToAddress2 { get; set; }
    public string ShipToAddress3 { get; set; }
    public string ShipToAddress4 { get; set; }
    public string ShipToPhone1 { get; set; }
    public string ShipToPhone2 { get; set; }
    public string ShipToFax { get; set; }
    public string ShipToContact1 { get; set; }
    public string ShipToContact2 { get; set; }
    public string ShipToAttention { get; set; }

    public int TotalItem { get; set; } = 0;
    /// <summary>
    /// True when the header's TotalItem equals the number of detail rows given to MapFromEntity, so
    /// its meaning depends on the list the caller passes, not only on the database.
    /// </summary>
    public bool IsTotalItemMatch { get; set; } = false;
    public bool IsPendingApproval { get; set; } = false;
    public bool IsSyncedToGalsaro { get; set; } = false;

    /// <summary>
    /// Starts empty, so an instance made with new can be enumerated without a null check.
    /// </summary>
    public List<CusDeliveryOrderDERP> CusDeliveryOrderDList { get; set; } = new List<CusDeliveryOrderDERP>();
    /// <summary>
    /// These names default to "-", so a bare instance, such as the one returned when setup is
    /// incomplete, shows "-" rather than null.
    /// </summary>
    public string CreatedBy { get; set; } = "-";
    public string CreatedByName { get; set; } = "-";
    public string ModifiedBy { get; set; } = "-";
    public string ModifiedByName { get; set; } = "-";

    /// <summary>
    /// Both list and userList must be non-null, because LINQ Select and Where throw on a null
    /// source.
    /// </summary>
    public static CusDeliveryOrderERP MapFromEntity(AcWelroNiaCusDeliveryOrderM documentM, List<AcWelroNiaCusDeliveryOrderD> list, List<ApplicationUser> userList)
    {
        // IsSyncedToGalsaro needs both a PostDate and a non-empty PostMID, so a post date with an
        // empty number gives false. IsTotalItemMatch compares TotalItem with list.Count: TotalItem
        // 3 with three rows gives true, but with an empty list it is true only when TotalItem is
        // 0. Names are matched by Id without regard to case through ToLower, taking the first
        // match's FullName, or "-" when nothing matches. ModifiedByName is "-" outright for a null
        // ModifiedBy, because ?? binds tighter than ?: and so applies only to the lookup branch.
        return new CusDeliveryOrderERP()
        {
            DocumentMID = documentM.AcWelroNiaCusDeliveryOrderMID,
            DocumentDate = documentM.DocumentDate,
            DeliveryDate = documentM.DeliveryDate,
            Status = documentM.Status,
            ConnectionID = documentM.AcWelroNiaConnectionID,
            CompanyID = documentM.AcDYMCompanyID,
            TerminalID = documentM.AcWelroNiaTerminalID,
            LocationID = documentM.AcDYMLocationID,
            IsPendingApproval = documentM.IsPendingApproval,
            CustomerID = documentM.AcDYMCustomerID,
            SalesmanID = documentM.AcDYMSalesmanID,
            TermID = documentM.AcDYMTermID,
            CurrencyID = documentM.AcDYMCurrencyID,
            CurrencyRate = documentM.AcDYMCurrencyRate,
            Remark = documentM.Remark,
            PostDate = documentM.PostDate,
            PostDocumentNo = documentM.PostMID,
            IsSyncedToGalsaro = documentM.PostDate != null && !string.IsNullOrEmpty(documentM.PostMID),
            TotalItem = documentM.TotalItem,
            IsTotalItemMatch = documentM.TotalItem == list.Count,
            ConcurrencyStamp = documentM.ConcurrencyStamp,
            CusDeliveryOrderDList = list.Select(x => CusDeliveryOrderDERP.MapFromEntity(x)).ToList(),
            CreatedBy = documentM.CreatedBy,
            CreatedByName = userList.Where(x => x.Id.ToLower() == documentM.CreatedBy.ToLower()).Select(x => x.FullName).FirstOrDefault() ?? "-",
            CreatedOn = documentM.CreatedOn,
            ModifiedBy = documentM.ModifiedBy,
            ModifiedByName = documentM.ModifiedBy == null ? "-" : userList.Where(x => x.Id.ToLower() == documentM.ModifiedBy.ToLower()).Select(x => x.FullName).FirstOrDefault() ?? "-",
            ModifiedOn = documentM.ModifiedOn,

            ShipToRemark = documentM.ShipToRemark,
            ShipToShipVia = documentM.ShipToShipVia,
            ShipToAddress1 = documentM.ShipToAddress1,
            ShipToAddress2 = documentM.ShipToAddress2,
            ShipToAddress3 = documentM.ShipToAddress3,
            ShipToAddress4 = documentM.ShipToAddress4,
            ShipToContact1 = documentM.ShipToContact1,
            ShipToContact2 = documentM.ShipToContact2,
            ShipToPhone1 = documentM.ShipToPhone1,
            ShipToPhone2 = documentM.ShipToPhone2,
            ShipToFax = documentM.ShipToFax,
            ShipToAttention = documentM.ShipToAttention,
        };
    }
}
