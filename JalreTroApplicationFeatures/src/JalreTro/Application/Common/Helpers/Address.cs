/*
 * Plain data holder for one ship-to address of a customer: four address lines, two phones, fax,
 * two contacts and an attention line, linked to its customer by AcCustomerID. CustomerInfo carries
 * a list of these as ShippingAddresses.
 */
namespace JalreTro.Application.Common.Helpers
{
    /// <summary>
    /// One ship-to address of a customer (AcCusShipToAddress row).
    /// </summary>
    public class Address
    {
        public string? AcCusShipToAddressID { get; set; }
        public string? AcCustomerID { get; set; }
        public string? ShipToAddress1 { get; set; }
        public string? ShipToAddress2 { get; set; }
        public string? ShipToAddress3 { get; set; }
        public string? ShipToAddress4 { get; set; }
        public string? ShipToPhone1 { get; set; }
        public string? ShipToPhone2 { get; set; }
        public string? ShipToFax { get; set; }
        public string? ShipToContact1 { get; set; }
        public string? ShipToContact2 { get; set; }
        public string? ShipToAttention { get; set; }
        /// <summary>
        /// An int here, unlike the decimal ItemDisplaySeq of AcCusQuotationD.
        /// </summary>
        public int ItemDisplaySeq { get; set; }
        public int Stamp { get; set; }
    }
}
