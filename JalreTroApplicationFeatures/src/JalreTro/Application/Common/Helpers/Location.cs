namespace JalreTro.Application.Common.Helpers
{
    /// <summary>
    /// One ERP location with its SEP link: Status 0 linked to this connection, 1 to another, 2 to none.
    /// </summary>
    public class Location
    {
        public string AcLocationID { get; set; }
        public string AcLocationDesc { get; set; }
        public int Status { get; set; }
        public bool IsChecked { get; set; }
        public bool IsDisabled { get; set; }
    }
}
