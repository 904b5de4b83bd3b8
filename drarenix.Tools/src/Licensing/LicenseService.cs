/*
 * Keeps the app's license in one shared in-memory LicenseState, loaded lazily from the configured
 * ILicenseStore, and publishes the result as State, CurrentLicense and the StateChanged event.
 * Activation, pool and portable-key operations, validation and deactivation run under the single
 * _gate semaphore. They call the server through LicenseClient after
 * InstallTokenProvider.EnsureAsync, merge the reply into _state and persist it, mostly logging
 * store failures instead of throwing. EnsureValidAsync uses the cached state and LicensePolicy to
 * decide whether a server round trip is needed, and falls back to an offline decision when the
 * server cannot be reached.
 */
#nullable enable
using System.Text.Json;
using drarenix.Tools.Sync;

namespace drarenix.Tools.Licensing;

/// <summary>
/// App-seitiger Lizenzdienst für App-Control-Center-Lizenzen: hält den zwischengespeicherten Zustand,
/// aktiviert/deaktiviert das Gerät und prüft die Lizenz gegen <c>app-control-center</c>.
/// </summary>
public static class LicenseService
{
    /// <summary>
    /// Wird ausgelöst, wenn sich der aktuell bekannte Lizenzzustand ändert.
    /// </summary>
    public static event Action<LicenseCheckState>? StateChanged;

    /// <summary>
    /// Gibt zurück, ob der Benutzer für das Add-on <paramref name="addonId"/> aktuell freigeschaltet ist.
    /// </summary>
    public static bool HasAddon(string addonId)
        => !LicensesDisabledForSession && CurrentLicense?.AddonIds.Contains(addonId, StringComparer.OrdinalIgnoreCase) == true;

    #region Flags/State
    /// <summary>
    /// Sent to the server as the visible device name on activation and on every pool create or
    /// claim call; tests may replace it.
    /// </summary>
    public static string DeviceName { get; internal set; } = Environment.MachineName;
    /// <summary>
    /// Only SetState writes this, so the session-disable override and the StateChanged notification
    /// apply to every change.
    /// </summary>
    public static LicenseCheckState State { get; private set; } = LicenseCheckState.Unlicensed;
    /// <summary>
    /// OfflineGrace counts as licensed while Expiring and Expired do not; a session disable turns
    /// this off whatever State says.
    /// </summary>
    public static bool IsLicensed
        => !LicensesDisabledForSession
            && State is LicenseCheckState.Valid or LicenseCheckState.OfflineGrace;
    /// <summary>
    /// Set only by DisableAllLicensesForSession and cleared only by ResetForTests, so once set it
    /// lasts for the rest of the process; it is never persisted.
    /// </summary>
    public static bool LicensesDisabledForSession { get; private set; } = false;
    /// <summary>Aufbereitete Lizenzdetails (Produkt/Geräteplätze/Zeitraum) — null ohne aktuelle Lizenz.</summary>
    public static LicenseInfo? CurrentLicense { get; private set; } = null;
    /// <summary>
    /// True only after the stored state has been loaded and holds both a pool token and a verified
    /// pool email; before the first load it is false even if a pool exists in the store.
    /// </summary>
    public static bool HasPortableLicensePool
        => _stateLoaded && !string.IsNullOrWhiteSpace(_state?.PoolToken) && _state.PoolEmailVerified;
    /// <summary>
    /// Like HasPortableLicensePool but without the email check, so it is already true for a pool
    /// that still awaits its verification code.
    /// </summary>
    public static bool HasPortableLicensePoolToken
        => _stateLoaded && !string.IsNullOrWhiteSpace(_state?.PoolToken);
    /// <summary>Aus dem Pool dieses Geräts erzeugte Portable-Schlüssel mit ihrer Server-ID.</summary>
    public static IReadOnlyDictionary<string, int> IssuedPortableKeyIds
        => _stateLoaded && _state != null ? _state.IssuedPortableKeyIds : new Dictionary<string, int>();

    /// <summary>Zeitabstand, nach dem sich die App erneut beim Server rückbestätigt.</summary>
    public static TimeSpan RevalidationInterval { get; internal set; } = TimeSpan.Zero;

    /// <summary>Wie lange das letzte gültige Ergebnis ohne Serververbindung weiterverwendet werden darf.</summary>
    public static TimeSpan OfflineGracePeriod { get; internal set; } = TimeSpan.FromDays(14);

    /// <summary>Tolerierte Abweichung der lokalen Uhr.</summary>
    public static TimeSpan ClockSkewTolerance { get; internal set; } = TimeSpan.FromHours(24);

    /// <summary>Die Lizenzspeicherung, über die der Lizenzdienst seinen Zustand sichert.</summary>
    public static ILicenseStore? Store { get; set; } = null;

    /// <summary>
    /// Versetzt die statischen Felder des Dienstes in den Ausgangszustand und stellt die standardmäßigen
    /// Produktionsabhängigkeiten zur Verfügung. Wird von Unit-Tests zwischen den Testfällen aufgerufen.
    /// </summary>
    internal static void ResetForTests()
    {
        // Clearing the cached state and the loaded flag makes the next gated call read the store
        // again; the _gate semaphore itself is not recreated here.
        _state = null;
        _stateLoaded = false;
        // Dropping the pending task lets the next EnsureValidAsync start a new run instead of
        // joining one left over from an earlier test.
        _inFlight = null;
        State = LicenseCheckState.Unlicensed;
        CurrentLicense = null;
        LicensesDisabledForSession = false;
        Store = null;
        DeviceName = Environment.MachineName;
        // With the overrides removed, activation and validation go back to real LicenseClient
        // calls.
        ValidateOverride = null;
        ActivateOverride = null;
        ActivatePortableOverride = null;
        // Restores the system clock used for LastValidatedUtc stamps and for the cache evaluation.
        Clock = TimeProvider.System;
        // Timing values return to their defaults: zero revalidation interval, 14 days offline
        // grace and 24 hours clock-skew tolerance.
        RevalidationInterval = TimeSpan.Zero;
        OfflineGracePeriod = TimeSpan.FromDays(14);
        ClockSkewTolerance = TimeSpan.FromHours(24);
    }
    #endregion

    #region Activation
    /// <summary>
    /// Meldet <b>dieses Gerät</b> mit <paramref name="licenseKey"/> bei app-control-center an: erzeugt (nur beim
    /// ersten Mal) eine Geräte-ID, meldet das Gerät an und speichert die Lizenz.
    /// </summary>
    public static async Task<LicenseActivationOutcome> ActivateAsync(string licenseKey)
    {
        // Configuration and Store are checked before anything else, so a missing dependency throws
        // even for an empty key.
        RequireConfigured();
        var store = RequireStore();
        // A session-disabled service never activates; this returns before any network call.
        if (LicensesDisabledForSession) return LicenseActivationOutcome.Failed;
        await InstallTokenProvider.EnsureAsync();
        // Null and whitespace-only input both end as an empty key, which is reported as InvalidKey
        // without contacting the server.
        licenseKey = (licenseKey ?? "").Trim();
        if (licenseKey.Length == 0) return LicenseActivationOutcome.InvalidKey;
        // The gate keeps activation from interleaving with validation, pool calls or deactivation
        // over _state.
        await _gate.WaitAsync();
        try
        {
            // An existing device id is reused so this machine keeps its server identity across
            // re-activations. ActivateAsync does not load the store first, so when _state is still
            // null a fresh id is generated, and it is only saved if activation succeeds.
            var deviceId = _state?.DeviceId ?? SyncCryptography.GenerateDeviceId();
            LicenseStatusResult result;
            try
            {
                // Primary activation endpoint; in tests ActivateOverride replaces the HTTP call
                // with the same arguments.
                result = await CallActivateAsync(licenseKey, deviceId, DeviceName);
            }
            catch (LicenseApiException ex)
            {
                // Only errors that map to InvalidKey or Failed fall through to the portable
                // endpoint. For example, license_not_found maps to InvalidKey and is retried as
                // portable, while no_free_device_slots maps to NoSlotsAvailable and is returned at
                // once.
                var primaryOutcome = MapActivationFailure(ex.ErrorCode);
                var primaryRejected = primaryOutcome is LicenseActivationOutcome.InvalidKey or LicenseActivationOutcome.Failed;
                if (!primaryRejected)
                {
                    Logger.Log($"[License] ActivateAsync rejected by primary endpoint: {ex.ErrorCode ?? "unknown"}.");
                    return primaryOutcome;
                }

                // The same key and device id are tried against the portable activation;
                // TryActivatePortableAsync returns null instead of throwing.
                var portableResult = await TryActivatePortableAsync(licenseKey, deviceId);
                // The fallback result goes to both the log and analytics, carrying the primary
                // error code and the portable reason.
                TrackPoolEvent(
                    "license_portable_activation_fallback_result",
                    portableResult?.Valid == true ? "info" : "warning",
                    new Dictionary<string, string>
                    {
                        ["activated"] = portableResult?.Valid == true ? "true" : "false",
                        ["primary_error"] = ex.ErrorCode ?? "unknown",
                        ["reason"] = portableResult?.Reason ?? "no-result"
                    });

                // A confirmed portable activation continues below exactly like a primary success.
                if (portableResult?.Valid == true)
                {
                    result = portableResult;
                }
                else
                {
                    Logger.Log($"[License] ActivateAsync rejected: {ex.Message}");
                    // The portable reason wins over the primary code when present; without a
                    // portable result the primary code is mapped again, which yields InvalidKey or
                    // Failed.
                    return MapActivationFailure(portableResult?.Reason ?? ex.ErrorCode);
                }
            }
            catch (Exception ex)
            {
                // Any non-API failure, such as a network error, is reported as Failed and leaves
                // _state and the store untouched.
                Logger.Log($"[License] ActivateAsync failed: {ex.Message}");
                return LicenseActivationOutcome.Failed;
            }

            // A reply that arrives but is not valid counts as Failed, not as a rejected key.
            if (result == null || !result.Valid)
            {
                Logger.Log($"[License] ActivateAsync failed: server did not confirm the activation.");
                return LicenseActivationOutcome.Failed;
            }

            // The new state is built from the key, the device id and the server details only; the
            // pool token, pool verification flag and issued portable key ids of any earlier state
            // are not copied into it.
            var state = new LicenseState { LicenseKey = licenseKey, DeviceId = deviceId };
            ApplyServerStatus(state, result);
            _state = state;
            _stateLoaded = true;
            // This save is not wrapped in SaveQuietAsync, so a store exception reaches the caller
            // after _state already holds the new license, and SetState below is then skipped.
            await store.SaveAsync(state);
            SetState(LicenseCheckState.Valid);
            Logger.Log("[License] Activated.");
            return LicenseActivationOutcome.Activated;
        }
        finally
        {
            // Released in finally, so an exception from the save cannot leave the gate held.
            _gate.Release();
        }
    }

    /// <summary>
    /// Maps server error codes to outcomes: license_revoked and revoked both become Revoked, and
    /// unknown or null codes become Failed.
    /// </summary>
    static LicenseActivationOutcome MapActivationFailure(string? reason) => reason switch
    {
        "license_not_found" => LicenseActivationOutcome.InvalidKey,
        "no_free_device_slots" => LicenseActivationOutcome.NoSlotsAvailable,
        "license_expired" => LicenseActivationOutcome.Expired,
        "license_revoked" or "revoked" => LicenseActivationOutcome.Revoked,
        _ => LicenseActivationOutcome.Failed
    };
    #endregion

    #region Store portable pool
    /// <summary>
    /// Startet einen Store-E-Mail-Poolanspruch für dieses Gerät.
    /// </summary>
    public static async Task<bool> RequestStorePoolClaimAsync(string email)
    {
        RequireConfigured();
        var store = RequireStore();
        await InstallTokenProvider.EnsureAsync();
        email = (email ?? "").Trim();
        // An empty email returns false before the gate is taken; configuration and Store have
        // already been checked.
        if (email.Length == 0) return false;

        await _gate.WaitAsync();
        try
        {
            // Loads the state once if needed, or creates an unsaved blank state with a new device
            // id, so a pool can be requested before any license is activated.
            var state = await LoadStateForMutationAsync(store);
            // EnsureDeviceId may replace _state with a copy carrying the new id, which is why the
            // save below uses _state ?? state rather than the local variable.
            var storeUserId = EnsureDeviceId(state);
            var result = await new LicenseClient(BaseUrl, ApiKey)
                .RequestStorePoolClaimAsync(email, storeUserId, DeviceName, AppId);
            // Merges the token, license key and slot counts from the reply; a null reply changes
            // nothing.
            ApplyPoolClaimResult(state, result);
            await SaveQuietAsync(store, _state ?? state);
            // True means the server answered at all, even if the reply held no pool token.
            return result != null;
        }
        catch (Exception ex)
        {
            // Any failure from loading, the server or the merge is logged and reported as false;
            // nothing is rethrown.
            Logger.Log($"[License] Store pool claim request failed: {ex.Message}");
            return false;
        }
        finally
        {
            _gate.Release();
        }
    }

    public static async Task<bool> EnsureStoreLicensePoolAsync(string email = "")
    {
        RequireConfigured();
        var store = RequireStore();
        await InstallTokenProvider.EnsureAsync();

        await _gate.WaitAsync();
        try
        {
            var state = await LoadStateForMutationAsync(store);
            // An existing pool is never recreated. The stored verification flag is returned
            // without a server call, so the result is false for a pool still waiting for its email
            // code.
            if (!string.IsNullOrWhiteSpace(state.PoolToken)) return state.PoolEmailVerified;

            var storeUserId = EnsureDeviceId(state);
            // Only presence flags are tracked, never the email or key values themselves.
            TrackPoolEvent(
                "license_pool_create_call",
                "info",
                new Dictionary<string, string>
                {
                    ["license_key_present"] = string.IsNullOrWhiteSpace(state.LicenseKey) ? "false" : "true",
                    ["email_present"] = string.IsNullOrWhiteSpace(email) ? "false" : "true",
                    ["pool_token_before"] = string.IsNullOrWhiteSpace(state.PoolToken) ? "false" : "true"
                });

            // The current license key, possibly empty, and the email, possibly empty, are passed
            // with the create request.
            var result = await new LicenseClient(BaseUrl, ApiKey).CreatePoolAsync(
                storeUserId,
                DeviceName,
                AppId,
                email,
                state.LicenseKey);
            ApplyPoolClaimResult(state, result);
            await SaveQuietAsync(store, _state ?? state);
            // TrackPoolEvent adds its own pool_email_verified entry from _state and overwrites the
            // one built here; after LoadStateForMutationAsync both read the same object.
            TrackPoolEvent(
                "license_pool_create_result",
                (_state ?? state).PoolEmailVerified ? "info" : "warning",
                new Dictionary<string, string>
                {
                    ["result_null"] = result == null ? "true" : "false",
                    ["pool_token_after"] = string.IsNullOrWhiteSpace((_state ?? state).PoolToken) ? "false" : "true",
                    ["pool_email_verified"] = (_state ?? state).PoolEmailVerified ? "true" : "false",
                    ["email_verification_required"] = result?.EmailVerificationRequired == true ? "true" : "false",
                    ["total_slots"] = (result?.TotalSlots ?? 0).ToString(),
                    ["used_slots"] = (result?.UsedSlots ?? 0).ToString()
                });
            // True only when the server reported that no email verification is required; otherwise
            // the flag stays false until VerifyStorePoolEmailAsync succeeds.
            return (_state ?? state).PoolEmailVerified;
        }
        catch (Exception ex)
        {
            Logger.Log($"[License] Store license pool creation failed: {ex.Message}");
            // The exception type and message go with the event, and the exception itself to
            // TrackException.
            TrackPoolEvent(
                "license_pool_create_exception",
                "error",
                new Dictionary<string, string>
                {
                    ["exception_type"] = ex.GetType().Name,
                    ["message"] = ex.Message
                },
                ex);
            return false;
        }
        finally
        {
            _gate.Release();
        }
    }

    public static async Task<bool> VerifyStorePoolEmailAsync(string code)
    {
        RequireConfigured();
        var store = RequireStore();
        await InstallTokenProvider.EnsureAsync();
        // Null or blank codes are refused before the gate is taken.
        code = (code ?? "").Trim();
        if (code.Length == 0) return false;

        await _gate.WaitAsync();
        // Declared outside the try so the Unauthorized handler can reuse the state already loaded.
        LicenseState? state = null;
        try
        {
            state = await LoadStateForMutationAsync(store);
            // Without a pool token there is nothing to verify; only the code length is tracked,
            // never the code.
            if (string.IsNullOrWhiteSpace(state.PoolToken))
            {
                TrackPoolEvent(
                    "license_pool_verify_blocked",
                    "warning",
                    new Dictionary<string, string>
                    {
                        ["reason"] = "missing-pool-token",
                        ["code_length"] = code.Length.ToString()
                    });
                return false;
            }

            TrackPoolEvent("license_pool_verify_call", "info", new Dictionary<string, string> { ["code_length"] = code.Length.ToString() });
            // Success is judged only by the call not throwing. A 401 here means the stored pool
            // token was rejected and leads to the reissue path below.
            await new LicenseClient(BaseUrl, ApiKey).VerifyPoolEmailAsync(state.PoolToken, code);
            // The flag is set only after the server accepted the code; if the save fails it is
            // logged and the in-memory flag stays true.
            state.PoolEmailVerified = true;
            await SaveQuietAsync(store, state);
            TrackPoolEvent("license_pool_verify_result", "info", new Dictionary<string, string> { ["verified"] = "true" });
            return true;
        }
        catch (Exception ex) when (ex is LicenseApiException { StatusCode: System.Net.HttpStatusCode.Unauthorized })
        {
            // state is normally already set; this load only runs if the exception came earlier,
            // and LoadStateForMutationAsync always yields a state.
            state ??= await LoadStateForMutationAsync(store);
            TrackPoolEvent(
                "license_pool_verify_reissue_attempt",
                "warning",
                new Dictionary<string, string>
                {
                    ["reason"] = "pool-token-rejected",
                    ["code_length"] = code.Length.ToString()
                },
                ex);
            // The same code is sent with the device id to obtain a fresh pool token, and success
            // also marks the email verified.
            var reissued = await TryReissuePoolTokenAsync(state, code, store);
            TrackPoolEvent("license_pool_verify_reissue_result", reissued ? "info" : "error", new Dictionary<string, string> { ["reissued"] = reissued ? "true" : "false" });
            return reissued;
        }
        catch (Exception ex)
        {
            // Other failures, including rejections with other status codes, return false and leave
            // the verification flag unchanged.
            Logger.Log($"[License] Pool email verification failed: {ex.Message}");
            TrackPoolEvent(
                "license_pool_verify_exception",
                "error",
                new Dictionary<string, string>
                {
                    ["exception_type"] = ex.GetType().Name,
                    ["message"] = ex.Message
                },
                ex);
            return false;
        }
        finally
        {
            _gate.Release();
        }
    }

    public static async Task<bool> ResendStorePoolEmailAsync(string email = "")
    {
        RequireConfigured();
        var store = RequireStore();
        await InstallTokenProvider.EnsureAsync();

        await _gate.WaitAsync();
        LicenseState? state = null;
        try
        {
            state = await LoadStateForMutationAsync(store);
            // Nothing to resend without a pool token; the email argument plays no part on this
            // path.
            if (string.IsNullOrWhiteSpace(state.PoolToken))
            {
                TrackPoolEvent(
                    "license_pool_resend_blocked",
                    "warning",
                    new Dictionary<string, string> { ["reason"] = "missing-pool-token" });
                return false;
            }

            TrackPoolEvent("license_pool_resend_call", "info");
            // Asks the server to send the verification code again for the stored token; a 401
            // means the token is no longer accepted.
            await new LicenseClient(BaseUrl, ApiKey).ResendPoolEmailAsync(state.PoolToken);
            TrackPoolEvent("license_pool_resend_result", "info", new Dictionary<string, string> { ["sent"] = "true" });
            return true;
        }
        catch (Exception ex) when (ex is LicenseApiException { StatusCode: System.Net.HttpStatusCode.Unauthorized })
        {
            state ??= await LoadStateForMutationAsync(store);
            TrackPoolEvent(
                "license_pool_resend_reissue_attempt",
                "warning",
                new Dictionary<string, string> { ["reason"] = "pool-token-rejected" },
                ex);
            // Falls back to a token reissue request for this device id, and then, if the server
            // has no pool for it, to creating a new pool with the given email.
            var sent = await TryRequestPoolTokenReissueEmailAsync(state, store, email);
            TrackPoolEvent("license_pool_resend_reissue_result", sent ? "info" : "error", new Dictionary<string, string> { ["sent"] = sent ? "true" : "false" });
            return sent;
        }
        catch (Exception ex)
        {
            Logger.Log($"[License] Resending pool verification code failed: {ex.Message}");
            TrackPoolEvent(
                "license_pool_resend_exception",
                "error",
                new Dictionary<string, string>
                {
                    ["exception_type"] = ex.GetType().Name,
                    ["message"] = ex.Message
                },
                ex);
            return false;
        }
        finally
        {
            _gate.Release();
        }
    }

    public static async Task<bool> VerifyStorePoolClaimAsync(string email, string code)
    {
        RequireConfigured();
        var store = RequireStore();
        await InstallTokenProvider.EnsureAsync();
        email = (email ?? "").Trim();
        code = (code ?? "").Trim();
        // Both email and code are required; either one empty returns false without a server call.
        if (email.Length == 0 || code.Length == 0) return false;

        await _gate.WaitAsync();
        try
        {
            var state = await LoadStateForMutationAsync(store);
            var storeUserId = EnsureDeviceId(state);
            var result = await new LicenseClient(BaseUrl, ApiKey)
                .VerifyStorePoolClaimAsync(email, code, storeUserId, DeviceName, AppId);
            ApplyPoolClaimResult(state, result);
            await SaveQuietAsync(store, _state ?? state);
            // Unlike RequestStorePoolClaimAsync, success here means a pool token is present after
            // the merge, not merely that the reply was non-null.
            return !string.IsNullOrWhiteSpace((_state ?? state).PoolToken);
        }
        catch (Exception ex)
        {
            Logger.Log($"[License] Store pool claim verify failed: {ex.Message}");
            return false;
        }
        finally
        {
            _gate.Release();
        }
    }
    #endregion

    #region Validation
    /// <summary>
    /// Ermittelt den aktuellen Lizenzzustand: zuerst lokal aus dem Cache, dann bei Bedarf gegen den Server.
    /// <para><b>Single-flight</b>: mehrere parallele Aufrufe teilen sich dieselbe in-flight-Aufgabe,
    /// solange noch einer läuft.</para>
    /// </summary>
    public static Task<LicenseCheckState> EnsureValidAsync(bool forceOnline = false)
    {
        // These checks run synchronously because the method is not async, so a missing
        // configuration or Store throws to the caller instead of faulting the returned task.
        RequireConfigured();
        RequireStore();
        // A session disable returns without touching the store or the server and republishes
        // Unlicensed, which also clears CurrentLicense.
        if (LicensesDisabledForSession)
        {
            SetState(LicenseCheckState.Unlicensed);
            return Task.FromResult(State);
        }
        // While a run is pending its task is returned and this call's forceOnline is ignored, so a
        // forced check arriving during an unforced run gets the unforced result.
        lock (_inFlightLock)
        {
            // The continuation clears _inFlight under the same lock once the run ends, so the next
            // call starts a new run. GetResult rethrows a faulted run's exception to every caller
            // sharing the task.
            _inFlight ??= RunEnsureAsync(forceOnline).ContinueWith(t =>
            {
                lock (_inFlightLock) { _inFlight = null; }
                return t.GetAwaiter().GetResult();
            });
            return _inFlight;
        }
    }

    static async Task<LicenseCheckState> RunEnsureAsync(bool forceOnline)
    {
        var store = RequireStore();
        await _gate.WaitAsync();
        try
        {
            // The store is read at most once per process or per ResetForTests; a failed read
            // counts as loaded with no state and is not retried.
            if (!_stateLoaded)
            {
                try { _state = await store.LoadAsync(); }
                catch (Exception ex)
                {
                    Logger.Log($"[License] Failed to load persisted state: {ex.Message}");
                    _state = null;
                }
                _stateLoaded = true;
            }

            // A single clock reading feeds both the cache decision and any later offline
            // evaluation, so both judge the same instant.
            var now = Clock.GetUtcNow().UtcDateTime;
            // LicensePolicy uses the cached state, RevalidationInterval and ClockSkewTolerance to
            // decide whether the cached result may be used.
            var decision = LicensePolicy.EvaluateCache(_state, now, RevalidationInterval, ClockSkewTolerance);

            // No state, or an empty license key such as in a state created only for a pool, means
            // Unlicensed without a server call.
            if (decision == CacheDecision.NoState || _state == null || string.IsNullOrWhiteSpace(_state.LicenseKey))
            {
                SetState(LicenseCheckState.Unlicensed);
                return State;
            }

            // A cached valid result is reused unless forceOnline asks for a server check; its
            // details are published first, so CurrentLicense is filled before StateChanged fires.
            if (decision == CacheDecision.UseCachedValid && !forceOnline)
            {
                PublishInfo(_state);
                SetState(LicenseCheckState.Valid);
                return State;
            }

            // Every other decision goes to the server; ExpiredSubscription is passed on so that a
            // network failure then ends as Expired instead of an offline state.
            return await ValidateOnlineAsync(store, _state, now, decision == CacheDecision.ExpiredSubscription);
        }
        finally
        {
            _gate.Release();
        }
    }

    static async Task<LicenseCheckState> ValidateOnlineAsync(ILicenseStore store, LicenseState state, DateTime nowUtc, bool subscriptionExpired)
    {
        await InstallTokenProvider.EnsureAsync();
        LicenseStatusResult? result;
        try
        {
            // In tests ValidateOverride replaces the HTTP call.
            result = await CallValidateAsync(state.LicenseKey, state.DeviceId);
        }
        catch (LicenseApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.Unauthorized)
        {
            // A 401 is handled by dropping and refetching the install token and retrying exactly
            // once; a second failure of any kind is treated as offline.
            InstallTokenProvider.Invalidate();
            await InstallTokenProvider.EnsureAsync();
            try
            {
                result = await CallValidateAsync(state.LicenseKey, state.DeviceId);
            }
            catch (Exception retryEx)
            {
                Logger.Log($"[License] Validation retry after install-token refresh failed: {retryEx.Message}");
                return FinishOffline(state, nowUtc, subscriptionExpired);
            }
        }
        catch (Exception ex)
        {
            // Network and other errors leave the stored state untouched; the offline policy
            // decides from the data of the last successful validation.
            Logger.Log($"[License] Validation failed (network): {ex.Message}");
            return FinishOffline(state, nowUtc, subscriptionExpired);
        }

        // An empty response is treated like an unreachable server, not like a rejection.
        if (result == null)
        {
            Logger.Log("[License] Validation returned an empty response.");
            return FinishOffline(state, nowUtc, subscriptionExpired);
        }
        if (result.Valid)
        {
            // Server data replaces the cached details and LastValidatedUtc is stamped with the
            // current time; a store failure is only logged.
            ApplyServerStatus(state, result);
            await SaveQuietAsync(store, state);
            SetState(LicenseCheckState.Valid);
            return State;
        }

        // The reason decides whether the local state survives: only license_expired keeps it, so
        // the details stay visible as Expired, while every other reason, including unknown ones,
        // deletes it.
        switch (result.Reason)
        {
            case "not_activated":
                // The server no longer has this device's slot, so the local license is wiped and
                // reported as Revoked; a new ActivateAsync is then needed.
                Logger.Log("[License] Device slot is no longer activated — clearing stored state.");
                await ClearQuietAsync(store);
                _state = null;
                SetState(LicenseCheckState.Revoked);
                return State;
            case "license_expired":
                PublishInfo(state);
                SetState(LicenseCheckState.Expired);
                return State;
            case "license_not_found":
            case "license_revoked":
            default:
                Logger.Log($"[License] Server rejected the license ({result.Reason ?? "unknown"}) — clearing stored state.");
                await ClearQuietAsync(store);
                _state = null;
                SetState(LicenseCheckState.Revoked);
                return State;
        }
    }

    /// <summary>
    /// When the cache decision was ExpiredSubscription, the result is Expired even without a server
    /// answer, so no offline state is derived.
    /// </summary>
    static LicenseCheckState FinishOffline(LicenseState state, DateTime nowUtc, bool subscriptionExpired)
    {
        if (subscriptionExpired)
        {
            PublishInfo(state);
            SetState(LicenseCheckState.Expired);
            return State;
        }
        // Otherwise LicensePolicy chooses the offline state from the stored data, the current
        // time, OfflineGracePeriod (default 14 days) and ClockSkewTolerance (default 24 hours).
        // The cached details are published either way.
        var offline = LicensePolicy.AfterNetworkFailure(state, nowUtc, OfflineGracePeriod, ClockSkewTolerance);
        PublishInfo(state);
        SetState(offline);
        return State;
    }
    #endregion

    #region Deactivate
    /// <summary>
    /// Meldet dieses Gerät bei app-control-center ab und löscht den lokalen Lizenzzustand (404 = bereits weg, gelöscht,
    /// Fehler = bleibt registriert, Rückgabe false).
    /// </summary>
    public static async Task<bool> DeactivateAsync()
    {
        RequireConfigured();
        var store = RequireStore();
        // A session-disabled service reports success without contacting the server and keeps the
        // stored license.
        if (LicensesDisabledForSession) return true;
        await InstallTokenProvider.EnsureAsync();
        await _gate.WaitAsync();
        try
        {
            // Right after start nothing may have loaded the stored licence yet.
            if (!_stateLoaded)
            {
                // A load failure is only logged; _state then stays null, and the call below
                // returns true with nothing to release.
                try { _state = await store.LoadAsync(); }
                catch (Exception ex) { Logger.Log($"[License] Failed to load persisted state before deactivation: {ex.Message}"); }
                _stateLoaded = true;
            }
            // No stored license means nothing to release, which counts as success.
            if (_state == null) return true;
            try
            {
                var client = new LicenseClient(BaseUrl, ApiKey);
                await client.DeactivateAsync(_state.LicenseKey, _state.DeviceId);
            }
            catch (LicenseApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound)
            {
                // Already gone on the server — continue with local cleanup.
            }
            catch (Exception ex)
            {
                // Any other failure keeps both the server registration and the local state, so the
                // call can be repeated.
                Logger.Log($"[License] DeactivateAsync failed: {ex.Message}");
                return false;
            }

            // Local cleanup follows a server success or a 404; a failure to clear the store is
            // only logged, and the in-memory state is dropped regardless.
            await ClearQuietAsync(store);
            _state = null;
            SetState(LicenseCheckState.Unlicensed);
            Logger.Log("[License] Device deactivated.");
            return true;
        }
        finally
        {
            _gate.Release();
        }
    }
    #endregion

    #region Session / Billing portal
    /// <summary>
    /// Deaktiviert alle Lizenzen für diese Sitzung. Der Zustand wird nur im Arbeitsspeicher gesetzt.
    /// </summary>
    public static void DisableAllLicensesForSession()
    {
        // Only in-memory flags change; the stored license and the server registration stay as they
        // are.
        LicensesDisabledForSession = true;
        SetState(LicenseCheckState.Unlicensed);
        Logger.Log("[License] Licenses disabled for this session only.");
    }

    /// <summary>
    /// Erstellt eine Kundenportal-URL für eine Subscription-Lizenz. Gibt im Fehlerfall null zurück.
    /// </summary>
    public static async Task<string?> CreateBillingPortalSessionUrlAsync()
    {
        RequireConfigured();
        var store = RequireStore();
        await InstallTokenProvider.EnsureAsync();
        await _gate.WaitAsync();
        try
        {
            // The inner try turns every failure after the gate is taken into a null result, while
            // the outer finally always releases the gate.
            try
            {
                if (!_stateLoaded)
                {
                    try { _state = await store.LoadAsync(); }
                    catch (Exception ex)
                    {
                        Logger.Log($"[License] Failed to load persisted state before portal session: {ex.Message}");
                        _state = null;
                    }
                    _stateLoaded = true;
                }

                // Only a subscription license with both key and device id gets a portal; any other
                // state, portable licenses included, yields null without a server call.
                if (_state == null
                    || string.IsNullOrWhiteSpace(_state.LicenseKey)
                    || string.IsNullOrWhiteSpace(_state.DeviceId)
                    || !string.Equals(_state.LicenseType, "subscription", StringComparison.OrdinalIgnoreCase))
                {
                    return null;
                }

                var result = await new LicenseClient(BaseUrl, ApiKey)
                    .CreatePortalSessionAsync(_state.LicenseKey, _state.DeviceId);
                // A blank URL counts as failure; a usable one is returned trimmed.
                return string.IsNullOrWhiteSpace(result?.Url) ? null : result!.Url!.Trim();
            }
            catch (Exception ex)
            {
                Logger.Log($"[License] CreateBillingPortalSessionUrlAsync failed: {ex.Message}");
                return null;
            }
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Ruft die Kaufoptionen ab. Gibt im Fehlerfall null zurück.
    /// </summary>
    /// <param name="provider">Der Zahlungsanbieter, zum Beispiel "stripe".</param>
    /// <param name="environment">"live" | "test".</param>
    /// <param name="language">Sprache, zum Beispiel "de" oder "en".</param>
    public static async Task<PurchaseOptionsResult?> GetPurchaseOptionsAsync(string provider = "stripe", string environment = "live", string language = "de")
    {
        // Needs no Store and no gate because it neither reads nor changes the license state.
        RequireConfigured();
        await InstallTokenProvider.EnsureAsync();
        try
        {
            return await new LicenseClient(BaseUrl, ApiKey).GetPurchaseOptionsAsync(provider, environment, language);
        }
        catch (Exception ex)
        {
            Logger.Log($"[License] GetPurchaseOptionsAsync failed: {ex.Message}");
            return null;
        }
    }

    /// <summary>
    /// Erstellt eine Stripe-gehostete Checkout-Session für eine Option und gibt die URL zurück
    /// (siehe <see cref="LicenseClient.CreateStripeCheckoutSessionAsync"/>).
    /// </summary>
    public static async Task<string?> CreateStripeCheckoutSessionUrlAsync(PurchaseOption option, string? successUrl = null, string? cancelUrl = null)
    {
        RequireConfigured();
        await InstallTokenProvider.EnsureAsync();
        try
        {
            // Failures of the checkout request are logged and returned as null; the license state
            // is not touched.
            return await new LicenseClient(BaseUrl, ApiKey).CreateStripeCheckoutSessionAsync(option, successUrl, cancelUrl);
        }
        catch (Exception ex)
        {
            Logger.Log($"[License] CreateStripeCheckoutSessionUrlAsync failed: {ex.Message}");
            return null;
        }
    }
    #endregion

    #region Store claim
    /// <summary>
    /// Startet die Lizenzzuordnung für Microsoft-Store-Käufer. Verifizieren Sie anschließend den Claim mit
    /// <see cref="ConfirmStoreClaimAsync"/>.
    /// </summary>
    public static async Task<StoreClaimResult> ClaimFromStoreAsync(string email, StoreClaimProof? storeProof = null)
    {
        RequireConfigured();
        // An empty email fails before any server call.
        email = (email ?? "").Trim();
        if (email.Length == 0) return new StoreClaimResult(StoreClaimOutcome.Failed);
        // A proof without a customer collections id is still sent; the gap is only logged.
        if (storeProof != null && string.IsNullOrWhiteSpace(storeProof.CustomerCollectionsId))
            Logger.Log("[License] ClaimFromStoreAsync called without a Microsoft Store customer collections id; server-side claim deduplication may be limited.");
        await InstallTokenProvider.EnsureAsync();
        try
        {
            var result = await new LicenseClient(BaseUrl, ApiKey).ClaimFromStoreAsync(email, storeProof);
            // A reply without a license key counts as Failed. A key in the reply activates nothing
            // yet; it is only passed back with VerificationRequired.
            if (result == null || string.IsNullOrWhiteSpace(result.LicenseKey))
                return new StoreClaimResult(StoreClaimOutcome.Failed);
            return new StoreClaimResult(StoreClaimOutcome.VerificationRequired, result.LicenseKey);
        }
        catch (LicenseApiException ex) when (ex.ErrorCode == "already_claimed")
        {
            // Only the server code already_claimed is told apart; every other error becomes
            // Failed.
            return new StoreClaimResult(StoreClaimOutcome.AlreadyClaimed);
        }
        catch (Exception ex)
        {
            Logger.Log($"[License] ClaimFromStoreAsync failed: {ex.Message}");
            return new StoreClaimResult(StoreClaimOutcome.Failed);
        }
    }

    /// <summary>
    /// Bestätigt einen Store-Lizenzanspruch anhand des zugeordneten Codes.
    /// </summary>
    public static async Task<bool> ConfirmStoreClaimAsync(string email, string code)
    {
        RequireConfigured();
        await InstallTokenProvider.EnsureAsync();
        try
        {
            // Email and code are passed on as given, without trimming or empty checks, and the
            // local license state is not touched.
            await new LicenseClient(BaseUrl, ApiKey).ConfirmClaimFromStoreAsync(email, code);
            return true;
        }
        catch (Exception ex)
        {
            Logger.Log($"[License] ConfirmStoreClaimAsync failed: {ex.Message}");
            return false;
        }
    }
    #endregion

    #region Portable issue
    /// <summary>
    /// Erzeugt einen Portable-Schlüssel aus einem verifizierten Store-E-Mail-Pool.
    /// Andernfalls gibt die Methode <c>null</c> zurück.
    /// </summary>
    /// <param name="pairedDeviceId">Die gepaarte Ziel-Geräte-ID.</param>
    /// <param name="deviceName">Der sichtbare Gerätename des Ziels.</param>
    public static async Task<string?> TryIssuePortableLicenseKeyAsync(string pairedDeviceId, string deviceName)
    {
        RequireConfigured();
        var store = RequireStore();
        await InstallTokenProvider.EnsureAsync();
        await _gate.WaitAsync();
        try
        {
            // Same lazy one-time load as in RunEnsureAsync; a failed read counts as no state.
            if (!_stateLoaded)
            {
                try { _state = await store.LoadAsync(); }
                catch (Exception ex)
                {
                    Logger.Log($"[License] Failed to load persisted state before portable issue: {ex.Message}");
                    _state = null;
                }
                _stateLoaded = true;
            }

            var client = new LicenseClient(BaseUrl, ApiKey);
            // Keys are issued only from a pool: no pool token, an unverified pool email, a reply
            // without a key or a failed call all end in null.
            if (!string.IsNullOrWhiteSpace(_state?.PoolToken))
            {
                if (!_state.PoolEmailVerified)
                {
                    Logger.Log("[License] Portable license issue from pool skipped: pool email not yet verified.");
                }
                else
                {
                    try
                    {
                        var poolResult = await client.GeneratePortableKeyFromPoolAsync(_state.PoolToken!);
                        // The key may appear under several field names or in nested containers;
                        // the first non-blank candidate is taken.
                        var poolKey = ExtractGeneratedLicenseKey(poolResult);
                        if (string.IsNullOrWhiteSpace(poolKey))
                        {
                            Logger.Log($"[License] Portable license issue from pool returned no key. Success={poolResult?.Success}, Error={poolResult?.Error ?? ""}");
                        }
                        else
                        {
                            poolKey = poolKey.Trim();
                            // The server id is kept only when positive, so RevokePortableKeyAsync
                            // and ReplacePortableKeyAsync can later find the key by id; a key
                            // without an id is still returned but not tracked.
                            if (poolResult!.Id > 0)
                            {
                                _state.IssuedPortableKeyIds[poolKey] = poolResult.Id;
                                await SaveQuietAsync(store, _state);
                            }
                            return poolKey;
                        }
                    }
                    catch (Exception ex)
                    {
                        Logger.Log($"[License] Portable license issue from pool failed: {ex.Message}");
                    }
                }
            }

            return null;
        }
        finally
        {
            _gate.Release();
        }
    }

    static string? ExtractGeneratedLicenseKey(GeneratedLicenseKeyResult? result)
    {
        if (result == null) return null;
        // Typed fields are checked first, in the order listed, then the extension data.
        // FirstNonEmpty returns the first non-blank candidate trimmed, or an empty string, which
        // callers treat as no key.
        return FirstNonEmpty(result.LicenseKey, result.Key, result.GeneratedLicenseKey, result.PortableLicenseKey, result.ChildLicenseKey,
            ExtractGeneratedLicenseKey(result.ExtensionData));
    }

    static string ExtractGeneratedLicenseKey(Dictionary<string, JsonElement>? extensionData)
    {
        if (extensionData == null) return "";
        // Containers are searched in the order of GeneratedLicenseContainers and the first key
        // found wins; for example, extension data {"data": {"key": " K1 "}} yields "K1".
        foreach (var containerName in GeneratedLicenseContainers)
        {
            if (extensionData.TryGetValue(containerName, out var container))
            {
                var nested = ExtractGeneratedLicenseKey(container);
                if (!string.IsNullOrWhiteSpace(nested)) return nested;
            }
        }
        return "";
    }

    static string ExtractGeneratedLicenseKey(JsonElement element)
    {
        // Only JSON objects are searched and only string values are accepted; a number or object
        // under a key field is skipped.
        if (element.ValueKind != JsonValueKind.Object) return "";
        foreach (var field in GeneratedLicenseKeyFields)
        {
            if (element.TryGetProperty(field, out var value) && value.ValueKind == JsonValueKind.String)
            {
                var str = value.GetString();
                if (!string.IsNullOrWhiteSpace(str)) return str!.Trim();
            }
        }
        return "";
    }
    /// <summary>
    /// The order of both arrays matters: earlier containers and fields win when several hold a key.
    /// </summary>
    static readonly string[] GeneratedLicenseContainers = ["license", "data", "result", "portable_license"];
    static readonly string[] GeneratedLicenseKeyFields = ["license_key", "key", "generated_license_key", "portable_license_key", "child_license_key"];
    #endregion

    #region Portable revoke/clear
    /// <summary>
    /// Löscht ausschließlich den lokal gespeicherten Portable-Zustand dieses Geräts (<see cref="ILicenseStore"/>), ohne einen Aufruf an den Server zu senden.
    /// Gibt auch <c>true</c> zurück, wenn kein portabler Zustand vorliegt.
    /// </summary>
    public static async Task<bool> ForgetCurrentPortableLicenseAsync()
    {
        // Needs only a Store, not the server configuration, because no call leaves the device.
        var store = RequireStore();
        await _gate.WaitAsync();
        try
        {
            if (!_stateLoaded)
            {
                try { _state = await store.LoadAsync(); }
                catch (Exception ex)
                {
                    Logger.Log($"[License] Failed to load persisted state before portable clear: {ex.Message}");
                    _state = null;
                }
                _stateLoaded = true;
            }

            // A missing or non-portable state is left alone and still reported as true, so
            // repeating the call changes nothing.
            if (_state == null || !IsPortable(_state)) return true;
            // The whole state is dropped, so any pool token or issued key ids held with the
            // portable license are gone from memory as well.
            await ClearQuietAsync(store);
            _state = null;
            SetState(LicenseCheckState.Unlicensed);
            Logger.Log("[License] Portable license cleared locally after manager revoke.");
            return true;
        }
        finally
        {
            _gate.Release();
        }
    }

    /// <summary>
    /// Zieht einen aus dem Pool erzeugten Portable-Schlüssel (Server-ID <paramref name="keyId"/>) beim Server zurück.
    /// Gibt <c>false</c> zurück, wenn kein Pool besteht oder der Server ablehnt.
    /// </summary>
    public static Task<bool> RevokePortableKeyAsync(int keyId) => ChangeIssuedPortableKeyAsync(keyId, "revoke", async (client, token) =>
    {
        // The server call either returns or throws; true is returned only when it returns, and the
        // helper then forgets the key id.
        await client.RevokePoolKeyAsync(token, keyId);
        return true;
    }, false);

    /// <summary>
    /// Ersetzt einen aus dem Pool erzeugten Portable-Schlüssel durch einen neuen und gibt diesen zurück;
    /// <c>null</c>, wenn kein Pool besteht oder der Server ablehnt.
    /// </summary>
    public static Task<string?> ReplacePortableKeyAsync(int keyId) => ChangeIssuedPortableKeyAsync(keyId, "replace", async (client, token) =>
    {
        // A new key found in the reply is recorded under its own server id before the helper
        // removes every key still mapped to the old id. A reply without a key gives null, yet the
        // old id is still removed because the call did not throw.
        var result = await client.ReplacePoolKeyAsync(token, keyId);
        var key = ExtractGeneratedLicenseKey(result);
        if (string.IsNullOrWhiteSpace(key)) return null;
        // _state is not null here because the helper obtained it through LoadStateForMutationAsync
        // before running this call.
        if (result!.Id > 0) _state!.IssuedPortableKeyIds[key.Trim()] = result.Id;
        return key.Trim();
    }, (string?)null);

    /// <summary>
    /// Runs a pool call for an issued key under the gate; once the server accepted it, the old key id is
    /// dropped from the state and the state saved. A refusal or failure is logged and gives
    /// <paramref name="failed"/>.
    /// </summary>
    static async Task<T> ChangeIssuedPortableKeyAsync<T>(int keyId, string operation, Func<LicenseClient, string, Task<T>> call, T failed)
    {
        RequireConfigured();
        var store = RequireStore();
        await InstallTokenProvider.EnsureAsync();
        await _gate.WaitAsync();
        try
        {
            // Creates an empty state if none exists, which then fails the pool-token check below.
            var state = await LoadStateForMutationAsync(store);
            if (string.IsNullOrWhiteSpace(state.PoolToken))
            {
                Logger.Log($"[License] Portable key {operation} skipped: no license pool on this device.");
                return failed;
            }
            // An exception from the call skips the removal below, so the key id stays tracked.
            var result = await call(new LicenseClient(BaseUrl, ApiKey), state.PoolToken);
            // Every key mapped to keyId is removed, not only the first: with {A: 7, B: 9} and
            // keyId 7 only B remains. The matches are copied into a list first because the
            // dictionary is modified inside the loop.
            foreach (var issued in state.IssuedPortableKeyIds.Where(pair => pair.Value == keyId).Select(pair => pair.Key).ToList())
                state.IssuedPortableKeyIds.Remove(issued);
            await SaveQuietAsync(store, state);
            return result;
        }
        catch (Exception ex)
        {
            Logger.Log($"[License] Portable key {operation} failed: {ex.Message}");
            return failed;
        }
        finally
        {
            _gate.Release();
        }
    }
    #endregion

    #region Recovery
    /// <summary>
    /// Verschickt eine Lizenz-Wiederherstellungs-Verifikationsmail.
    /// </summary>
    /// <param name="email">Die E-Mail-Adresse des Kunden.</param>
    /// <returns><c>true</c> bei Erfolg; <c>false</c> bei einem Fehler.</returns>
    public static async Task<bool> RequestRecoveryAsync(string email)
    {
        // Needs neither Store nor gate; the email is sent as given and the result only says
        // whether the request threw.
        RequireConfigured();
        await InstallTokenProvider.EnsureAsync();
        try
        {
            var client = new LicenseClient(BaseUrl, ApiKey);
            await client.RequestRecoveryAsync(email);
            return true;
        }
        catch (Exception ex)
        {
            Logger.Log($"[License] RequestRecoveryAsync failed: {ex.Message}");
            return false;
        }
    }

    /// <summary>
    /// Stellt eine oder mehrere Lizenzen wieder her.
    /// </summary>
    /// <param name="email">Die E-Mail-Adresse des Kunden.</param>
    /// <param name="code">Der Bestätigungscode.</param>
    /// <returns>recovered Lizenzinformationen bei Erfolg oder null bei einem Fehler.</returns>
    public static async Task<RecoveredLicense[]?> ConfirmRecoveryAsync(string email, string code)
    {
        // A failure is logged and returns null; nothing recovered here is written to the local
        // state.
        RequireConfigured();
        await InstallTokenProvider.EnsureAsync();
        try
        {
            var client = new LicenseClient(BaseUrl, ApiKey);
            return await client.ConfirmRecoveryAsync(email, code);
        }
        catch (Exception ex)
        {
            Logger.Log($"[License] ConfirmRecoveryAsync failed: {ex.Message}");
            return null;
        }
    }
    #endregion

    #region Internals
    /// <summary>
    /// Test seam: when ValidateOverride is set, it replaces the server call and receives the same
    /// arguments.
    /// </summary>
    static Task<LicenseStatusResult?> CallValidateAsync(string licenseKey, string deviceId)
        => ValidateOverride is not null ? ValidateOverride(licenseKey, deviceId) : new LicenseClient(BaseUrl, ApiKey).ValidateAsync(licenseKey, deviceId);

    /// <summary>
    /// Test seam for activation, working the same way as CallValidateAsync.
    /// </summary>
    static Task<LicenseStatusResult?> CallActivateAsync(string licenseKey, string deviceId, string deviceName)
        => ActivateOverride is not null ? ActivateOverride(licenseKey, deviceId, deviceName) : new LicenseClient(BaseUrl, ApiKey).ActivateAsync(licenseKey, deviceId, deviceName);

    /// <summary>
    /// Never throws: every failure is tracked as an event and returned as null, which ActivateAsync
    /// treats as a failed fallback.
    /// </summary>
    static async Task<LicenseStatusResult?> TryActivatePortableAsync(string licenseKey, string deviceId)
    {
        try
        {
            if (ActivatePortableOverride is not null)
                return await ActivatePortableOverride(licenseKey, deviceId);

            return await new LicenseClient(BaseUrl, ApiKey).ActivatePortableAsync(licenseKey, deviceId);
        }
        catch (Exception ex)
        {
            TrackPoolEvent(
                "license_portable_activation_fallback_exception",
                "error",
                new Dictionary<string, string>
                {
                    ["exception_type"] = ex.GetType().Name,
                    ["message"] = ex.Message
                },
                ex);
            return null;
        }
    }

    /// <summary>
    /// Loads the stored state at most once and, if there is none, creates a blank one with an empty
    /// license key and a fresh device id, held only in _state; the caller decides whether to save
    /// it.
    /// </summary>
    static async Task<LicenseState> LoadStateForMutationAsync(ILicenseStore store)
    {
        if (!_stateLoaded)
        {
            try { _state = await store.LoadAsync(); }
            catch (Exception ex)
            {
                Logger.Log($"[License] Failed to load persisted state: {ex.Message}");
                _state = null;
            }
            _stateLoaded = true;
        }

        if (_state != null) return _state;
        _state = new LicenseState { LicenseKey = "", DeviceId = SyncCryptography.GenerateDeviceId() };
        return _state;
    }

    static string EnsureDeviceId(LicenseState state)
    {
        // Returns an existing id untouched. Otherwise it generates one and replaces _state with a
        // copy of state that carries the new id, leaving the passed object without it, so callers
        // continue with _state ?? state.
        if (!string.IsNullOrWhiteSpace(state.DeviceId)) return state.DeviceId;

        var deviceId = SyncCryptography.GenerateDeviceId();
        // Every LicenseState field must be listed here, or its value is lost whenever a device id
        // is assigned this way.
        _state = new LicenseState
        {
            LicenseKey = state.LicenseKey,
            DeviceId = deviceId,
            PoolToken = state.PoolToken,
            PoolEmailVerified = state.PoolEmailVerified,
            IssuedPortableKeyIds = state.IssuedPortableKeyIds,
            LicenseType = state.LicenseType,
            PlanId = state.PlanId,
            PlanName = state.PlanName,
            ExpiresAtUtc = state.ExpiresAtUtc,
            BillingNextAtUtc = state.BillingNextAtUtc,
            Status = state.Status,
            AddonIds = state.AddonIds,
            SlotsTotal = state.SlotsTotal,
            SlotsUsed = state.SlotsUsed,
            PaddleSubscriptionId = state.PaddleSubscriptionId,
            PaddleManagementAvailable = state.PaddleManagementAvailable,
            LastValidatedUtc = state.LastValidatedUtc
        };
        return deviceId;
    }

    static void ApplyPoolClaimResult(LicenseState state, LicensePoolClaimResult? result)
    {
        // A null reply changes nothing.
        if (result == null) return;
        // Writes go to _state when it exists, because EnsureDeviceId may already have replaced the
        // passed object.
        var target = _state ?? state;
        // The token may arrive as PoolToken or Token; a blank one leaves the stored token alone.
        var token = FirstNonEmpty(result.PoolToken, result.Token);
        if (!string.IsNullOrWhiteSpace(token))
            target.PoolToken = token;

        var licenseKey = FirstNonEmpty(result.LicenseKey, result.Key);
        // A license key from the reply is adopted only when the state has none. The state is then
        // rebuilt with that key, the reply's slot counts and LastValidatedUtc set to now; an
        // existing key is never overwritten.
        if (!string.IsNullOrWhiteSpace(licenseKey) && string.IsNullOrWhiteSpace(state.LicenseKey))
        {
            _state = new LicenseState
            {
                LicenseKey = licenseKey,
                DeviceId = state.DeviceId,
                PoolToken = target.PoolToken,
                PoolEmailVerified = target.PoolEmailVerified,
                IssuedPortableKeyIds = state.IssuedPortableKeyIds,
                LicenseType = state.LicenseType,
                PlanId = state.PlanId,
                PlanName = state.PlanName,
                ExpiresAtUtc = state.ExpiresAtUtc,
                BillingNextAtUtc = state.BillingNextAtUtc,
                Status = state.Status,
                AddonIds = state.AddonIds,
                SlotsTotal = result.TotalSlots,
                SlotsUsed = result.UsedSlots,
                PaddleSubscriptionId = state.PaddleSubscriptionId,
                PaddleManagementAvailable = state.PaddleManagementAvailable,
                LastValidatedUtc = Clock.GetUtcNow().UtcDateTime
            };
        }

        // Slot counts are overwritten only by positive values, so a reply with 0 keeps the old
        // counts. The verification flag follows the reply only when it carried a token; for
        // example, a token with EmailVerificationRequired=true gives false.
        target = _state ?? state;
        if (result.TotalSlots > 0) target.SlotsTotal = result.TotalSlots;
        if (result.UsedSlots > 0) target.SlotsUsed = result.UsedSlots;
        if (!string.IsNullOrWhiteSpace(token))
            target.PoolEmailVerified = !result.EmailVerificationRequired;
    }

    /// <summary>
    /// Requests a pool token reissue for this device id with an empty code; a plain success returns
    /// true without changing the state.
    /// </summary>
    static async Task<bool> TryRequestPoolTokenReissueEmailAsync(LicenseState state, ILicenseStore store, string email = "")
    {
        try
        {
            var storeUserId = EnsureDeviceId(state);
            await new LicenseClient(BaseUrl, ApiKey).ReissuePoolTokenAsync(storeUserId, "");
            return true;
        }
        catch (LicenseApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.Forbidden
                                            && string.Equals(ex.ErrorCode, "verification_required", StringComparison.OrdinalIgnoreCase))
        {
            // A 403 with verification_required also counts as success: the pool is marked
            // unverified, saved, and true is returned.
            state.PoolEmailVerified = false;
            await SaveQuietAsync(store, state);
            return true;
        }
        catch (LicenseApiException ex) when (ex.StatusCode == System.Net.HttpStatusCode.NotFound
                                            && string.Equals(ex.ErrorCode, "no_pool_found", StringComparison.OrdinalIgnoreCase))
        {
            // A 404 with no_pool_found creates a replacement pool when an email is given and fails
            // otherwise. The fallback property is computed before trimming, so a whitespace-only
            // email is tracked as create-new-pool yet returns false.
            TrackPoolEvent("license_pool_reissue_missing_pool", "warning", new Dictionary<string, string>
            {
                ["fallback"] = string.IsNullOrWhiteSpace(email) ? "none-missing-email" : "create-new-pool"
            }, ex);
            email = (email ?? "").Trim();
            if (email.Length == 0) return false;
            return await TryCreateReplacementPoolAsync(state, store, email);
        }
        catch (Exception ex)
        {
            TrackPoolEvent(
                "license_pool_reissue_email_exception",
                "error",
                new Dictionary<string, string>
                {
                    ["exception_type"] = ex.GetType().Name,
                    ["message"] = ex.Message
                },
                ex);
            return false;
        }
    }

    static async Task<bool> TryCreateReplacementPoolAsync(LicenseState state, ILicenseStore store, string email)
    {
        try
        {
            var storeUserId = EnsureDeviceId(state);
            TrackPoolEvent(
                "license_pool_replacement_create_call",
                "warning",
                new Dictionary<string, string>
                {
                    ["reason"] = "server-has-no-pool-for-current-device",
                    ["email_present"] = string.IsNullOrWhiteSpace(email) ? "false" : "true"
                });
            // The old token and flag are cleared first so ApplyPoolClaimResult fills them from the
            // new pool; if the request throws they stay cleared in memory but unsaved.
            state.PoolToken = null;
            state.PoolEmailVerified = false;
            var result = await new LicenseClient(BaseUrl, ApiKey).CreatePoolAsync(
                storeUserId,
                DeviceName,
                AppId,
                email,
                state.LicenseKey);
            ApplyPoolClaimResult(state, result);
            await SaveQuietAsync(store, _state ?? state);
            var target = _state ?? state;
            // Success means a token is present after the merge; its email verification may still
            // be pending.
            var created = !string.IsNullOrWhiteSpace(target.PoolToken);
            TrackPoolEvent(
                "license_pool_replacement_create_result",
                created ? "info" : "error",
                new Dictionary<string, string>
                {
                    ["created"] = created ? "true" : "false",
                    ["pool_email_verified"] = target.PoolEmailVerified ? "true" : "false",
                    ["email_verification_required"] = result?.EmailVerificationRequired == true ? "true" : "false"
                });
            return created;
        }
        catch (Exception ex)
        {
            TrackPoolEvent(
                "license_pool_replacement_create_exception",
                "error",
                new Dictionary<string, string>
                {
                    ["exception_type"] = ex.GetType().Name,
                    ["message"] = ex.Message
                },
                ex);
            return false;
        }
    }

    static async Task<bool> TryReissuePoolTokenAsync(LicenseState state, string code, ILicenseStore store)
    {
        try
        {
            var storeUserId = EnsureDeviceId(state);
            // Sends the user's code with the device id; a token in the reply replaces the stored
            // one through the merge.
            var result = await new LicenseClient(BaseUrl, ApiKey).ReissuePoolTokenAsync(storeUserId, code);
            ApplyPoolClaimResult(state, result);
            var target = _state ?? state;
            // With a token present after the merge the pool is marked verified and saved; no
            // token, or any exception, returns false.
            if (!string.IsNullOrWhiteSpace(target.PoolToken))
            {
                target.PoolEmailVerified = true;
                await SaveQuietAsync(store, target);
                return true;
            }
        }
        catch (Exception ex)
        {
            TrackPoolEvent(
                "license_pool_reissue_verify_exception",
                "error",
                new Dictionary<string, string>
                {
                    ["exception_type"] = ex.GetType().Name,
                    ["message"] = ex.Message
                },
                ex);
        }
        return false;
    }

    static void TrackPoolEvent(string eventName, string level, IDictionary<string, string>? properties = null, Exception? exception = null)
    {
        var allProperties = properties == null
            ? new Dictionary<string, string>()
            : new Dictionary<string, string>(properties);

        // The four state fields are added last and overwrite any caller entries with the same
        // names; the caller's dictionary itself is not changed.
        allProperties["license_state"] = State.ToString();
        allProperties["is_licensed"] = IsLicensed ? "true" : "false";
        allProperties["pool_token_present"] = _stateLoaded && !string.IsNullOrWhiteSpace(_state?.PoolToken) ? "true" : "false";
        allProperties["pool_email_verified"] = _stateLoaded && _state?.PoolEmailVerified == true ? "true" : "false";

        var summary = string.Join(", ", allProperties.Select(pair => $"{pair.Key}={pair.Value}"));
        // Only the level "error" logs at Error, while "info" and "warning" both log at Debug; the
        // level string itself goes to TrackEvent unchanged.
        Logger.Log($"[License.PoolEmail] {eventName}: {summary}", level == "error" ? LogLevel.Error : LogLevel.Debug);
        AppControlCenterService.TrackEvent(eventName, allProperties, level);
        if (exception != null)
            AppControlCenterService.TrackException(exception, eventName, allProperties);
    }

    /// <summary>
    /// Returns the first non-blank value trimmed, or "" when all are null or blank; for example,
    /// (null, "  ", " k ") gives "k".
    /// </summary>
    static string FirstNonEmpty(params string?[] values)
        => values.FirstOrDefault(value => !string.IsNullOrWhiteSpace(value))?.Trim() ?? "";

    /// <summary>
    /// Every field is overwritten, even with nulls, so the reply replaces the cached details
    /// completely. Dates are converted with ToUniversalTime, and LastValidatedUtc is set from Clock
    /// before CurrentLicense is republished.
    /// </summary>
    static void ApplyServerStatus(LicenseState state, LicenseStatusResult result)
    {
        state.LicenseType = result.LicenseType;
        state.PlanId = result.PlanId;
        state.PlanName = result.PlanName;
        state.ExpiresAtUtc = result.ExpiresAt?.ToUniversalTime();
        state.BillingNextAtUtc = result.BillingNextAt?.ToUniversalTime();
        state.Status = result.Status;
        state.AddonIds = result.AddonIds;
        state.SlotsTotal = result.TotalSlots;
        state.SlotsUsed = result.UsedSlots;
        state.PaddleSubscriptionId = result.PaddleSubscriptionId;
        state.PaddleManagementAvailable = result.PaddleManagementAvailable;
        state.LastValidatedUtc = Clock.GetUtcNow().UtcDateTime;
        PublishInfo(state);
    }

    /// <summary>
    /// Builds a fresh LicenseInfo record from the state and replaces CurrentLicense with it;
    /// earlier records held by readers stay unchanged.
    /// </summary>
    static void PublishInfo(LicenseState state)
    {
        CurrentLicense = new LicenseInfo(
            state.LicenseType, state.PlanId, state.PlanName, state.ExpiresAtUtc,
            state.BillingNextAtUtc, state.Status,
            state.AddonIds, state.SlotsTotal, state.SlotsUsed,
            state.PaddleSubscriptionId, state.PaddleManagementAvailable, state.LastValidatedUtc);
    }

    /// <summary>
    /// A license counts as portable by its type or by any add-on id containing "portable" anywhere,
    /// ignoring case; for example, an add-on "Extra-Portable" matches.
    /// </summary>
    static bool IsPortable(LicenseState state)
        => string.Equals(state.LicenseType, "portable", StringComparison.OrdinalIgnoreCase)
            || state.AddonIds.Any(addon => addon.Contains("portable", StringComparison.OrdinalIgnoreCase));

    static void SetState(LicenseCheckState next)
    {
        // The session disable overrides whatever state was requested.
        if (LicensesDisabledForSession)
            next = LicenseCheckState.Unlicensed;
        // Unlicensed and Revoked clear CurrentLicense even when State does not change.
        if (next is LicenseCheckState.Unlicensed or LicenseCheckState.Revoked)
            CurrentLicense = null;
        // StateChanged fires only on a real change and runs synchronously, in most callers while
        // _gate is held; handler exceptions are logged and swallowed.
        if (State == next) return;
        State = next;
        try
        {
            StateChanged?.Invoke(next);
        }
        catch (Exception ex)
        {
            Logger.Log($"[License] StateChanged handler threw: {ex.Message}");
        }
    }

    /// <summary>
    /// Store failures are logged, not thrown, so the in-memory state stays in effect even if it
    /// differs from the store.
    /// </summary>
    static async Task SaveQuietAsync(ILicenseStore store, LicenseState state)
    {
        try { await store.SaveAsync(state); }
        catch (Exception ex) { Logger.Log($"[License] Failed to persist state: {ex.Message}"); }
    }

    static async Task ClearQuietAsync(ILicenseStore store)
    {
        // A failed clear is only logged, so the store may still hold the state that callers drop
        // from memory right after.
        try { await store.ClearAsync(); }
        catch (Exception ex) { Logger.Log($"[License] Failed to clear persisted state: {ex.Message}"); }
    }

    static ILicenseStore RequireStore() =>
        AppControlCenterConfiguration.RequireDependency(Store, "LicenseService", "Store", "LicenseStore",
            "Use norraRia.WinUI/WPF/MAUI LicenseStore.");

    static void RequireConfigured() => AppControlCenterConfiguration.RequireConfigured("LicenseService");

    static string BaseUrl => AppControlCenterConfiguration.BaseUrl;
    static string? ApiKey => AppControlCenterConfiguration.ApiKey;
    static int AppId => AppControlCenterConfiguration.AppId;
    /// <summary>
    /// Serialises every read-modify-save of _state; methods that only call the server without
    /// touching the state skip it. SemaphoreSlim is not re-entrant, so a gated method must not call
    /// another gated method.
    /// </summary>
    static readonly SemaphoreSlim _gate = new(1, 1);
    /// <summary>
    /// Guards only _inFlight and is never held across an await.
    /// </summary>
    static readonly object _inFlightLock = new();
    /// <summary>
    /// The single cached state shared by all methods; null means no license or pool is known, and
    /// several helpers replace the object rather than modify it.
    /// </summary>
    static LicenseState? _state;
    /// <summary>
    /// True once a load was attempted, even if it failed or found nothing.
    /// </summary>
    static bool _stateLoaded;
    /// <summary>
    /// The pending EnsureValidAsync run, shared by concurrent callers and cleared when it
    /// completes.
    /// </summary>
    static Task<LicenseCheckState>? _inFlight;
    /// <summary>Zeitanbieter, den der Lizenzdienst verwendet; testbar mit einer Fake-Uhr.</summary>
    internal static TimeProvider Clock { get; set; } = TimeProvider.System;
    /// <summary>
    /// Test seams: when set they replace the matching server calls, and ResetForTests clears them.
    /// </summary>
    internal static Func<string, string?, Task<LicenseStatusResult?>>? ValidateOverride;
    internal static Func<string, string?, string?, Task<LicenseStatusResult?>>? ActivateOverride;
    internal static Func<string, string?, Task<LicenseStatusResult?>>? ActivatePortableOverride;
    #endregion
}
