namespace Welveza.Oso;

/// <summary>
/// A third-party library the program uses, shown in the About dialog.
/// </summary>
public record ProjectDependency(string Name, Version Version, string License);
