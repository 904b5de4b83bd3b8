namespace PCList.Plugin.CherryST1506;

/// <summary>
/// Turns the response codes the terminal reports (<see cref="CherryApiException.ApiError"/>) into messages for
/// the user; a code without a message is shown as it is.
/// </summary>
internal static class CherryErrors
{
    private static readonly Dictionary<string, string> Messages = new(StringComparer.OrdinalIgnoreCase)
    {
        ["PIN_INVALID"] = "The terminal refused the admin PIN.",
        ["SESSION_INVALID"] = "The session on the terminal has ended. Please try again.",
        ["INTERFACE_UNKNOWN"] = "The terminal has no such network interface.",
        ["PARAMETER_INVALID"] = "The terminal refused the settings. Please check the IP address, subnet mask, gateway and DNS servers.",
    };

    public static string Translate(string apiError) =>
        Messages.TryGetValue(apiError, out var message) ? message : $"The terminal reported an error ({apiError}).";
}
