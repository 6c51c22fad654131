namespace Welveza.Oso.Messages;

/// <summary>
/// Sent before a file's data is sent, so the tabs reset their charts.
/// </summary>
public record PrepareForDataMessage();
