/*
 * Immutable records carrying pairing and sync data: a QR payload with token and expiry, a pairing
 * outcome, and polled change batches.
 */
using System;
using System.Collections.Generic;

namespace drarenix.Tools.Sync;

public sealed record PairingQrPayload(
    string QrText,
    string SessionToken,
    DateTime ExpiresAtUtc,
    bool EmailVerificationRequired = false);

public sealed record PairingCompletionResult(
    bool Success,
    string? DeviceId,
    string? Error);

public sealed record SyncPollResult(
    IReadOnlyList<SyncChange> Changes,
    bool ResyncRequired)
{
    /// <summary>
    /// Init-only and outside the positional constructor, so it stays false unless an object
    /// initializer sets it.
    /// </summary>
    public bool CredentialsInvalid { get; init; }
}

public sealed record SyncChange(
    long Seq,
    byte[] Plaintext,
    string ContentType,
    DateTime CreatedAtUtc);
