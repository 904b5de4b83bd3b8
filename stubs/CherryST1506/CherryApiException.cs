// Stands in for the error type of the Cherry ST-1506 terminal's client (no protocol of the terminal is in the
// tree; see CherryAt1506Client.cs): an error the terminal itself reported, by its response code.
namespace PCList.Plugin.CherryST1506;

internal sealed class CherryApiException(string apiError) : Exception($"The terminal answered {apiError}.")
{
    /// <summary>The terminal's response code; CherryErrors turns it into a message.</summary>
    public string ApiError { get; } = apiError;
}
