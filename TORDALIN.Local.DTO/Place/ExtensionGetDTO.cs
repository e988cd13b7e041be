/*
 * Read view of an extension: optional place and meter ids with their display names, an API key, a
 * device id, two data strings and an active flag.
 */
using System;

namespace TORDALIN.Local.DTO.Place
{
    public class ExtensionGetDTO
    {
        public Guid Id { get; set; }
        public string Type { get; set; }
        public Guid? PlaceId { get; set; }
        public string PlaceName { get; set; }
        public Guid? MeterId { get; set; }
        public string MeterName { get; set; }
        public string APIKey { get; set; }
        public string DeviceId { get; set; }
        public string Data1 { get; set; }
        public string Data2 { get; set; }
        public bool IsActive { get; set; }
    }
}
