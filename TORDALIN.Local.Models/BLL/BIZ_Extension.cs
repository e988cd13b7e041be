using System;

namespace TORDALIN.Local.Models.BLL
{
    /// <summary>
    /// A link of a place or meter to an outside service, e.g. "pvoutput".
    /// </summary>
    public class BIZ_Extension
    {
        /// <summary>
        /// Key.
        /// </summary>
        public Guid Id { get; set; }

        /// <summary>
        /// The owner.
        /// </summary>
        public Guid UserId { get; set; }

        /// <summary>
        /// Service type, e.g. "pvoutput".
        /// </summary>
        public string Type { get; set; }

        /// <summary>
        /// The place, if any.
        /// </summary>
        public Guid? PlaceId { get; set; }

        /// <summary>
        /// The meter, if any.
        /// </summary>
        public Guid? MeterId { get; set; }

        /// <summary>
        /// API key at the service.
        /// </summary>
        public string APIKey { get; set; }

        /// <summary>
        /// Device or system id at the service.
        /// </summary>
        public string DeviceId { get; set; }

        /// <summary>
        /// Extra data.
        /// </summary>
        public string Data1 { get; set; }

        /// <summary>
        /// Extra data.
        /// </summary>
        public string Data2 { get; set; }

        /// <summary>
        /// True while the extension runs.
        /// </summary>
        public bool IsActive { get; set; }

        /// <summary>
        /// Time the extension was added.
        /// </summary>
        public DateTime AddTime { get; set; }

        /// <summary>
        /// Time of the last call to the service.
        /// </summary>
        public DateTime? LastResultTime { get; set; }

        /// <summary>
        /// True if the last call succeeded.
        /// </summary>
        public bool LastResultSuccessful { get; set; }

        /// <summary>
        /// Message of the last call.
        /// </summary>
        public string LastResultMessage { get; set; }
    }
}
