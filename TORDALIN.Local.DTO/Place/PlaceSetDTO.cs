/*
 * Input for setting a place: a required name, descriptive fields, a sort number, grid and feed-in
 * prices with their unit, and an image value in ImageUrl64.
 */
using System.ComponentModel.DataAnnotations;

namespace TORDALIN.Local.DTO.Place
{
    public class PlaceSetDTO
    {
        [Required(ErrorMessage = "validate.name-required")]
        public string Name { get; set; }
        public string Remark { get; set; }
        public string Location { get; set; }
        public int SortNo { get; set; }

        public decimal? Price { get; set; }
        public string PriceUnit { get; set; }
        public decimal? FeedInPrice { get; set; }
        public string ImageUrl64 { get; set; }
    }
}
