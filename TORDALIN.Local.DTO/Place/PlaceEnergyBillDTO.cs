/*
 * One time column of place energy: the inherited grid, yield and self-use figures, extended with
 * currency, self-use percent, bill, income, saving and total saving.
 */
namespace TORDALIN.Local.DTO.Place
{
    public class PlaceEnergyBillDTO: PlaceOverviewEnergyColumnDTO
    {
        /// <summary>
        /// currency
        /// </summary>
        public string PriceUnit { get; set; }
        public decimal? SelfUsePercent { get; set; }
        public decimal? Bill { get; set; }

        public decimal? Income { get; set; }
        /// <summary>
        /// save money = bill + income
        /// </summary>
        public decimal? Saving { get; set; }
        public decimal? TotalSaving { get; set; }
    }
}
