namespace JalreTro.Application.Common.Helpers
{
    /// <summary>
    /// Filter of the ERP account list.
    /// </summary>
    public class GalsaRoAccountFilter
    {
        public string? AcCompanyID { get; set; }
        public string? AccountNo { get; set; }
        public string? IsLeafNode { get; set; }
        public string? AcAccountSpecialTypeID { get; set; }
    }
}
