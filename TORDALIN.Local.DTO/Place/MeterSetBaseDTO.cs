/*
 * Settings shared by the meter add, get and sub-meter DTOs: a name, a use type checked against a
 * fixed list, a coefficient, and a cloud forwarding flag.
 */
using GW.Basic.Validations;
using System.ComponentModel.DataAnnotations;

namespace TORDALIN.Local.DTO.Place
{
    public class MeterSetBaseDTO
    {
        public string Name { get; set; }

        /// <summary>
        /// grid inverter or load
        /// </summary>
        [ExistInString(new string[] { "grid", "inverter", "load" }, ErrorMessage = "validate.invalid-meter-use-type")]
        public string UseType { get; set; }

        /// <summary>
        /// Inclusive range of 1 to 400. A null Coefficient passes, because Range skips null.
        /// </summary>
        [Range(1, 400, ErrorMessage = "validate.invalid-meter-coefficient")]
        public int? Coefficient { get; set; }

        public bool ForwardToCloud { get; set; }
    }
}
