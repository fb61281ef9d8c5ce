/*
 * Logs one app login by ERP user ID, with optional connection ID, app version and type, and device
 * ID and name, plus audit and concurrency stamp fields.
 */
using JalreTro.Domain.Common.Contracts;
using System;


namespace JalreTro.Domain.Entities
{
    public class SysAppLoginLog : IAuditable, IConcurrencyStamp
    {
        public string SysAppLoginLogID { get; set; } = default!;
        /// <summary>
        /// Only the log ID and the ERP user ID are non-nullable strings; the connection, app and
        /// device details can stay null.
        /// </summary>
        public string ERPUserID { get; set; } = default!;
        public string? ConnectionID { get; set; }
        public string? AppVersion { get; set; }
        public string? AppType { get; set; }
        public string? DeviceID { get; set; }
        public string? DeviceName { get; set; }

        public string CreatedBy { get; set; } = default!;
        public DateTime CreatedOn { get; set; } = default!;
        public string? ModifiedBy { get; set; } = default!;
        public DateTime? ModifiedOn { get; set; } = default!;
        public string? DeletedBy { get; set; } = default!;
        public DateTime? DeletedOn { get; set; } = default!;
        public string? ConcurrencyStamp { get; set; } = default!;
    }
}
