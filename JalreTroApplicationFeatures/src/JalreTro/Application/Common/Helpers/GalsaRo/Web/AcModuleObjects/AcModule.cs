/*
 * Flat menu entry pairing a module header ID and description with a detail ID and description,
 * plus its object ID, URL, icon and ParentID.
 */
namespace JalreTro.Application.Common.Helpers.GalsaRo.Web.AcModuleObjects
{
    /// <summary>
    /// One ERP menu entry (AcModuleH joined to AcModuleD).
    /// </summary>
    public class AcModule
    {
        public string ParentID { get; set; }
        public string AcModuleHID { get; set; }
        public string AcModuleHDesc { get; set; }
        public string AcModuleDID { get; set; }
        public string AcModuleDDesc { get; set; }
        public string AcObjectID { get; set; }
        public string Url { get; set; }
        public string Icon { get; set; }
    }
}
