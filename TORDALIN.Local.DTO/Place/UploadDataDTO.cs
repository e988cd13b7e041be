/*
 * Reading upload for the meter with the required SN, carrying a flat Data array and a jagged Datas
 * array.
 */
using System.ComponentModel.DataAnnotations;

namespace TORDALIN.Local.DTO.Place
{
    public class UploadDataDTO
    {
        [Required(ErrorMessage = "validate.sn-required")]
        public string SN { get; set; }
        public decimal?[] Data { get; set; }
        public decimal?[][] Datas { get; set; }
    }
}
