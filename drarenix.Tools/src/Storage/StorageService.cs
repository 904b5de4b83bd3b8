/*
 * Keeps one process-wide encrypted storage session in static fields: the owner id, the keys
 * derived from the passphrase, and an authenticated client. Registration derives keys from a fresh
 * salt and registers the owner, then parks everything in pending fields until VerifyEmailAsync
 * obtains a session. VerifyEmailAsync then writes the salt, iteration count, token and auth-key
 * hash through the credential store. TryResumeAsync later rebuilds the session from that stored
 * state, but only when the passphrase reproduces the stored hash. The data methods need an
 * unlocked session, encrypt or decrypt locally with the in-memory key, and send each request
 * through ExecuteWithReloginAsync, which logs in again after a 401.
 */
using System.Text.Json;
using drarenix.Tools.Sync;

namespace drarenix.Tools.Storage
{
    /// <summary>
    /// Encrypted application storage: unlock before saving, loading,
    /// listing or deleting data. Payloads are encrypted on the client
    /// before they are sent.
    /// </summary>
    public static class StorageService
    {
        /// <summary>
        /// Applies only to new registrations. Resume and verification use the iteration count saved
        /// with the owner or pending state, so changing this leaves existing owners' key derivation
        /// untouched.
        /// </summary>
        private const int DefaultKdfIterations = 300000;

        private static string BaseUrl => AppControlCenterConfiguration.BaseUrl;

        private static string ApiKey => AppControlCenterConfiguration.ApiKey;

        /// <summary>
        /// Register, resume and verify fail through RequireCredentialStore when this is unset.
        /// LockAsync and the relogin path simply skip store work when it is null.
        /// </summary>
        public static IStorageCredentialStore CredentialStore { get; internal set; }

        /// <summary>
        /// The active session fields. They are set together by PersistAndUnlockAsync or
        /// TryResumeAsync and cleared together by Lock.
        /// </summary>
        private static string _ownerId;
        private static byte[] _encryptionKey;
        private static byte[] _authKey;
        private static StorageClient _client;

        /// <summary>
        /// These hold a registration's results between RegisterAsync and VerifyEmailAsync, in
        /// memory only. Restarting the process or calling Lock discards them, so verification must
        /// then start over.
        /// </summary>
        private static string _pendingOwnerId;
        private static byte[] _pendingSalt;
        private static int _pendingIterations;
        private static byte[] _pendingEncryptionKey;
        private static byte[] _pendingAuthKey;

        /// <summary>
        /// Checks only the encryption key, while TryRequireUnlocked also needs _client. Both are
        /// set and cleared together in this class.
        /// </summary>
        public static bool IsUnlocked => _encryptionKey != null;

        /// <summary>
        /// Looks only at the owner id. VerifyEmailAsync additionally requires the salt and both
        /// keys.
        /// </summary>
        public static bool IsPendingEmailVerification => _pendingOwnerId != null;

        /// <summary>
        /// Returns VerificationRequired only when the follow-up login throws a 403 with the error
        /// code "verification_required". Any exception anywhere in the sequence, including one from
        /// RegisterOwnerAsync, is caught below and yields Failed.
        /// </summary>
        public static async Task<StorageAuthOutcome> RegisterAsync(string ownerId, string passphrase)
        {
            RequireConfigured();
            await InstallTokenProvider.EnsureAsync();
            IStorageCredentialStore credStore = RequireCredentialStore();

            try
            {
                // The salt is new for every registration. The server gets the base64 salt, the
                // iteration count and the auth key, while the encryption key stays on the client.
                byte[] salt = StorageCryptography.GenerateSalt();
                (byte[] encryptionKey, byte[] authKey) = StorageCryptography.DeriveKeys(
                    passphrase, salt, DefaultKdfIterations);

                // This client is local and never becomes _client, so nothing is unlocked until
                // verification succeeds.
                var client = new StorageClient(BaseUrl, ApiKey);
                await client.RegisterOwnerAsync(
                    ownerId, Convert.ToBase64String(salt), DefaultKdfIterations,
                    Convert.ToBase64String(authKey));

                // Registration doesn't issue a session, so this login is
                // expected to 403 with "verification_required". Anything
                // else here (a session in hand, a random failure code) is
                // treated as failure rather than something we can silently
                // trust.
                try
                {
                    // Reaching the next line means LoginAsync returned instead of throwing.
                    // Whether the result is null or a session, registration is reported as failed.
                    StorageLoginResult login = await client.LoginAsync(
                        ownerId, Convert.ToBase64String(authKey));
                    Logger.Log(login == null
                        ? "[Storage] RegisterAsync failed: login after registration was rejected."
                        : "[Storage] RegisterAsync refused: storage_login() returned a session directly instead of requiring email verification — refusing to trust it.");
                    PmTelemetry.Track("norraria.storage.register_result",
                        PmTelemetry.Props(("outcome", "failed")), "error");
                    return StorageAuthOutcome.Failed;
                }
                catch (StorageApiException ex)
                    when (ex.StatusCode == System.Net.HttpStatusCode.Forbidden
                          && ex.ErrorCode == "verification_required")
                {
                    // The derived keys are kept pending so VerifyEmailAsync can persist and unlock
                    // without asking for the passphrase again.
                    SetPendingVerification(ownerId, salt, DefaultKdfIterations,
                        encryptionKey, authKey);
                    PmTelemetry.Track("norraria.storage.register_result",
                        PmTelemetry.Props(("outcome", "verification_required")), "info");
                    return StorageAuthOutcome.VerificationRequired;
                }
            }
            catch (Exception ex)
            {
                PmTelemetry.TrackException("norraria.storage.register_exception", ex);
                Logger.Log($"[Storage] RegisterAsync failed: {ex.Message}");
                return StorageAuthOutcome.Failed;
            }
        }

        /// <summary>
        /// Silently restores a previously persisted storage session (if one
        /// exists and hasn't expired) without issuing any network request.
        /// </summary>
        public static async Task<bool> TryResumeAsync(string ownerId, string passphrase)
        {
            RequireConfigured();
            await InstallTokenProvider.EnsureAsync();
            IStorageCredentialStore credStore = RequireCredentialStore();

            try
            {
                // Missing state and a missing token both count as no session.
                StorageOwnerState state = await credStore.LoadOwnerStateAsync(ownerId);
                if (state == null || string.IsNullOrEmpty(state.StorageToken))
                {
                    PmTelemetry.Track("norraria.storage.resume_result",
                        PmTelemetry.Props(("outcome", "no_session")), "info");
                    return false;
                }
                // A missing expiry, or one at or before the current time, is treated as expired.
                // The stored value is compared with UtcNow without any conversion.
                if (state.StorageTokenExpiresAt == null
                    || state.StorageTokenExpiresAt <= DateTime.UtcNow)
                {
                    PmTelemetry.Track("norraria.storage.resume_result",
                        PmTelemetry.Props(("outcome", "expired")), "info");
                    return false;
                }

                (byte[] encryptionKey, byte[] authKey) = StorageCryptography.DeriveKeys(
                    passphrase, state.KdfSalt, state.KdfIterations);
                // A mistyped passphrase derives other keys; they must not unlock, or later saves
                // would encrypt with them.
                if (state.AuthKeyHash == null || !System.Security.Cryptography.CryptographicOperations.FixedTimeEquals(
                        System.Security.Cryptography.SHA256.HashData(authKey), state.AuthKeyHash))
                {
                    PmTelemetry.Track("norraria.storage.resume_result",
                        PmTelemetry.Props(("outcome", "wrong_passphrase")), "warning");
                    return false;
                }

                // The client reuses the stored token without logging in. If that token is later
                // rejected with a 401, ExecuteWithReloginAsync can log in again because _ownerId
                // and _authKey are set here.
                _ownerId = ownerId;
                _encryptionKey = encryptionKey;
                _authKey = authKey;
                _client = new StorageClient(BaseUrl, ApiKey)
                {
                    StorageToken = state.StorageToken
                };
                PmTelemetry.Track("norraria.storage.resume_result",
                    PmTelemetry.Props(("outcome", "success")), "info");
                return true;
            }
            catch (Exception ex)
            {
                PmTelemetry.TrackException("norraria.storage.resume_exception", ex);
                Logger.Log($"[Storage] TryResumeAsync failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Completes a pending email-verification step begun by a call that
        /// returned VerificationRequired, then persists the session and
        /// unlocks exactly like a successful login.
        /// </summary>
        public static async Task<bool> VerifyEmailAsync(string code)
        {
            RequireConfigured();
            await InstallTokenProvider.EnsureAsync();
            IStorageCredentialStore credStore = RequireCredentialStore();

            // The iteration count isn't checked. Cleared state sets it to 0, but the null owner id
            // already covers that case.
            if (_pendingOwnerId == null || _pendingAuthKey == null
                || _pendingSalt == null || _pendingEncryptionKey == null)
            {
                PmTelemetry.Track("norraria.storage.verify_email_result",
                    PmTelemetry.Props(("outcome", "no_pending_verification")), "warning");
                Logger.Log("[Storage] VerifyEmailAsync failed: no pending verification — call RegisterAsync or UnlockAsync first.");
                return false;
            }

            try
            {
                var client = new StorageClient(BaseUrl, ApiKey);
                // Only the owner id and the code are sent. The pending keys are used after a
                // session comes back.
                StorageLoginResult login = await client.VerifyEmailAsync(_pendingOwnerId, code);
                if (login == null)
                {
                    PmTelemetry.Track("norraria.storage.verify_email_result",
                        PmTelemetry.Props(("outcome", "empty_response")), "warning");
                    Logger.Log("[Storage] VerifyEmailAsync failed: server did not return a session after verification.");
                    return false;
                }

                // Persisting comes before clearing the pending state. If the store throws, the
                // catch returns false and the pending fields survive, so the call can be retried.
                await PersistAndUnlockAsync(credStore, client, _pendingOwnerId, _pendingSalt,
                    _pendingIterations, _pendingEncryptionKey, _pendingAuthKey, login);

                ClearPendingVerification();
                PmTelemetry.Track("norraria.storage.verify_email_result",
                    PmTelemetry.Props(("outcome", "success")), "info");
                return true;
            }
            catch (Exception ex)
            {
                PmTelemetry.TrackException("norraria.storage.verify_email_exception", ex);
                Logger.Log($"[Storage] VerifyEmailAsync failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Re-emails a new verification code for the pending email-verification
        /// flow.
        /// </summary>
        public static async Task<bool> ResendVerificationEmailAsync()
        {
            RequireConfigured();

            // Resending needs only the owner id and auth key, so it checks fewer pending fields
            // than VerifyEmailAsync.
            if (_pendingOwnerId == null || _pendingAuthKey == null)
            {
                PmTelemetry.Track("norraria.storage.resend_verification_result",
                    PmTelemetry.Props(("outcome", "no_pending_verification")), "warning");
                Logger.Log("[Storage] ResendVerificationEmailAsync failed: no pending verification — call RegisterAsync or UnlockAsync first.");
                return false;
            }

            try
            {
                // This uses a fresh client with no token, since no session exists yet during
                // verification.
                var client = new StorageClient(BaseUrl, ApiKey);
                await client.ResendVerificationAsync(
                    _pendingOwnerId, Convert.ToBase64String(_pendingAuthKey));
                PmTelemetry.Track("norraria.storage.resend_verification_result",
                    PmTelemetry.Props(("outcome", "success")), "info");
                return true;
            }
            catch (Exception ex)
            {
                PmTelemetry.TrackException("norraria.storage.resend_verification_exception", ex);
                Logger.Log($"[Storage] ResendVerificationEmailAsync failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Stores references to the caller's arrays rather than copies.
        /// </summary>
        private static void SetPendingVerification(string ownerId, byte[] salt, int iterations,
            byte[] encryptionKey, byte[] authKey)
        {
            _pendingOwnerId = ownerId;
            _pendingSalt = salt;
            _pendingIterations = iterations;
            _pendingEncryptionKey = encryptionKey;
            _pendingAuthKey = authKey;
        }

        private static void ClearPendingVerification()
        {
            _pendingOwnerId = null;
            _pendingSalt = null;
            _pendingIterations = 0;
            _pendingEncryptionKey = null;
            _pendingAuthKey = null;
        }

        public static void CancelPendingVerification() => ClearPendingVerification();

        /// <summary>
        /// Clears only in-memory state, including any pending verification. Persisted owner state
        /// is kept, so TryResumeAsync can restore the session later.
        /// </summary>
        public static void Lock()
        {
            _ownerId = null;
            _encryptionKey = null;
            _authKey = null;
            _client = null;
            ClearPendingVerification();
        }

        /// <summary>
        /// The owner id is read before Lock clears it. Because Lock runs first, memory is cleared
        /// even if deleting the stored state fails, and that failure is only logged.
        /// </summary>
        public static async Task LockAsync()
        {
            string ownerId = _ownerId;
            Lock();
            if (ownerId == null || CredentialStore == null) return;
            try
            {
                await CredentialStore.DeleteOwnerStateAsync(ownerId);
                PmTelemetry.Track("norraria.storage.lock_result",
                    PmTelemetry.Props(("outcome", "session_deleted")), "info");
            }
            catch (Exception ex)
            {
                PmTelemetry.TrackException("norraria.storage.lock_exception", ex);
                Logger.Log($"[Storage] LockAsync failed to clear persisted session: {ex.Message}");
            }
        }

        /// <summary>
        /// The payload is encrypted with the in-memory key before upload, with null as the third
        /// argument to Encrypt. A null PutItem result returns false; a thrown exception is logged
        /// and also returns false.
        /// </summary>
        public static async Task<bool> SaveDataAsync(string dataKey, byte[] plaintextPayload,
            string contentType = "app-data")
        {
            RequireConfigured();
            if (!TryRequireUnlocked(out StorageClient client, out byte[] encryptionKey))
            {
                return false;
            }

            try
            {
                byte[] ciphertext = SyncCryptography.Encrypt(
                    encryptionKey, plaintextPayload, null);

                PutItemResult result = await ExecuteWithReloginAsync(
                    client,
                    c => c.PutItemAsync(dataKey, ciphertext, contentType));

                // A non-null result counts as success; its contents aren't inspected.
                bool success = result != null;
                PmTelemetry.Track("norraria.storage.save_data_result",
                    PmTelemetry.Props(
                        ("outcome", success ? "success" : "empty_response"),
                        ("content_type", contentType),
                        ("payload_bytes", (plaintextPayload?.Length ?? 0).ToString())),
                    success ? "info" : "warning");
                return success;
            }
            catch (Exception ex)
            {
                PmTelemetry.TrackException("norraria.storage.save_data_exception", ex,
                    PmTelemetry.Props(
                        ("content_type", contentType),
                        ("payload_bytes", (plaintextPayload?.Length ?? 0).ToString())));
                Logger.Log($"[Storage] SaveDataAsync failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Returns null when locked, when the item is missing, or on any failure, including base64
        /// decoding or decryption errors. Callers can't tell these cases apart from the return
        /// value.
        /// </summary>
        public static async Task<byte[]> LoadDataAsync(string dataKey)
        {
            RequireConfigured();
            if (!TryRequireUnlocked(out StorageClient client, out byte[] encryptionKey))
            {
                return null;
            }

            try
            {
                GetItemResult result = await ExecuteWithReloginAsync(
                    client,
                    c => c.GetItemAsync(dataKey));

                if (result == null)
                {
                    PmTelemetry.Track("norraria.storage.load_data_result",
                        PmTelemetry.Props(("outcome", "not_found")), "info");
                    return null;
                }

                // The server returns the ciphertext as base64. Decryption happens locally, with
                // the same null third argument used by SaveDataAsync.
                byte[] plaintext = SyncCryptography.Decrypt(
                    encryptionKey, Convert.FromBase64String(result.Ciphertext), null);
                PmTelemetry.Track("norraria.storage.load_data_result",
                    PmTelemetry.Props(
                        ("outcome", "success"),
                        ("content_type", result.ContentType),
                        ("payload_bytes", plaintext.Length.ToString())),
                    "info");
                return plaintext;
            }
            catch (Exception ex)
            {
                PmTelemetry.TrackException("norraria.storage.load_data_exception", ex);
                Logger.Log($"[Storage] LoadDataAsync failed: {ex.Message}");
                return null;
            }
        }

        /// <summary>
        /// Only metadata is listed, so the encryption key isn't needed and nothing is decrypted.
        /// </summary>
        public static async Task<IReadOnlyList<StorageItemInfo>> ListDataAsync()
        {
            RequireConfigured();
            if (!TryRequireUnlocked(out StorageClient client, out _))
            {
                return Array.Empty<StorageItemInfo>();
            }

            try
            {
                ListItemsResult result = await ExecuteWithReloginAsync(
                    client,
                    c => c.ListItemsAsync());

                if (result == null)
                {
                    PmTelemetry.Track("norraria.storage.list_data_result",
                        PmTelemetry.Props(("outcome", "empty_response")), "warning");
                    return Array.Empty<StorageItemInfo>();
                }

                // If Items were null, this would throw, be caught below, and produce an empty
                // list.
                var items = new List<StorageItemInfo>(result.Items.Length);
                foreach (StorageItemMeta item in result.Items)
                {
                    items.Add(new StorageItemInfo(
                        item.DataKey, item.ContentType, item.SizeBytes,
                        item.Version, item.UpdatedAt));
                }
                PmTelemetry.Track("norraria.storage.list_data_result",
                    PmTelemetry.Props(
                        ("outcome", "success"),
                        ("item_count", items.Count.ToString())),
                    "info");
                return items;
            }
            catch (Exception ex)
            {
                PmTelemetry.TrackException("norraria.storage.list_data_exception", ex);
                Logger.Log($"[Storage] ListDataAsync failed: {ex.Message}");
                return Array.Empty<StorageItemInfo>();
            }
        }

        /// <summary>
        /// Success means DeleteItemAsync completed without throwing; nothing is returned from the
        /// server to check.
        /// </summary>
        public static async Task<bool> DeleteDataAsync(string dataKey)
        {
            RequireConfigured();
            if (!TryRequireUnlocked(out StorageClient client, out _))
            {
                return false;
            }

            try
            {
                await ExecuteWithReloginAsync(
                    client,
                    async c =>
                    {
                        await c.DeleteItemAsync(dataKey);
                        return (object)null;
                    });
                PmTelemetry.Track("norraria.storage.delete_data_result",
                    PmTelemetry.Props(("outcome", "success")), "info");
                return true;
            }
            catch (Exception ex)
            {
                PmTelemetry.TrackException("norraria.storage.delete_data_exception", ex);
                Logger.Log($"[Storage] DeleteDataAsync failed: {ex.Message}");
                return false;
            }
        }

        /// <summary>
        /// Writes the salt, iterations, token and a hash of the auth key (which TryResumeAsync checks
        /// the passphrase against) to the store, never the derived keys, which stay in memory only.
        /// </summary>
        private static async Task PersistAndUnlockAsync(
            IStorageCredentialStore credStore,
            StorageClient client,
            string ownerId,
            byte[] salt,
            int iterations,
            byte[] encryptionKey,
            byte[] authKey,
            StorageLoginResult login)
        {
            // The store is written first. If it throws, none of the in-memory session fields
            // change and the session stays locked.
            await credStore.StoreOwnerStateAsync(ownerId, new StorageOwnerState
            {
                OwnerId = ownerId,
                KdfSalt = salt,
                KdfIterations = iterations,
                AuthKeyHash = System.Security.Cryptography.SHA256.HashData(authKey),
                StorageToken = login.StorageToken,
                StorageTokenExpiresAt = login.ExpiresAt
            });

            // The caller's client gets the new token and becomes the active _client.
            client.StorageToken = login.StorageToken;
            _ownerId = ownerId;
            _encryptionKey = encryptionKey;
            _authKey = authKey;
            _client = client;
        }

        /// <summary>
        /// A 401 is recognized only by "API Error 401" appearing in the exception message, and only
        /// while an owner id and auth key are in memory. The method logs in again with that auth
        /// key, updates the client and any stored token, then retries the call once.
        /// </summary>
        private static async Task<T> ExecuteWithReloginAsync<T>(
            StorageClient client,
            Func<StorageClient, Task<T>> call)
        {
            try
            {
                return await call(client);
            }
            catch (Exception ex) when (ex.Message.Contains("API Error 401")
                                       && _ownerId != null
                                       && _authKey != null)
            {
                // If this login throws, its exception replaces the original one. A null result
                // rethrows the original 401 instead.
                StorageLoginResult login = await client.LoginAsync(
                    _ownerId, Convert.ToBase64String(_authKey));
                if (login == null)
                {
                    throw;
                }

                client.StorageToken = login.StorageToken;
                // The token is refreshed in the store only when state already exists for the
                // owner. Otherwise only the in-memory client is updated.
                if (CredentialStore != null)
                {
                    StorageOwnerState state = await CredentialStore.LoadOwnerStateAsync(_ownerId);
                    if (state != null)
                    {
                        state.StorageToken = login.StorageToken;
                        state.StorageTokenExpiresAt = login.ExpiresAt;
                        await CredentialStore.StoreOwnerStateAsync(_ownerId, state);
                    }
                }

                // The retry runs outside the filtered catch, so a second 401 propagates to the
                // caller.
                return await call(client);
            }
        }

        /// <summary>
        /// Hands out the current client and key together, so each data method works with one
        /// consistent pair even if the fields change while it is awaiting.
        /// </summary>
        private static bool TryRequireUnlocked(
            out StorageClient client,
            out byte[] encryptionKey)
        {
            if (_client == null || _encryptionKey == null)
            {
                Logger.Log("[Storage] Not unlocked — call RegisterAsync or UnlockAsync first.");
                client = null;
                encryptionKey = null;
                return false;
            }

            client = _client;
            encryptionKey = _encryptionKey;
            return true;
        }

        /// <summary>
        /// This requires CredentialStore to be set, passing the names this error path reports
        /// through AppControlCenterConfiguration.RequireDependency.
        /// </summary>
        private static IStorageCredentialStore RequireCredentialStore()
        {
            return AppControlCenterConfiguration.RequireDependency(
                CredentialStore,
                "StorageService",
                "CredentialStore",
                "StorageCredentialStore",
                "Use norraRia.WinUI/MAUI StorageCredentialStore.");
        }

        private static void RequireConfigured() =>
            AppControlCenterConfiguration.RequireConfigured("StorageService");
    }
}
