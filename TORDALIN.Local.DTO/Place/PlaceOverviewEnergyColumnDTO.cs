/*
 * One time-labelled column of grid export, grid import, yield and self-use. PlaceEnergyBillDTO
 * extends it with money figures.
 */
namespace TORDALIN.Local.DTO.Place
{
    public class PlaceOverviewEnergyColumnDTO
    {
        /// <summary>
        /// utc local time format string
        /// </summary>
        public string TimeString { get; set; }
        public decimal? ToGrid { get; set; }
        public decimal? FromGrid { get; set; }
        public decimal? Yield { get; set; }
        public decimal? SelfUse { get; set; }
    }
}
