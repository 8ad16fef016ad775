/*
 * Carries the name and Guid of a newly discovered device.
 */
using System;

namespace CalroMex.Models
{
    public class NewDeviceDiscoveredEventArgs
    {
        public string Name { get; set; }
        public Guid DeviceId { get; set; }
    }
}
