/*
 * Line chart data: named series plus rows, each with a time label T and an array V of nullable
 * decimals.
 */
using System.Collections.Generic;

namespace TORDALIN.Local.DTO
{
    public class LineReportDTO
    {
        public List<LineReportSeriesDTO> Series { get; set; }
        public List<LineReportDataDTO> List { get; set; }
    }
    public class LineReportSeriesDTO { 
        public string Name { get; set; }
    }
    public class LineReportDataDTO { 
        public string T { get; set; }
        public decimal?[] V { get; set; }
    }
}
