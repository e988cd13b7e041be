/*
 * Power chart data: series names plus rows, each with a time label T and up to three nullable
 * values, A1 to A3.
 */
using System.Collections.Generic;

namespace TORDALIN.Local.DTO.Place
{
    public class PlaceOverviewPowerDTO
    {
        public List<string> Series { get; set; }
        public List<PlaceOverviewPowerDataDTO> List { get; set; }
    }
    public class PlaceOverviewPowerDataDTO {
        public string T { get; set; }
        public decimal? A1 { get; set; }
        public decimal? A2 { get; set; }
        public decimal? A3 { get; set; }
    }
}
