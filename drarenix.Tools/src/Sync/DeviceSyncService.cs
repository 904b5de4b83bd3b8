using System;
using System.Collections.Concurrent;
using System.Net;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace drarenix.Tools.Sync
{
    /// <summary>
    /// Cross-platform sync groups: the user creates a group on one device, then
    /// shows a QR code / link that another device scans (or types).
    /// The QR encodes this service's base URL + a short-lived pairing session
    /// token and an ephemeral public key — never the group key. The group key is
    /// delivered wrapped with a key derived from both devices' ephemeral keys, and
    /// both sides confirm a security code before it is exchanged. Once a device is
    /// in a group, change blobs travel as ciphertexts keyed by that device's group
    /// key (see <see cref="PublishChangeAsync"/>).
    /// </summary>
    public static class DeviceSyncService
    {
        private static string BaseUrl => AppControlCenterConfiguration.BaseUrl;
        private static string ApiKey => AppControlCenterConfiguration.ApiKey;
        private static int AppId => AppControlCenterConfiguration.AppId;

        /// <summary>Platform-specific secure storage for this device's group secrets. Must be set before use.</summary>
        public static ISyncKeyStore? KeyStore { get; internal set; }

        /// <summary>
        /// Platform-specific QR code scanner. Must be set before calling <see cref="JoinViaQrAsync"/>.
        /// </summary>
        public static IQrScanner? QrScanner { get; internal set; }

        // ---- Group lifecycle ----------------------------------------------

        /// <summary>Returns true if this device already has a sync group stored for the given key.</summary>
        public static async Task<bool> IsInGroupAsync(string logicalGroupKey)
        {
            if (KeyStore == null)
            {
                return false;
            }
            return await KeyStore.LoadGroupSecretAsync(logicalGroupKey) != null;
        }

        /// <summary>
        /// Creates a brand-new sync group with this device as its only member.
        /// Unlike <see cref="BeginAddDeviceAsync"/>, no pairing handshake is needed —
        /// a fresh group key is generated locally and stored immediately.
        /// Optionally contributes an owner email, which the server asks to verify.
        /// Returns true on success.
        /// </summary>
        public static async Task<bool> CreateSoloGroupAsync(string logicalGroupKey, string deviceLabel, string ownerEmail = "")
        {
            RequireConfigured();
            await InstallTokenProvider.EnsureAsync();
            var keyStore = RequireKeyStore();

            // A group already stored under this key is never overwritten, which would lose its key
            // and token.
            if (await keyStore.LoadGroupSecretAsync(logicalGroupKey) != null)
            {
                PmTelemetry.Track("pmtools.sync.create_solo_group_result", PmTelemetry.Props(("outcome", "already_exists")), "warning");
                return false;
            }

            try
            {
                string deviceId = SyncCryptography.GenerateDeviceId();
                var client = new DeviceSyncClient(BaseUrl, ApiKey);
                // A null email becomes an empty string after trimming, so the client always
                // receives a non-null value.
                DeviceRegistrationResult? result = await client.CreateGroupAsync(deviceId, deviceLabel, ownerEmail?.Trim() ?? "");
                if (result == null)
                {
                    PmTelemetry.Track("pmtools.sync.create_solo_group_result", PmTelemetry.Props(("outcome", "empty_response")), "warning");
                    return false;
                }

                // The group key is generated only after the server registers the device, so a
                // failed registration leaves nothing stored.
                await keyStore.StoreGroupSecretAsync(logicalGroupKey, new SyncGroupSecret
                {
                    DeviceToken = result.DeviceToken,
                    GroupKey = SyncCryptography.GenerateGroupKey(),
                    DeviceId = result.DeviceId,
                    AppId = AppId
                });

                // Only records whether an email was given, never the address itself.
                PmTelemetry.Track("pmtools.sync.create_solo_group_result",
                    PmTelemetry.Props(("outcome", "success"), ("email_verification_requested", (!string.IsNullOrWhiteSpace(ownerEmail)).ToString())));
                return true;
            }
            catch (Exception ex)
            {
                PmTelemetry.TrackException("pmtools.sync.create_solo_group_exception", ex);
                Logger.Log($"[Sync] CreateSoloGroupAsync failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Confirms ownership of the contributed email address using the
        /// verification code sent by the sync server. Returns true on success.
        /// </summary>
        public static async Task<bool> VerifySyncGroupEmailAsync(string logicalGroupKey, string code)
        {
            RequireConfigured();
            SyncGroupSecret? secret = await RequireSecretAsync(logicalGroupKey);
            // A blank code is rejected locally without calling the server.
            if (secret == null || string.IsNullOrWhiteSpace(code))
            {
                return false;
            }

            try
            {
                var client = new DeviceSyncClient(BaseUrl, ApiKey) { DeviceToken = secret.DeviceToken };
                // Any server rejection surfaces as an exception and is turned into false below.
                await client.VerifyGroupEmailAsync(code.Trim());
                PmTelemetry.Track("pmtools.sync.verify_group_email_result", PmTelemetry.Props(("outcome", "success")));
                return true;
            }
            catch (Exception ex)
            {
                PmTelemetry.TrackException("pmtools.sync.verify_group_email_exception", ex);
                Logger.Log($"[Sync] VerifySyncGroupEmailAsync failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>Requests a resend of the email verification code for the current group. Returns true on success.</summary>
        public static async Task<bool> ResendSyncGroupEmailAsync(string logicalGroupKey)
        {
            RequireConfigured();
            SyncGroupSecret? secret = await RequireSecretAsync(logicalGroupKey);
            if (secret == null)
            {
                return false;
            }

            try
            {
                var client = new DeviceSyncClient(BaseUrl, ApiKey) { DeviceToken = secret.DeviceToken };
                await client.ResendGroupEmailAsync();
                PmTelemetry.Track("pmtools.sync.resend_group_email_result", PmTelemetry.Props(("outcome", "success")));
                return true;
            }
            catch (Exception ex)
            {
                PmTelemetry.TrackException("pmtools.sync.resend_group_email_exception", ex);
                Logger.Log($"[Sync] ResendSyncGroupEmailAsync failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Starts a pairing handshake that will let a NEW device join this device's
        /// sync group, creating the group first if this device is not in one yet,
        /// and returns the QR payload to display. Calling again for a group already
        /// in progress simply begins another session for the same group, reusing
        /// the existing device token + group key. Complete the handshake with
        /// <see cref="WaitForPairingCompletionAsync"/>.
        /// Optionally contributes an owner email, which the server may ask to verify.
        /// </summary>
        public static async Task<PairingQrPayload?> BeginAddDeviceAsync(
            string logicalGroupKey, string deviceLabel, string ownerEmail = "")
        {
            RequireConfigured();
            await InstallTokenProvider.EnsureAsync();
            var keyStore = RequireKeyStore();

            SyncGroupSecret? existingSecret = await keyStore.LoadGroupSecretAsync(logicalGroupKey);

            try
            {
                var client = new DeviceSyncClient(BaseUrl, ApiKey) { DeviceToken = existingSecret?.DeviceToken };

                var ephemeral = SyncCryptography.GenerateEphemeralKeyPair();

                bool createNewGroup = existingSecret == null;
                string? newDeviceId = createNewGroup ? SyncCryptography.GenerateDeviceId() : null;
                // An existing group keeps its key so devices already in it can still decrypt; only
                // a new group gets a fresh one.
                byte[] groupKey = existingSecret?.GroupKey ?? SyncCryptography.GenerateGroupKey();

                StartPairingResult? started = await client.StartPairingAsync(
                    ephemeral.PublicKeyBase64,
                    createNewGroup: createNewGroup,
                    deviceId: newDeviceId,
                    deviceLabel: createNewGroup ? deviceLabel : null,
                    ownerEmail: ownerEmail?.Trim() ?? "");

                if (started == null)
                {
                    ephemeral.Dispose();
                    PmTelemetry.Track("pmtools.sync.begin_add_device_result",
                        PmTelemetry.Props(("outcome", "empty_response"), ("create_new_group", createNewGroup.ToString())),
                        "warning");
                    return null;
                }

                // For a new group the secret is stored before the QR is shown, so this device is
                // already a member even if no other device ever joins; a later call then reuses
                // this token and key rather than creating another group.
                if (createNewGroup)
                {
                    // Without both values the stored secret would be unusable, so the ephemeral
                    // key is disposed and nothing is stored.
                    if (string.IsNullOrWhiteSpace(started.DeviceToken) || string.IsNullOrWhiteSpace(started.DeviceId))
                    {
                        ephemeral.Dispose();
                        PmTelemetry.Track("pmtools.sync.begin_add_device_result",
                            PmTelemetry.Props(("outcome", "missing_credentials"), ("create_new_group", createNewGroup.ToString())),
                            "error");
                        return null;
                    }

                    existingSecret = new SyncGroupSecret
                    {
                        DeviceToken = started.DeviceToken,
                        GroupKey = groupKey,
                        DeviceId = started.DeviceId,
                        AppId = AppId
                    };
                    await keyStore.StoreGroupSecretAsync(logicalGroupKey, existingSecret);
                    // Later calls on this client, such as pairing status polling and key delivery,
                    // authenticate with the newly issued token.
                    client.DeviceToken = existingSecret.DeviceToken;
                }

                // Track the in-flight pairing so WaitForPairingCompletionAsync can
                // finish it from this same client, without the caller needing to
                // keep a reference alive between the two calls.
                _pendingPairings[started.SessionToken] = new PendingPairing(client, ephemeral, groupKey);

                // The QR carries only the ephemeral public key and session data; the group key
                // never leaves through it.
                byte[] qrPubKey = Convert.FromBase64String(ephemeral.PublicKeyBase64);
                string qrText = SyncPairingUri.Encode(AppId, BaseUrl, started.SessionToken, qrPubKey);
                PmTelemetry.Track("pmtools.sync.begin_add_device_result",
                    PmTelemetry.Props(("outcome", "success"), ("create_new_group", createNewGroup.ToString()),
                        ("email_verification_required", started.EmailVerificationRequired.ToString())));
                return new PairingQrPayload(qrText, started.SessionToken, started.ExpiresAt, started.EmailVerificationRequired);
            }
            catch (Exception ex)
            {
                PmTelemetry.TrackException("pmtools.sync.begin_add_device_exception", ex);
                Logger.Log($"[Sync] BeginAddDeviceAsync failed: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Waits for a joining device to scan <paramref name="sessionToken"/>,
        /// confirms the SAS, and delivers the wrapped group key — completing this
        /// device's half of the pairing handshake. Polls
        /// <c>pairing/status</c> until the joiner's public key appears, derives SAS,
        /// resolves it via <paramref name="confirmSasAsync"/>, then wraps + delivers
        /// the key. Returns an unsuccessful result if the session is unknown, the
        /// user rejects the code, or the wait is cancelled or fails.
        /// </summary>
        public static async Task<PairingCompletionResult> WaitForPairingCompletionAsync(
            string sessionToken,
            Func<string, CancellationToken, Task<bool>> confirmSasAsync,
            CancellationToken cancellationToken = default)
        {
            if (confirmSasAsync == null)
            {
                throw new ArgumentNullException(nameof(confirmSasAsync),
                    "A SAS confirmation callback is required — pairing must not proceed without user verification of the security code.");
            }

            // TryRemove claims the session before any await, so two concurrent waits on one token
            // cannot both deliver the key; the loser gets "unknown session". The entry is gone
            // even if this wait then fails, so a failed or cancelled wait cannot be retried and
            // needs a new BeginAddDeviceAsync.
            if (!_pendingPairings.TryRemove(sessionToken, out PendingPairing? pending))
            {
                PmTelemetry.Track("pmtools.sync.wait_pairing_result", PmTelemetry.Props(("outcome", "unknown_session")), "warning");
                return new PairingCompletionResult(false, null, "Unknown or already-completed pairing session.");
            }

            try
            {
                PairingStatusResult? status;
                while (true)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    status = await pending.Client.GetPairingStatusAsync(sessionToken);
                    // All three conditions must hold before leaving the loop; any other status,
                    // including a null response, keeps polling every PairingPollInterval until the
                    // token is cancelled. No attempt limit is applied, so the caller's token is
                    // the only timeout.
                    if (status != null && status.Status == "joined" && status.JoinerPubKey != null)
                    {
                        break;
                    }
                    await Task.Delay(PairingPollInterval, cancellationToken);
                }

                // The joiner key is only read here after the loop proved it non-null, which is why
                // the null-forgiving operator is used.
                byte[] joinerPubKey = Convert.FromBase64String(status.JoinerPubKey!);
                // The session token is mixed in as context, so both sides derive the same wrap key
                // only when they used the same session and each other's public keys;
                // JoinViaQrAsync derives it with the same inputs.
                byte[] wrapKey = SyncCryptography.DeriveWrapKey(
                    pending.Ephemeral.Ecdh, joinerPubKey, Encoding.UTF8.GetBytes(sessionToken));

                // The SAS comes from the derived wrap key, so both screens show the same code only
                // if both devices computed the same key; a mismatch means the keys differ and the
                // user should reject.
                string sas = SyncCryptography.ComputeSas(wrapKey);
                // The group key is wrapped and sent only after the user confirms; returning here
                // leaves the group key unsent.
                if (!await confirmSasAsync(sas, cancellationToken))
                {
                    PmTelemetry.Track("pmtools.sync.wait_pairing_result", PmTelemetry.Props(("outcome", "sas_rejected")), "warning");
                    return new PairingCompletionResult(false, null, "Pairing cancelled: the security code was not confirmed.");
                }

                // Only the group key is wrapped; the device token stays on this device and the
                // joiner gets its own token from FinalizePairingAsync.
                byte[] wrapped = SyncCryptography.Encrypt(wrapKey, pending.GroupKey);
                await pending.Client.DeliverWrappedKeyAsync(sessionToken, Convert.ToBase64String(wrapped));
                PmTelemetry.Track("pmtools.sync.wait_pairing_result", PmTelemetry.Props(("outcome", "success")));
                return new PairingCompletionResult(true, null);
            }
            catch (OperationCanceledException)
            {
                PmTelemetry.Track("pmtools.sync.wait_pairing_result", PmTelemetry.Props(("outcome", "cancelled")), "warning");
                return new PairingCompletionResult(false, null, "Pairing was cancelled or timed out.");
            }
            catch (Exception ex)
            {
                PmTelemetry.TrackException("pmtools.sync.wait_pairing_exception", ex);
                Logger.Log($"[Sync] WaitForPairingCompletionAsync failed: {ex.Message}");
                return new PairingCompletionResult(false, null, ex.Message);
            }
            finally
            {
                // Runs on every exit path, including rejection and cancellation, so the ephemeral
                // key is disposed exactly once per claimed session.
                pending.Ephemeral.Dispose();
            }
        }

        /// <summary>
        /// Joins an existing sync group by scanning the QR shown by one of its devices.
        /// Scans the QR via <see cref="QrScanner"/>, parses the pairing payload,
        /// joins the pairing session, confirms the SAS locally via
        /// <paramref name="confirmSasAsync"/>, polls until the initiating device
        /// supplies the wrapped key, unwraps the group key, generates its own
        /// device id, and finalizes.
        /// </summary>
        public static async Task<PairingCompletionResult> JoinViaQrAsync(
            string logicalGroupKey,
            string deviceLabel,
            Func<string, CancellationToken, Task<bool>> confirmSasAsync,
            CancellationToken cancellationToken = default)
        {
            RequireConfigured();
            await InstallTokenProvider.EnsureAsync();
            var keyStore = RequireKeyStore();
            if (QrScanner == null)
            {
                throw new InvalidOperationException(
                    "DeviceSyncService.QrScanner must be set before calling JoinViaQrAsync.");
            }
            if (confirmSasAsync == null)
            {
                throw new ArgumentNullException(nameof(confirmSasAsync),
                    "A SAS confirmation callback is required — pairing must not proceed without user verification of the security code.");
            }

            // Declared outside the try so the finally can dispose it; it stays null if the scan or
            // parse fails first.
            EphemeralKeyPair? ephemeral = null;
            try
            {
                string? qrText = await QrScanner.ScanAsync(cancellationToken);
                if (string.IsNullOrEmpty(qrText))
                {
                    PmTelemetry.Track("pmtools.sync.join_via_qr_result", PmTelemetry.Props(("outcome", "scan_cancelled")), "warning");
                    return new PairingCompletionResult(false, null, "Scan was cancelled.");
                }

                if (!SyncPairingUri.TryParse(qrText, out SyncPairingPayload? payload) || payload == null)
                {
                    PmTelemetry.Track("pmtools.sync.join_via_qr_result", PmTelemetry.Props(("outcome", "invalid_qr")), "warning");
                    return new PairingCompletionResult(false, null, "Invalid or unrecognized QR code.");
                }

                ephemeral = SyncCryptography.GenerateEphemeralKeyPair();

                // The client uses the base URL from the scanned code, not this device's configured
                // BaseUrl, so the joiner talks to the initiator's server; the API key still comes
                // from local configuration.
                var client = new DeviceSyncClient(payload.BaseUrl, ApiKey);
                JoinPairingResult? joined = await client.JoinPairingAsync(payload.SessionToken, ephemeral.PublicKeyBase64);
                if (joined == null)
                {
                    PmTelemetry.Track("pmtools.sync.join_via_qr_result", PmTelemetry.Props(("outcome", "join_failed")), "warning");
                    return new PairingCompletionResult(false, null, "Failed to join pairing session.");
                }

                // Both sides derive the wrap key with the same inputs in mirror image, this side
                // using the initiator's public key.
                byte[] initiatorPubKey = Convert.FromBase64String(joined.InitiatorPubKey);
                byte[] wrapKey = SyncCryptography.DeriveWrapKey(
                    ephemeral.Ecdh, initiatorPubKey, Encoding.UTF8.GetBytes(payload.SessionToken));

                string sas = SyncCryptography.ComputeSas(wrapKey);
                // The SAS is confirmed before collecting the key, so a rejected code ends pairing
                // before any wrapped key is fetched or decrypted.
                if (!await confirmSasAsync(sas, cancellationToken))
                {
                    PmTelemetry.Track("pmtools.sync.join_via_qr_result", PmTelemetry.Props(("outcome", "sas_rejected")), "warning");
                    return new PairingCompletionResult(false, null, "Pairing cancelled: the security code was not confirmed.");
                }

                byte[] groupKey;
                // Polls until the initiator has confirmed on its side and delivered the key; a
                // failed Decrypt throws and ends pairing through the general catch.
                while (true)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    CollectKeyResult? collected = await client.CollectWrappedKeyAsync(payload.SessionToken);
                    if (collected != null && collected.Status == "completed" && collected.WrappedGroupKey != null)
                    {
                        byte[] wrapped = Convert.FromBase64String(collected.WrappedGroupKey);
                        groupKey = SyncCryptography.Decrypt(wrapKey, wrapped);
                        break;
                    }
                    await Task.Delay(PairingPollInterval, cancellationToken);
                }

                // The device id is generated only after the group key is in hand, so aborted joins
                // register nothing.
                string deviceId = SyncCryptography.GenerateDeviceId();
                DeviceRegistrationResult? finalized = await client.FinalizePairingAsync(
                    payload.SessionToken, deviceId, deviceLabel);
                if (finalized == null)
                {
                    PmTelemetry.Track("pmtools.sync.join_via_qr_result", PmTelemetry.Props(("outcome", "finalize_failed")), "error");
                    return new PairingCompletionResult(false, null, "Failed to finalize pairing.");
                }

                // AppId is taken from the scanned payload rather than local configuration,
                // recording the app the group was created under.
                await keyStore.StoreGroupSecretAsync(logicalGroupKey, new SyncGroupSecret
                {
                    DeviceToken = finalized.DeviceToken,
                    GroupKey = groupKey,
                    DeviceId = finalized.DeviceId,
                    AppId = payload.AppId
                });

                PmTelemetry.Track("pmtools.sync.join_via_qr_result", PmTelemetry.Props(("outcome", "success")));
                return new PairingCompletionResult(true, finalized.DeviceId);
            }
            catch (OperationCanceledException)
            {
                PmTelemetry.Track("pmtools.sync.join_via_qr_result", PmTelemetry.Props(("outcome", "cancelled")), "warning");
                return new PairingCompletionResult(false, null, "Pairing was cancelled or timed out.");
            }
            catch (Exception ex)
            {
                PmTelemetry.TrackException("pmtools.sync.join_via_qr_exception", ex);
                Logger.Log($"[Sync] JoinViaQrAsync failed: {ex.Message}");
                return new PairingCompletionResult(false, null, ex.Message);
            }
            finally
            {
                ephemeral?.Dispose();
            }
        }

        // ---- Change exchange ----------------------------------------------

        /// <summary>
        /// Pushes a single already-serialized, opaque application change blob to the
        /// sync server, encrypted with this device's group key.
        /// Returns true if the server accepted the change.
        /// </summary>
        public static async Task<bool> PublishChangeAsync(
            string logicalGroupKey, byte[] plaintextPayload, string contentType = "app-data")
        {
            RequireConfigured();
            SyncGroupSecret? secret = await RequireSecretAsync(logicalGroupKey);
            if (secret == null)
            {
                return false;
            }

            try
            {
                var client = new DeviceSyncClient(BaseUrl, ApiKey) { DeviceToken = secret.DeviceToken };
                byte[] ciphertext = SyncCryptography.Encrypt(secret.GroupKey, plaintextPayload);
                PublishMessageResult? result = await client.PublishMessageAsync(ciphertext, contentType);
                bool success = result != null;
                PmTelemetry.Track("pmtools.sync.publish_change_result",
                    PmTelemetry.Props(("outcome", success ? "success" : "empty_response"), ("content_type", contentType), ("payload_bytes", (plaintextPayload?.Length ?? 0).ToString())),
                    success ? "info" : "warning");
                return success;
            }
            catch (Exception ex)
            {
                PmTelemetry.TrackException("pmtools.sync.publish_change_exception", ex,
                    PmTelemetry.Props(("content_type", contentType), ("payload_bytes", (plaintextPayload?.Length ?? 0).ToString())));
                Logger.Log($"[Sync] PublishChangeAsync failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Fetches and decrypts every change published since this device's last
        /// acknowledged sequence number. Uses the same <c>last_seen_seq</c> cursor
        /// that <see cref="AcknowledgeChangesAsync"/> advances.
        /// <para><b>Caller responsibility:</b> after applying the returned changes
        /// locally, it MUST call <see cref="AcknowledgeChangesAsync"/> with
        /// <see cref="SyncChange.Seq"/> of the last change it processed, or the same
        /// changes will be re-delivered on every subsequent poll.</para>
        /// </summary>
        public static async Task<SyncPollResult> PollChangesAsync(string logicalGroupKey, int limit = 200)
        {
            RequireConfigured();
            SyncGroupSecret? secret = await RequireSecretAsync(logicalGroupKey);
            if (secret == null)
            {
                return new SyncPollResult(Array.Empty<SyncChange>(), HasMore: false);
            }

            try
            {
                var client = new DeviceSyncClient(BaseUrl, ApiKey) { DeviceToken = secret.DeviceToken };
                PollMessagesResult result = await client.PollMessagesAsync(secret.LastSeenSeq, limit);
                // On a resync the result has no changes but HasMore is true, telling the caller to
                // poll again from the reset cursor.
                if (result.ResyncRequired)
                {
                    // The server's retention horizon has advanced past our last
                    // acknowledged sequence — the only way to recover is to drop the
                    // cursor entirely and replay from the oldest available change.
                    if (secret.LastSeenSeq != 0)
                    {
                        secret.LastSeenSeq = 0;
                        await RequireKeyStore().StoreGroupSecretAsync(logicalGroupKey, secret);
                    }
                    PmTelemetry.Track("pmtools.sync.poll_changes_result",
                        PmTelemetry.Props(("outcome", "resync_required"), ("limit", limit.ToString())),
                        "warning");
                    return new SyncPollResult(Array.Empty<SyncChange>(), HasMore: true);
                }

                var changes = new System.Collections.Generic.List<SyncChange>(result.Messages.Length);
                // Any single change that fails to decode or decrypt throws, and the whole batch is
                // dropped rather than returned in part.
                foreach (SyncMessageItem message in result.Messages)
                {
                    byte[] ciphertext = Convert.FromBase64String(message.Ciphertext);
                    byte[] plaintext = SyncCryptography.Decrypt(secret.GroupKey, ciphertext);
                    changes.Add(new SyncChange(message.Seq, plaintext, message.ContentType, message.CreatedAt));
                }
                PmTelemetry.Track("pmtools.sync.poll_changes_result",
                    PmTelemetry.Props(("outcome", "success"), ("change_count", changes.Count.ToString()), ("limit", limit.ToString())));
                // A full page of limit messages may leave more on the server, so the caller polls
                // again.
                return new SyncPollResult(changes, HasMore: result.Messages.Length >= limit);
            }
            catch (Exception ex)
            {
                // Only a 401 whose message names the device token counts as invalid credentials;
                // other 401s are reported as ordinary failures.
                bool credentialsInvalid = ex is DeviceSyncApiException { StatusCode: HttpStatusCode.Unauthorized }
                    && ex.Message.Contains("device token", StringComparison.OrdinalIgnoreCase);
                PmTelemetry.TrackException("pmtools.sync.poll_changes_exception", ex,
                    PmTelemetry.Props(("credentials_invalid", credentialsInvalid.ToString()), ("limit", limit.ToString())));
                Logger.Log($"[Sync] PollChangesAsync failed: {ex.Message}");
                return new SyncPollResult(Array.Empty<SyncChange>(), HasMore: false)
                {
                    CredentialsInvalid = credentialsInvalid
                };
            }
        }

        /// <summary>
        /// Acknowledges every change through <paramref name="throughSeq"/> with the
        /// server and advances this device's locally stored cursor.
        /// </summary>
        public static async Task<bool> AcknowledgeChangesAsync(string logicalGroupKey, long throughSeq)
        {
            RequireConfigured();
            await InstallTokenProvider.EnsureAsync();
            var keyStore = RequireKeyStore();
            SyncGroupSecret? secret = await RequireSecretAsync(logicalGroupKey);
            if (secret == null)
            {
                return false;
            }

            try
            {
                var client = new DeviceSyncClient(BaseUrl, ApiKey) { DeviceToken = secret.DeviceToken };
                // The server is acknowledged first; if that throws, the local cursor is not
                // advanced.
                await client.AckMessagesAsync(throughSeq);

                // The cursor only moves forward; acknowledging an older or equal sequence is sent
                // to the server but leaves the stored value unchanged.
                if (throughSeq > secret.LastSeenSeq)
                {
                    secret.LastSeenSeq = throughSeq;
                    await keyStore.StoreGroupSecretAsync(logicalGroupKey, secret);
                }
                PmTelemetry.Track("pmtools.sync.ack_changes_result",
                    PmTelemetry.Props(("outcome", "success"), ("through_seq", throughSeq.ToString())));
                return true;
            }
            catch (Exception ex)
            {
                PmTelemetry.TrackException("pmtools.sync.ack_changes_exception", ex,
                    PmTelemetry.Props(("through_seq", throughSeq.ToString())));
                Logger.Log($"[Sync] AcknowledgeChangesAsync failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Removes this device from its sync group and deletes local group secrets.
        /// </summary>
        public static async Task<bool> LeaveGroupAsync(string logicalGroupKey)
        {
            RequireConfigured();
            await InstallTokenProvider.EnsureAsync();
            var keyStore = RequireKeyStore();
            SyncGroupSecret? secret = await keyStore.LoadGroupSecretAsync(logicalGroupKey);
            if (secret == null)
            {
                // With nothing stored, leaving counts as done, so the call can be repeated.
                PmTelemetry.Track("pmtools.sync.leave_group_result", PmTelemetry.Props(("outcome", "already_left")));
                return true;
            }

            try
            {
                var client = new DeviceSyncClient(BaseUrl, ApiKey) { DeviceToken = secret.DeviceToken };
                await client.LeaveCurrentDeviceAsync();
                // The local secret is deleted only after the server accepts the leave, so a
                // network failure keeps the device able to retry.
                await keyStore.DeleteGroupSecretAsync(logicalGroupKey);
                PmTelemetry.Track("pmtools.sync.leave_group_result", PmTelemetry.Props(("outcome", "success")));
                return true;
            }
            catch (Exception ex)
            {
                // A 401 means the server no longer accepts this token, so the secret is cleared
                // locally and the leave is treated as done.
                if (ex is DeviceSyncApiException { StatusCode: HttpStatusCode.Unauthorized })
                {
                    await keyStore.DeleteGroupSecretAsync(logicalGroupKey);
                    PmTelemetry.Track("pmtools.sync.leave_group_result",
                        PmTelemetry.Props(("outcome", "credentials_invalid_cleared")), "warning");
                    return true; // Credentials already invalid — clear local and treat as complete.
                }

                PmTelemetry.TrackException("pmtools.sync.leave_group_exception", ex);
                Logger.Log($"[Sync] LeaveGroupAsync failed: {ex.Message}");
                return false;
            }
        }

        // ---- Helpers --------------------------------------------------------

        private static async Task<SyncGroupSecret?> RequireSecretAsync(string logicalGroupKey)
        {
            var keyStore = RequireKeyStore();
            SyncGroupSecret? secret = await keyStore.LoadGroupSecretAsync(logicalGroupKey);
            if (secret == null)
            {
                Logger.Log($"[Sync] No local sync group found for '{logicalGroupKey}'.");
            }
            return secret;
        }

        /// <summary>
        /// Throws through RequireDependency when no key store was set, so every operation needing
        /// storage fails early.
        /// </summary>
        private static ISyncKeyStore RequireKeyStore() => AppControlCenterConfiguration.RequireDependency(
            KeyStore,
            nameof(DeviceSyncService),
            nameof(KeyStore),
            "SyncKeyStore",
            "Use pmTools.WinUI/MAUI SyncKeyStore.");

        private static void RequireConfigured() => AppControlCenterConfiguration.RequireConfigured(nameof(DeviceSyncService));

        /// <summary>
        /// Used by both pairing loops; at 2 seconds, a one-minute wait makes about 30 status
        /// requests.
        /// </summary>
        private static readonly TimeSpan PairingPollInterval = TimeSpan.FromSeconds(2);

        private static readonly System.Collections.Concurrent.ConcurrentDictionary<string, PendingPairing> _pendingPairings = new();

        private sealed record PendingPairing(DeviceSyncClient Client, EphemeralKeyPair Ephemeral, byte[] GroupKey);
    }
}
