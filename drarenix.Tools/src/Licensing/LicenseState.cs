/*
 * Holds a license record as plain properties. The key and device id must be set when the object is
 * created and can't change after that. Every other field stays mutable and starts as an empty
 * string, an empty array or dictionary, zero, false or null.
 */
using System.Text.Json;

namespace drarenix.Tools.Licensing
{
    /// <summary>
    /// Persisted license state.
    /// </summary>
    public sealed class LicenseState
    {
        public required string LicenseKey { get; init; }

        public string LicenseType { get; set; } = "one_time";

        public string PlanId { get; set; } = "";

        public string PlanName { get; set; } = "";

        public string Status { get; set; } = "";

        /// <summary>
        /// Unlike the other strings, this one has no initializer, so it is null until assigned.
        /// </summary>
        public string PoolToken { get; set; }

        public bool PoolEmailVerified { get; set; }

        public required string DeviceId { get; init; }

        public DateTime? ExpiresAtUtc { get; set; }

        public DateTime? BillingNextAtUtc { get; set; }

        public int SlotsTotal { get; set; }

        public int SlotsUsed { get; set; }

        public bool PaddleManagementAvailable { get; set; }

        public DateTime LastValidatedUtc { get; set; }

        public string[] AddonIds { get; set; } = Array.Empty<string>();

        public string PaddleSubscriptionId { get; set; } = "";

        public Dictionary<string, int> IssuedPortableKeyIds { get; set; } = new();
    }
}
