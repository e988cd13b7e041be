/*
 * Place read view extended with its full meter list.
 */
using System.Collections.Generic;

namespace TORDALIN.Local.DTO.Place
{
    public class PlaceGetExtraDTO : PlaceGetDTO
    {
        public List<MeterGetDTO> Meters { get; set; }
    }
}
