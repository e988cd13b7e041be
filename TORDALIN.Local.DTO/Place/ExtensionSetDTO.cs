/*
 * Input for setting an extension. It has the same fields as ExtensionGetDTO minus the Id and the
 * place and meter names.
 */
using System;

namespace TORDALIN.Local.DTO.Place
{
    public class ExtensionSetDTO
    {
        public string Type { get; set; }
        public Guid? PlaceId { get; set; }
        public Guid? MeterId { get; set; }
        public string APIKey { get; set; }
        public string DeviceId { get; set; }
        public string Data1 { get; set; }
        public string Data2 { get; set; }
        public bool IsActive { get; set; }
    }
}
