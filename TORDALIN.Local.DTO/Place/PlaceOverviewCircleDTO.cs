/*
 * Four nullable energy figures for a place overview: yield, feed-in, load and battery.
 */
namespace TORDALIN.Local.DTO.Place
{
    public class PlaceOverviewCircleDTO
    {
        public decimal? Yield { get; set; }
        public decimal? Feedin { get; set; }
        public decimal? Load { get; set; }
        public decimal? Battery { get; set; }
    }
}
