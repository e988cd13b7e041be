/*
 * Input for adding a meter: the base settings plus a required SN, a remark, a TypeId limited to 1
 * or 3 by its validation attribute, and sub-meters.
 */
using GW.Basic.Validations;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;

namespace TORDALIN.Local.DTO.Place
{
    public class MeterAddDTO : MeterSetBaseDTO
    {
        [Required(ErrorMessage = "validate.sn-required")]
        public string SN { get; set; }

        public string Remark { get; set; }

        /// <summary>
        /// 1 : 单相费能表
        /// 3 : 三相三线电能表
        /// </summary>
        [ExistInInt(new[] { 1, 3 }, ErrorMessage = "validate.invalid-meter-type")]
        public int TypeId { get; set; }

        /// <summary>
        /// Each entry holds only base settings.
        /// </summary>
        public List<MeterSetBaseDTO> Subs { get; set; }
    }
}
