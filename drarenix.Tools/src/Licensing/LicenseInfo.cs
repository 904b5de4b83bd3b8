/*
 * Immutable record carrying a license's type, plan, dates, add-on ids, slot counts, Paddle
 * subscription details and last validation time.
 */
using System;
using System.Collections.Generic;

namespace drarenix.Tools.Licensing;

/// <summary>
/// Record equality compares AddonIds by list reference, not by contents.
/// </summary>
public sealed record LicenseInfo(
    string LicenseType,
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
    DateTime LastValidatedUtc);
