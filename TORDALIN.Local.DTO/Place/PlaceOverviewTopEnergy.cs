namespace TORDALIN.Local.DTO.Place
{
    /// <summary>
    /// Headline figures: today, month and year come from periods, Total from meter or log sums.
    /// </summary>
    public class PlaceOverviewTopEnergy
    {
        /// <summary>
        /// W
        /// A single power
        /// </summary>
        public decimal? PowerNow { get; set; }

        /// <summary>
        /// All nullable; null means no data, not zero.
        /// </summary>
        public decimal? EnergyToday { get; set; }
        public decimal? EnergyMonth { get; set; }
        public decimal? EnergyYear { get; set; }
        /// <summary>
        /// from meter total
        /// </summary>
        public decimal? EnergyTotal { get; set; }

        public decimal? BillToday { get; set; }
        public decimal? BillMonth { get; set; }
        public decimal? BillYear { get; set; }
        /// <summary>
        /// sum from place meter log
        /// </summary>
        public decimal? BillTotal { get; set; }

        public decimal? ToGridToday { get; set; }
        public decimal? ToGridMonth { get; set; }
        public decimal? ToGridYear { get; set; }
        /// <summary>
        /// meter feed-in energy
        /// </summary>
        public decimal? ToGridTotal { get; set; }

        public decimal? IncomeToday { get; set; }
        public decimal? IncomeMonth { get; set; }
        public decimal? IncomeYear { get; set; }
        /// <summary>
        /// sum from place meter log
        /// </summary>
        public decimal? IncomeTotal { get; set; }
        /// <summary>
        /// currency
        /// </summary>
        public string PriceUnit { get; set; }
    }
}
