/*
 * One history point: a time label T and a jagged array of nullable readings.
 */
namespace TORDALIN.Local.DTO.Place
{
    public class MeterDataHistoryDTO
    {
        public string T { get; set; }
        public decimal?[][] Data { get; set; }
    }
}
