namespace TORDALIN.Local.DTO.Place
{
    /// <summary>
    /// Yield and bill summary; the formulas are given on each field.
    /// </summary>
    public class PlaceOverviewYieldBillDTO
    {
        public string PriceUnit { get; set; }

        /// <summary>
        /// Unlike other summaries these are non-nullable, so missing data shows as 0.
        /// </summary>
        public decimal Yield { get; set; }
        public decimal ToGrid { get; set; }
        /// <summary>
        /// Yield - ToGrid
        /// </summary>
        public decimal SelfUse { get; set; }
        public decimal Consumption { get; set; }
        /// <summary>
        /// = ToGrid * Price
        /// </summary>
        public decimal Bill { get; set; }
        /// <summary>
        /// = ToGrid * FeedInPrice
        /// </summary>
        public decimal Income { get; set; }

        /// <summary>
        /// = SelfUse * Price
        /// </summary>
        public decimal SelfUseFee { get; set; }

        /// <summary>
        /// Yield / Consumption
        /// </summary>
        public decimal SelfUsePercent { get; set; }
    }
}
