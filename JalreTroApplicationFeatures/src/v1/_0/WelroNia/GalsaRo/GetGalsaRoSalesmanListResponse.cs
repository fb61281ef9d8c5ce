/*
 * Shapes the salesman list reply around the setup result and a UTC sync stamp; each salesman's
 * strings start null until the mapped columns are assigned.
 */
using System;
using System.Collections.Generic;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Domain.Entities;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    public class GetGalsaRoSalesmanListResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        public DateTime SyncedDate { get; set; }
        public List<GalsaRoSalesman> SalesmanList { get; set; } = new List<GalsaRoSalesman>();
    }

    public class GalsaRoSalesman
    {
        public string AcSalesmanID { get; set; } = null!;
        public string AcSalesmanName { get; set; } = null!;
        public string AcSalesmanGroupID { get; set; }
    }
}
