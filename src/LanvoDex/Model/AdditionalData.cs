/*
 * Carries two DateTime values whose setters are internal to this assembly.
 */
using System;

namespace LanvoDex.Model
{
    public class AdditionalData
    {
        public AdditionalData()
        {
        }

        /// <summary>
        /// Both values start at DateTime.MinValue, and nothing checks their order.
        /// </summary>
        public DateTime MaintenanceFrom { get; internal set; }
        public DateTime MaintenanceTo { get; internal set; }
    }
}
