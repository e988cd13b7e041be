/*
 * Place read view: identity, descriptive fields, sort order, the add time as a preformatted
 * string, grid and feed-in prices with their unit, meter count, type and image URL.
 */
using System;

namespace TORDALIN.Local.DTO.Place
{
    public class PlaceGetDTO
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Remark { get; set; }
        public string Location { get; set; }
        public int SortNo { get; set; }
        public string AddTime { get; set; }

        /// <summary>
        /// auto use setting currency & dd0.1234unit
        /// </summary>
        public decimal? Price { get; set; }
        public string PriceUnit { get; set; }
        /// <summary>
        /// auto use setting currency & dd0.1234unit
        /// </summary>
        public decimal? FeedInPrice { get; set; }

        /// <summary>
        /// Only a count; PlaceGetExtraDTO adds the meters themselves.
        /// </summary>
        public int MeterCount { get; set; }
        public string Type { get; set; }
        public string ImageUrl { get; set; }
    }
}
