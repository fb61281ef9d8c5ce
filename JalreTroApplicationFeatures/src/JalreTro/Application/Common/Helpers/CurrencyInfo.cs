namespace JalreTro.Application.Common.Helpers
{
    /// <summary>
    /// One AcCurrency row as the currency list and the report filter carry it.
    /// </summary>
    public class CurrencyInfo
    {
        public string CurrencyID { get; set; }
        public string? CurrencyDesc { get; set; }
        public string? CurrencySymbol { get; set; }
        public decimal ExchangeRate { get; set; }
    }
}
