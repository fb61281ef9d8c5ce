/*
 * Defines a record of settable properties that pairs an object ID, an action and a user group with
 * allow and enable flags and optional claims.
 */
using System;

namespace JalreTro.Application.Common.Helpers
{
    public class AccessRight
    {
        public string Id { get; set; }
        public string ObjectID { get; set; }
        public string Action { get; set; }
        public string UserGroup { get; set; }
        public bool IsAllow { get; set; }
        public bool IsEnable { get; set; }
        public string? Claims { get; set; }
    }
}
