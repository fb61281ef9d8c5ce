/*
 * Shapes the location list reply: the setup result, a UTC sync stamp that stays at DateTime's
 * default when setup is missing, and the copied procedure rows.
 */
using System;
using System.Collections.Generic;
using JalreTro.Application.Features.v1_0.Shared.Functions.CheckWelroNiaSetup;
using JalreTro.Domain.Entities;

namespace JalreTro.Application.Features.v1._0.WelroNia.GalsaRo
{
    public class GetGalsaRoLocationListResponse
    {
        public CheckWelroNiaSetupResponse CheckWelroNiaSetup { get; set; }
        public DateTime SyncedDate { get; set; }
        /// <summary>
        /// Starts as an empty list, so it is not null unless a caller assigns null.
        /// </summary>
        public List<GalsaRoLocation> LocationList { get; set; } = new List<GalsaRoLocation>();
    }

    public class GalsaRoLocation
    {
        /// <summary>
        /// The null! initializers only silence nullable warnings; each string starts null until
        /// assigned.
        /// </summary>
        public string AcLocationID { get; set; } = null!;
        public string AcLocationName { get; set; } = null!;
        public string AcCompanyID { get; set; } = null!;
        public string Address1 { get; set; } = null!;
        public string Address2 { get; set; } = null!;
        public string Address3 { get; set; } = null!;
        public string Address4 { get; set; } = null!;
        public string Phone1 { get; set; } = null!;
        public string Phone2 { get; set; } = null!;
        public string Fax { get; set; }
        public string Contact1 { get; set; } = null!;
        public string Contact2 { get; set; } = null!;
        public string Attention { get; set; } = null!;
    }
}
