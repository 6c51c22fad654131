namespace Welveza.Oso.Messages;

/// <summary>
/// Shows (true) or hides (false) the main window's busy indicator with the given text.
/// </summary>
public record BusyMessage(bool IsBusy, string Message = null);
