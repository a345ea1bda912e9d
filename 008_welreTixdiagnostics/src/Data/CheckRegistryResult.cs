/*
 * Holds the ids read from the registry plus the collected error text, and formats them as the
 * assignment section of the report: d_ID, r_ID and c_ID lines, then the errors.
 */
using System;

namespace welreTix.diagnostics.Data
{
    public class CheckRegistryResult
    {
        public Guid DeviceId { get; set; }
        public Guid ResellerId { get; set; }
        public Guid CustomerId { get; set; }
        public string RegistryError { get; set; }

        public override string ToString()
        {
            return $"| Check Assignemt Result:\n\n > d_ID: {DeviceId}\n > r_ID: {ResellerId}\n > c_ID: {CustomerId}\n\nERRORS:\n{RegistryError}";
        }
    }
}
