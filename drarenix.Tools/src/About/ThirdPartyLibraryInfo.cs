namespace drarenix.Tools.About;

/// <summary>
/// One third-party library or component used by the hosting application. It is shown in the About
/// dialog's "Third-party libraries &amp; licenses" tab.
/// </summary>
/// <param name="Name">The library/component name, e.g. <c>"QRCoder"</c>.</param>
/// <param name="Version">The version used by the app, e.g. <c>"1.8.0"</c>; empty when unknown/irrelevant.</param>
/// <param name="License">The license name/identifier, e.g. <c>"MIT License"</c> or <c>"License expression: MIT"</c>.</param>
/// <param name="Use">How the app uses it, e.g. <c>"QR code generation"</c>.</param>
/// <param name="ProjectUri">The project's home page; may be <c>null</c>.</param>
/// <param name="LicenseUri">Optional link to the full license text; may be <c>null</c>.</param>
public sealed record ThirdPartyLibraryInfo(
    string Name,
    string Version,
    string License,
    string Use,
    Uri? ProjectUri,
    Uri? LicenseUri = null);
