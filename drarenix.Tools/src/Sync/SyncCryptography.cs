using System.Security.Cryptography;

namespace drarenix.Tools.Sync
{
    /// <summary>
    /// Random values for the sync and licence clients. Only the device id is in use so far.
    /// </summary>
    public static class SyncCryptography
    {
        /// <summary>
        /// A new device id: 128 random bits as 32 lower-case hex digits, made once per installation
        /// and kept with the state it identifies.
        /// </summary>
        public static string GenerateDeviceId() =>
            Convert.ToHexString(RandomNumberGenerator.GetBytes(16)).ToLowerInvariant();
    }
}
