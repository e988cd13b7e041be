/*
 * Update input that reuses MeterAddDTO's fields and validation unchanged.
 */
namespace TORDALIN.Local.DTO.Place
{
    public class MeterUpdateDTO : MeterAddDTO
    {
    }
}
