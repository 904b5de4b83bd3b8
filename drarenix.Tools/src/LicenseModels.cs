#nullable enable
namespace drarenix.Tools;

/// <summary>
/// Ergebnis der Lizenzaktivierung.
/// </summary>
public enum LicenseActivationOutcome
{
    /// <summary>Der Schlüssel ist auf dem Gerät aktiviert worden.</summary>
    Activated,
    /// <summary>Der eingegebene Schlüssel ist leer oder unbekannt.</summary>
    InvalidKey,
    /// <summary>Das Aktivieren ist fehlgeschlagen (Server/Netzwerk).</summary>
    Failed,
    /// <summary>Alle Geräteplätze der Lizenz sind bereits belegt.</summary>
    NoSlotsAvailable,
    /// <summary>Die Lizenz ist abgelaufen.</summary>
    Expired,
    /// <summary>Die Lizenz ist gesperrt worden.</summary>
    Revoked
}

/// <summary>
/// Alle möglichen Ergebnisse der Lizenzprüfung. Änderungen werden über
/// <see cref="Licensing.LicenseService.StateChanged"/> gemeldet.
/// </summary>
public enum LicenseCheckState
{
    /// <summary>
    /// Standardzustand, solange noch nicht geprüft wurde. <b>Kein</b> Lizenzfreischaltungszustand:
    /// <see cref="Licensing.LicenseService.IsLicensed"/> ist erst wahr, wenn die Lizenz wirklich geprüft und angenommen
    /// wurde (<see cref="Valid"/>).
    /// </summary>
    Unlicensed,
    /// <summary>Die Lizenz ist gültig.</summary>
    Valid,
    /// <summary>
    /// Der Server ist nicht erreichbar, das letzte gültige Ergebnis darf aber innerhalb des
    /// Schonfristfensters (<see cref="Licensing.LicenseService.OfflineGracePeriod"/>) weiterverwendet werden.
    /// </summary>
    OfflineGrace,
    /// <summary>Der Server hat die Lizenz abgelehnt (nicht gefunden, von einem anderen Gerät belegt …).</summary>
    Revoked,
    /// <summary>Die Lizenz läuft gerade ab.</summary>
    Expiring,
    /// <summary>Die Lizenz ist abgelaufen.</summary>
    Expired
}

/// <summary>Aufbereitete Lizenzdetails für die Einstellungsseite: Produkt, Geräteplätze, Lizenzzeitraum.</summary>
public record LicenseInfo(
    string? LicenseType,
    string? PlanId,
    string? PlanName,
    DateTime? ExpiresAtUtc,
    DateTime? BillingNextAtUtc,
    string? Status,
    IReadOnlyList<string> AddonIds,
    int SlotsTotal,
    int SlotsUsed,
    string? PaddleSubscriptionId,
    bool PaddleManagementAvailable,
    DateTime? LastValidatedUtc);

/// <summary>Ergebnis der Device-Recovery-Bestätigung: eine der E-Mail-Adresse zugeordnete Lizenz.</summary>
/// <param name="LicenseKey">Der wiederhergestellte Lizenzschlüssel.</param>
/// <param name="LicenseType">"portable" oder "subscription".</param>
/// <param name="DeviceCount">Anzahl der registrierten Geräte.</param>
/// <param name="MaxDevices">Maximale Anzahl der zulässigen Geräte.</param>
/// <param name="AddonIds">Die zusätzlichen Add-on-IDs der Lizenz.</param>
/// <param name="Revoked">Ob der Zugang zu dieser Lizenz gesperrt wurde.</param>
/// <param name="Portable">Ob dies eine portable Lizenz ist.</param>
public record RecoveredLicense(string? LicenseKey, string? LicenseType, int DeviceCount, int MaxDevices, IReadOnlyList<string>? AddonIds, bool Revoked, bool Portable);
